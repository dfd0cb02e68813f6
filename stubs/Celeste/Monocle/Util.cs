// Stand-in for Monocle's helpers: maths, the engine's frame, coroutines, the state machine,
// input, and drawing and particles that show nothing.
using System.Collections;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Monocle;

public static class Calc
{
    public static Random Random = new();

    public static T Choose<T>(Random random, List<T> choices) => choices[random.Next(choices.Count)];

    public static Color HexToColor(string hex)
    {
        hex = hex.TrimStart('#');
        if (hex.Length < 6) return Color.White;
        return new Color(Convert.ToInt32(hex[..2], 16), Convert.ToInt32(hex[2..4], 16), Convert.ToInt32(hex[4..6], 16));
    }

    public static float Angle(Vector2 vector) => MathF.Atan2(vector.Y, vector.X);
    public static Vector2 AngleToVector(float angle, float length) => new(MathF.Cos(angle) * length, MathF.Sin(angle) * length);

    public static float Approach(float val, float target, float maxMove) =>
        val <= target ? Math.Min(val + maxMove, target) : Math.Max(val - maxMove, target);

    public static Vector2 Round(this Vector2 vec) => new(MathF.Round(vec.X), MathF.Round(vec.Y));

    public static Vector2 SafeNormalize(this Vector2 vec) => SafeNormalize(vec, 1f);

    public static Vector2 SafeNormalize(this Vector2 vec, float length)
    {
        if (vec == Vector2.Zero) return Vector2.Zero;
        return vec / vec.Length() * length;
    }

    public static Vector2 Perpendicular(this Vector2 vector) => new(-vector.Y, vector.X);

    public static Vector2 Range(Random random, Vector2 min, Vector2 max) =>
        new(min.X + (float)random.NextDouble() * (max.X - min.X), min.Y + (float)random.NextDouble() * (max.Y - min.Y));

    public static float ToRad(float degrees) => degrees * MathF.PI / 180f;

    public static Vector2 Sign(Vector2 vec) => new(Math.Sign(vec.X), Math.Sign(vec.Y));

    public static Vector2 Rotate(this Vector2 vec, float angle) =>
        angle == 0 ? vec : new(vec.X * MathF.Cos(angle) - vec.Y * MathF.Sin(angle), vec.X * MathF.Sin(angle) + vec.Y * MathF.Cos(angle));
}

public static class Engine
{
    public static Scene Scene;
    /// <summary>
    /// A fixed value here; Monocle recomputes DeltaTime every frame from the elapsed game time,
    /// scaled by its time rates.
    /// </summary>
    public static float DeltaTime = 1f / 60f;
    public static float FreezeTimer;

    /// <summary>One frame: input first, then the scene unless a freeze is still running down.</summary>
    public static void Update()
    {
        MInput.Update();
        if (FreezeTimer > 0)
            FreezeTimer = Math.Max(FreezeTimer - DeltaTime, 0);
        else
            Scene?.Update();
    }
}

public static class Draw
{
    /// <summary>
    /// Every Draw method here has an empty body; Monocle's Draw renders these shapes through its
    /// sprite batch.
    /// </summary>
    public static void HollowRect(float x, float y, float width, float height, Color color) { }
    public static void HollowRect(Vector2 position, float width, float height, Color color) { }
    public static void Circle(Vector2 position, float radius, Color color, int resolution) { }
    public static void Rect(float x, float y, float width, float height, Color color) { }
    public static void Rect(Rectangle rect, Color color) { }
    public static void Line(Vector2 start, Vector2 end, Color color) { }
}

public static class Ease
{
    public delegate float Easer(float t);
    public static readonly Easer SineIn = t => -MathF.Cos(MathF.PI / 2f * t) + 1f;
    public static readonly Easer CubeOut = t => 1f - MathF.Pow(1f - t, 3);
}

/// <summary>Everest's marker: the wrapped routine starts in the same frame.</summary>
public class SwapImmediately
{
    public IEnumerator Inner;
    public SwapImmediately(IEnumerator inner) => Inner = inner;
}

public class Coroutine : Component
{
    private readonly Stack<IEnumerator> enumerators = new();
    private readonly bool removeOnComplete;
    private float waitTimer;

    public Coroutine(IEnumerator functionCall, bool removeOnComplete = true) : base(true, false)
    {
        enumerators.Push(functionCall);
        this.removeOnComplete = removeOnComplete;
    }

    public override void Update()
    {
        if (waitTimer > 0)
        {
            waitTimer -= Engine.DeltaTime;
            return;
        }
        while (enumerators.Count > 0)
        {
            IEnumerator now = enumerators.Peek();
            if (!now.MoveNext())
            {
                enumerators.Pop();
                // When an inner routine ends, this goes on to the outer routine in the same frame;
                // Monocle's Coroutine spends a frame on that pop.
                continue;
            }
            switch (now.Current)
            {
                case float wait: waitTimer = wait; return;
                case SwapImmediately swap: enumerators.Push(swap.Inner); continue;
                case IEnumerator inner: enumerators.Push(inner); return;
                default: return;
            }
        }
        if (removeOnComplete) RemoveSelf();
    }
}

public class StateMachine : Component
{
    private readonly Action[] begins, ends;
    private readonly Func<int>[] updates;
    public int state;

    public StateMachine(int maxStates = 32) : base(true, false)
    {
        begins = new Action[maxStates];
        ends = new Action[maxStates];
        updates = new Func<int>[maxStates];
    }

    /// <summary>
    /// There is no coroutine parameter here; in Monocle the third argument is the state's
    /// coroutine, and begin and end come after it.
    /// </summary>
    public void SetCallbacks(int state, Func<int> onUpdate, Action begin = null, Action end = null)
    {
        updates[state] = onUpdate;
        begins[state] = begin;
        ends[state] = end;
    }

    public int State
    {
        get => state;
        set
        {
            if (value != state) ForceState(value);
        }
    }

    public void ForceState(int toState)
    {
        ends[state]?.Invoke();
        state = toState;
        begins[state]?.Invoke();
    }

    public override void Update()
    {
        if (updates[state] != null)
            State = updates[state]();
    }
}

public class Wiggler : Component
{
    /// <summary>
    /// Only turns Active on and off here; Monocle's Wiggler also computes a decaying oscillation
    /// and reports it through a change callback.
    /// </summary>
    public Wiggler() : base(false, false) { }
    public void Start() => Active = true;
    public void Stop() => Active = false;
}

public class ParticleType { }

public class ParticleSystem : Entity
{
    /// <summary>
    /// Every Emit has an empty body here, so no particles appear; Monocle's ParticleSystem creates
    /// and updates particles.
    /// </summary>
    public void Emit(ParticleType type, Vector2 position, float direction) { }
    public void Emit(ParticleType type, int amount, Vector2 position, Vector2 positionRange) { }
    public void Emit(ParticleType type, int amount, Vector2 position, Vector2 positionRange, float direction) { }
    public void Emit(ParticleType type, int amount, Vector2 position, Vector2 positionRange, Color color) { }
}

/// <summary>The keyboard as the host presses it.</summary>
public static class MInput
{
    private static readonly HashSet<Keys> down = new(), held = new(), pressed = new();
    internal static readonly List<VirtualButton> Buttons = new();

    public static void Press(Keys key) => down.Add(key);
    public static void ReleaseAll()
    {
        down.Clear();
        held.Clear();
    }
    public static bool Check(Keys key) => held.Contains(key);
    public static bool Pressed(Keys key) => pressed.Contains(key);

    public static void Update()
    {
        pressed.Clear();
        pressed.UnionWith(down.Except(held));
        held.Clear();
        held.UnionWith(down);
        foreach (VirtualButton button in Buttons.ToList())
            button.Update();
    }
}

public class VirtualButton
{
    public List<Keys> Keys;
    public float BufferTime;
    private float bufferCounter;
    private bool consumed;

    public VirtualButton(float bufferTime, params Keys[] keys)
    {
        BufferTime = bufferTime;
        Keys = keys.ToList();
        MInput.Buttons.Add(this);
    }

    public bool Pressed => !consumed && (bufferCounter > 0 || Keys.Any(MInput.Pressed));

    public void Update()
    {
        consumed = false;
        bufferCounter -= Engine.DeltaTime;
        if (Keys.Any(MInput.Pressed))
            bufferCounter = BufferTime;
    }

    public void ConsumeBuffer() => bufferCounter = 0;

    public void ConsumePress()
    {
        bufferCounter = 0;
        consumed = true;
    }
}

public class VirtualIntegerAxis
{
    private readonly Keys negative, positive;
    public VirtualIntegerAxis(Keys negative, Keys positive) { this.negative = negative; this.positive = positive; }
    public int Value => (MInput.Check(positive) ? 1 : 0) - (MInput.Check(negative) ? 1 : 0);
}

public class VirtualJoystick
{
    private readonly VirtualIntegerAxis x, y;
    public VirtualJoystick(VirtualIntegerAxis x, VirtualIntegerAxis y) { this.x = x; this.y = y; }
    public Vector2 Value => new(x.Value, y.Value);
}
