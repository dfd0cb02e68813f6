// Stand-ins for the game's entities that the mod touches, each doing the plain thing its members
// say: spinners hurt and break, blocks break or move, switches press, hearts collect, boosters boost.
using System.Collections;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste;

public class Actor : Entity
{
    private Vector2 remainder;

    public Actor(Vector2 position) : base(position) { }

    /// <summary>
    /// Only solids count as ground here, whereas the game's Actor.OnGround also counts jump-through
    /// platforms.
    /// </summary>
    public bool OnGround(int downCheck = 1) => CollideCheck<Solid>(Position + new Vector2(0, downCheck));

    public bool MoveH(float moveH, Action onCollide = null) => Move(ref remainder.X, moveH, Vector2.UnitX, onCollide);
    public bool MoveV(float moveV, Action onCollide = null) => Move(ref remainder.Y, moveV, Vector2.UnitY, onCollide);
    public void MoveToX(float toX, Action onCollide = null) => MoveH(toX - X - remainder.X, onCollide);
    public void MoveToY(float toY, Action onCollide = null) => MoveV(toY - Y - remainder.Y, onCollide);

    /// <summary>Moves a pixel at a time and stops before a solid.</summary>
    private bool Move(ref float rest, float amount, Vector2 axis, Action onCollide)
    {
        rest += amount;
        int move = (int)Math.Round(rest);
        rest -= move;
        Vector2 step = axis * Math.Sign(move);
        for (; move != 0; move -= Math.Sign(move))
        {
            if (Collidable && CollideCheck<Solid>(Position + step))
            {
                rest = 0;
                onCollide?.Invoke();
                return true;
            }
            Position += step;
        }
        return false;
    }
}

public enum DashCollisionResults { NormalCollision, Rebound, Bounce, Ignore, NormalOverride }

public delegate DashCollisionResults DashCollision(Player player, Vector2 direction);

public class StaticMover : Component
{
    public StaticMover() : base(false, false) { }
}

public abstract class Platform : Entity
{
    public DashCollision OnDashCollide;
    public List<StaticMover> staticMovers = new();
    public Vector2 Shake;
    public int SurfaceSoundIndex;

    protected Platform(Vector2 position) : base(position) { }

    /// <summary>
    /// Same as Position here, whereas the game adds the platform's sub-pixel remainder.
    /// </summary>
    public Vector2 ExactPosition => Position;

    /// <summary>
    /// Does nothing, so Shake stays zero, whereas the game's platforms shake for the given time.
    /// </summary>
    public void StartShaking(float time) { }

    /// <summary>
    /// Carries only actors resting on top and passes through everything else, whereas the game's
    /// solids also carry climbing players and push or squish actors in their path.
    /// </summary>
    public void MoveTo(Vector2 position)
    {
        Vector2 by = position - Position;
        foreach (Actor rider in Scene.Tracker.GetEntities<Actor>().Where(a => a.CollideCheck(this, a.Position + Vector2.UnitY) && !a.CollideCheck(this)))
            rider.Position += by;
        Position = position;
    }
}

public static class EntityCollideExtensions
{
    public static bool CollideCheck(this Entity self, Entity other, Vector2 at)
    {
        Vector2 old = self.Position;
        self.Position = at;
        bool result = self.CollideCheck(other);
        self.Position = old;
        return result;
    }
}

public class Solid : Platform
{
    public bool StopPlayerRunIntoAnimation = true;

    public Solid(Vector2 position, float width, float height, bool safe) : base(position) =>
        Collider = new Hitbox(width, height);
}

/// <summary>The room's tiles, one solid rectangle each.</summary>
public class SolidTiles : Solid
{
    public SolidTiles(Rectangle rect) : base(new Vector2(rect.X, rect.Y), rect.Width, rect.Height, true) { }
}

public class JumpThru : Entity { }

public class Holdable : Component
{
    public float cannotHoldTimer;
    public Player Holder;

    public Holdable() : base(true, false) { }

    public bool IsHeld => Holder != null;
    /// <summary>
    /// Tests no overlap with the player, whereas the game's check tests the player against the
    /// holdable's pickup collider.
    /// </summary>
    public bool Check(Player player) => cannotHoldTimer <= 0 && !IsHeld;

    public override void Update()
    {
        if (cannotHoldTimer > 0) cannotHoldTimer -= Engine.DeltaTime;
    }
}

public class PlayerCollider : Component
{
    public Action<Player> OnCollide;
    public Collider Collider;

    public PlayerCollider(Action<Player> onCollide, Collider collider = null) : base(false, false)
    {
        OnCollide = onCollide;
        Collider = collider;
    }

    public bool Check(Player player)
    {
        Collider old = Entity.Collider;
        if (Collider != null) Entity.Collider = Collider;
        bool hit = player.CollideCheck(Entity);
        Entity.Collider = old;
        if (hit) OnCollide(player);
        return hit;
    }
}

public class CrystalStaticSpinner : Entity
{
    public CrystalStaticSpinner(EntityData data, Vector2 offset) : base(data.Position + offset)
    {
        Collider = new ColliderList(new Circle(6f), new Hitbox(16f, 4f, -8f, -3f));
        Add(new PlayerCollider(p => p.Die()));
    }

    /// <summary>
    /// Just removes the spinner, whereas the game's version first shatters it into debris.
    /// </summary>
    public void Destroy(bool boss = false) => RemoveSelf();
}

public class TrackSpinner : Entity
{
    public enum Speeds { Slow, Normal, Fast }

    public Vector2 Start, End;
    public Speeds Speed;
    public bool Moving = true;
    public float Percent;

    public TrackSpinner(EntityData data, Vector2 offset) : base(data.Position + offset)
    {
        Start = data.Position + offset;
        End = data.Nodes[0] + offset;
        Speed = data.Enum("speed", Speeds.Normal);
        Collider = new Circle(6f);
        Add(new PlayerCollider(p => p.Die()));
    }

    /// <summary>Goes back and forth between Start and End.</summary>
    public override void Update()
    {
        base.Update();
        if (!Moving) return;
        Percent = (Percent + Engine.DeltaTime * ((int)Speed + 1) / 2f) % 2f;
        // Moves at a constant rate without the pauses the game's track spinners make at each end.
        Position = Vector2.Lerp(Start, End, Percent <= 1 ? Percent : 2 - Percent);
    }
}

public class BladeTrackSpinner : TrackSpinner
{
    public static ParticleType P_Trail = new();
    public BladeTrackSpinner(EntityData data, Vector2 offset) : base(data, offset) { }
}

public class RotateSpinner : Entity
{
    public Vector2 center;
    public float length, angle;
    public bool Moving = true, clockwise;

    public RotateSpinner(EntityData data, Vector2 offset) : base(data.Position + offset)
    {
        center = data.Nodes[0] + offset;
        clockwise = data.Bool("clockwise");
        length = (Position - center).Length();
        angle = Calc.Angle(Position - center);
        Collider = new Circle(6f);
        Add(new PlayerCollider(p => p.Die()));
    }

    /// <summary>Circles its centre.</summary>
    public override void Update()
    {
        base.Update();
        if (!Moving) return;
        angle += (clockwise ? 1 : -1) * MathF.PI * Engine.DeltaTime / 1.8f;
        Position = center + Calc.AngleToVector(angle, length);
    }
}

public static class ParticleTypes
{
    public static ParticleType Dust = new();
}

public class ZipMover : Solid
{
    public static ParticleType P_Scrape = new(), P_Sparks = new();
    public ZipMover(Vector2 position, int width, int height) : base(position, width, height, false) { }
}

public class Spikes : Entity
{
    public enum Directions { Up, Down, Left, Right }

    public Directions Direction;
    public string spikeType;
    private readonly int size;

    public Spikes(EntityData data, Vector2 offset, Directions dir) : base(data.Position + offset)
    {
        Direction = dir;
        spikeType = data.Attr("type", "default");
        size = dir is Directions.Up or Directions.Down ? data.Width : data.Height;
        Collider = SpikeHitbox((int)dir, size);
        Add(new PlayerCollider(OnCollide));
    }

    /// <summary>A 3-pixel strip on the side the spikes point to (Up, Down, Left, Right).</summary>
    internal static Hitbox SpikeHitbox(int dir, int size) => dir switch
    {
        0 => new Hitbox(size, 3, 0, -3),
        1 => new Hitbox(size, 3),
        2 => new Hitbox(3, size, -3),
        _ => new Hitbox(3, size)
    };

    /// <summary>One image every 8 pixels, built when the spikes join the scene.</summary>
    public override void Added(Scene scene)
    {
        base.Added(scene);
        List<MTexture> textures = GFX.Game.GetAtlasSubtextures("danger/spikes/" + spikeType + "_" + Direction.ToString().ToLower());
        for (int i = 0; i < size / 8; i++)
            Add(new Image(Calc.Choose(Calc.Random, textures)));
    }

    private void OnCollide(Player player)
    {
        bool movingInto = Direction switch
        {
            Directions.Up => player.Speed.Y >= 0,
            Directions.Down => player.Speed.Y <= 0,
            Directions.Left => player.Speed.X >= 0,
            _ => player.Speed.X <= 0
        };
        if (movingInto) player.Die();
    }
}

public class TriggerSpikesOriginal : Entity
{
    public enum Directions { Up, Down, Left, Right }

    private Directions direction;

    public TriggerSpikesOriginal(EntityData data, Vector2 offset, Directions dir) : base(data.Position + offset)
    {
        direction = dir;
        // Gets a hitbox but no player collider, so these spikes never rise or kill, unlike the
        // game's.
        Collider = Spikes.SpikeHitbox((int)dir, dir is Directions.Up or Directions.Down ? data.Width : data.Height);
    }
}

public class DashBlock : Solid
{
    public DashBlock(EntityData data, Vector2 offset, EntityID id) : base(data.Position + offset, data.Width, data.Height, true) =>
        OnDashCollide = OnDashed;

    public void Break(Vector2 from, Vector2 direction, bool playSound = true, bool playDebrisSound = true)
    {
        // from, direction and both sound flags are ignored, whereas the game's block also scatters
        // debris and plays sounds.
        Collidable = false;
        RemoveSelf();
    }

    public DashCollisionResults OnDashed(Player player, Vector2 direction)
    {
        // Breaks on any dash, whereas the game's block refuses ordinary dashes when its canDash
        // option is off.
        Break(player.Center, direction);
        return DashCollisionResults.Rebound;
    }
}

public class CrushBlock : Solid
{
    public Vector2 crushDir;
    private readonly bool horizontal, vertical;

    public CrushBlock(EntityData data, Vector2 offset) : base(data.Position + offset, data.Width, data.Height, false)
    {
        string axes = data.Attr("axes", "both");
        horizontal = axes != "vertical";
        vertical = axes != "horizontal";
        OnDashCollide = OnDashed;
    }

    /// <summary>Starts moving along the dash when its axes allow it and it is at rest.</summary>
    public DashCollisionResults OnDashed(Player player, Vector2 direction)
    {
        bool fits = direction.X != 0 && direction.Y == 0 ? horizontal : direction.Y != 0 && direction.X == 0 && vertical;
        if (!fits || crushDir != Vector2.Zero) return DashCollisionResults.NormalCollision;
        crushDir = direction;
        Add(new Coroutine(AttackSequence()));
        return DashCollisionResults.Rebound;
    }

    private IEnumerator AttackSequence()
    {
        float speed = 0;
        while (true)
        {
            speed = Calc.Approach(speed, 240f, 500f * Engine.DeltaTime);
            Vector2 to = Position + crushDir * speed * Engine.DeltaTime;
            bool blocked = Scene.Tracker.GetEntities<Solid>().Any(s => s != this && this.CollideCheck(s, to));
            if (blocked) break;
            MoveTo(to);
            yield return null;
        }
        // The block stays where it stopped and can be dashed again, whereas the game's block
        // returns toward its start.
        crushDir = Vector2.Zero;
    }
}

public class DashSwitch : Solid
{
    public enum Sides { Up, Down, Left, Right }

    public Sides side;
    public Vector2 pressDirection;
    public bool pressed;

    /// <summary>
    /// persistent, allGates, id and spriteName are dropped, so pressing only sets pressed, whereas
    /// the game's switch also opens gates and can save its state.
    /// </summary>
    public DashSwitch(Vector2 position, Sides side, bool persistent, bool allGates, EntityID id, string spriteName)
        : base(position, side is Sides.Up or Sides.Down ? 16 : 8, side is Sides.Up or Sides.Down ? 8 : 16, true)
    {
        this.side = side;
        pressDirection = side switch
        {
            Sides.Up => -Vector2.UnitY,
            Sides.Down => Vector2.UnitY,
            Sides.Left => -Vector2.UnitX,
            _ => Vector2.UnitX
        };
        OnDashCollide = OnDashed;
    }

    public static Entity Create(EntityData data, Vector2 offset, EntityID id) =>
        new DashSwitch(data.Position + offset,
            data.Name == "dashSwitchH" ? (data.Bool("leftSide") ? Sides.Left : Sides.Right) : (data.Bool("ceiling") ? Sides.Up : Sides.Down),
            data.Bool("persistent"), data.Bool("allGates"), id, data.Attr("sprite", "default"));

    /// <summary>Pressed by a dash toward its pressing side.</summary>
    public DashCollisionResults OnDashed(Player player, Vector2 direction)
    {
        if (pressed || direction != pressDirection) return DashCollisionResults.NormalCollision;
        pressed = true;
        return DashCollisionResults.Rebound;
    }
}

public class HeartGem : Entity
{
    public bool collected;

    public HeartGem(EntityData data, Vector2 offset) : base(data.Position + offset)
    {
        Collider = new Hitbox(16, 16, -8, -8);
    }

    /// <summary>
    /// Only flags and disables the heart, whereas the game's Collect also plays the collect
    /// sequence and records the heart.
    /// </summary>
    public void Collect(Player player)
    {
        if (collected) return;
        collected = true;
        Collidable = false;
    }
}

public class TheoCrystal : Actor
{
    public Holdable Hold;
    public Vector2 Speed;

    public TheoCrystal(EntityData data, Vector2 offset) : base(data.Position + offset)
    {
        Collider = new Hitbox(8, 10, -4, -10);
        Add(Hold = new Holdable());
    }

    public override void Update()
    {
        base.Update();
        if (Hold.IsHeld) return;
        bool onGround = OnGround();
        if (!onGround) Speed.Y = Calc.Approach(Speed.Y, 200f, 900f * Engine.DeltaTime);
        else if (Speed.Y > 0) Speed.Y = 0;
        Speed.X = Calc.Approach(Speed.X, 0, (onGround ? 800f : 350f) * Engine.DeltaTime);
        MoveH(Speed.X * Engine.DeltaTime, () => Speed.X = 0);
        MoveV(Speed.Y * Engine.DeltaTime, () => Speed.Y = 0);
    }
}

public class Refill : Entity
{
    public Sprite sprite, flash;
    public Image outline;
    public bool twoDashes, oneUse;
    public float respawnTimer;

    public Refill(EntityData data, Vector2 offset) : base(data.Position + offset)
    {
        twoDashes = data.Bool("twoDash");
        oneUse = data.Bool("oneUse");
        string path = twoDashes ? "objects/refillTwo/" : "objects/refill/";
        Collider = new Hitbox(16, 16, -8, -8);
        Add(new PlayerCollider(OnPlayer));
        Add(outline = new Image(GFX.Game[path + "outline"]) { Visible = false });
        Add(sprite = new Sprite(GFX.Game, path + "idle"));
        sprite.AddLoop("idle", "", 0.1f);
        sprite.Play("idle");
        Add(flash = new Sprite(GFX.Game, path + "flash"));
        flash.Add("flash", "", 0.05f);
    }

    private void OnPlayer(Player player)
    {
        if (!player.UseRefill(twoDashes)) return;
        Collidable = false;
        Add(new Coroutine(RefillRoutine(player)));
        respawnTimer = 2.5f;
    }

    public IEnumerator RefillRoutine(Player player)
    {
        yield return null;
        sprite.Visible = flash.Visible = false;
        outline.Visible = !oneUse;
        if (oneUse) RemoveSelf();
    }

    public override void Update()
    {
        base.Update();
        if (respawnTimer <= 0) return;
        respawnTimer -= Engine.DeltaTime;
        if (respawnTimer > 0) return;
        Collidable = sprite.Visible = true;
        outline.Visible = false;
    }
}

public class Booster : Entity
{
    public static ParticleType P_Burst = new(), P_BurstRed = new();
    public static Vector2 playerOffset = new(0f, -2f);

    public bool red;
    public float respawnTimer, cannotUseTimer;
    public Sprite sprite;
    public Entity outline;
    public VertexLight light;
    public Wiggler wiggler;
    public ParticleType particleType;
    public SoundSource loopingSfx;
    public bool BoostingPlayer;

    public Booster(Vector2 position, bool red) : base(position)
    {
        this.red = red;
        Collider = new Circle(10f, 0f, 2f);
        Add(sprite = GFX.SpriteBank.Create(red ? "boosterRed" : "booster"));
        Add(new PlayerCollider(OnPlayer));
        Add(light = new VertexLight());
        Add(wiggler = new Wiggler());
        Add(loopingSfx = new SoundSource());
        particleType = red ? P_BurstRed : P_Burst;
        outline = new Entity(position);
        outline.Add(new Image(GFX.Game["objects/booster/outline"]) { Visible = false });
    }

    public Booster(EntityData data, Vector2 offset) : this(data.Position + offset, data.Bool("red")) { }

    public override void Added(Scene scene)
    {
        base.Added(scene);
        scene.Add(outline);
    }

    public void AppearParticles() { }

    private void OnPlayer(Player player)
    {
        if (respawnTimer > 0 || cannotUseTimer > 0 || BoostingPlayer) return;
        cannotUseTimer = 0.45f;
        // Calls Boost even for a red booster, whereas the game sends the player into a red boost
        // instead.
        player.Boost(this);
        sprite.Play("inside");
    }

    public void PlayerBoosted(Player player, Vector2 direction)
    {
        BoostingPlayer = true;
        sprite.Play("spin");
        Add(new Coroutine(BoostRoutine(player, direction)));
    }

    public IEnumerator BoostRoutine(Player player, Vector2 dir) => On.Celeste.Booster.RunBoostRoutine(orig_BoostRoutine, this, player, dir);

    private static IEnumerator orig_BoostRoutine(Booster self, Player player, Vector2 dir)
    {
        while (player.StateMachine.State is Player.StDash or Player.StRedDash)
            yield return null;
        self.BoostingPlayer = false;
        self.sprite.Play("pop");
        self.respawnTimer = 1f;
    }

    public override void Update() => On.Celeste.Booster.Run(orig_Update, this);

    private static void orig_Update(Booster self)
    {
        self.UpdateEntity();
        if (self.cannotUseTimer > 0) self.cannotUseTimer -= Engine.DeltaTime;
        if (self.respawnTimer > 0)
        {
            self.respawnTimer -= Engine.DeltaTime;
            if (self.respawnTimer <= 0) self.sprite.Play("loop");
        }
    }

    private void UpdateEntity() => base.Update();
}

public class VertexLight : Component
{
    public VertexLight() : base(false, true) { }
}

public class BloomPoint : Component
{
    public Vector2 Position;
    public float Alpha, Radius;

    public BloomPoint(float alpha, float radius) : base(false, true) { Alpha = alpha; Radius = radius; }

    public float X { get => Position.X; set => Position.X = value; }
    public float Y { get => Position.Y; set => Position.Y = value; }
}

public class LightOcclude : Component
{
    public LightOcclude(float alpha = 1f) : base(false, true) { }
}

public class SoundSource : Component
{
    public Vector2 Position;
    public SoundSource() : base(true, false) { }
    /// <summary>
    /// Plays nothing and only returns the source.
    /// </summary>
    public SoundSource Play(string path, string param = null, float value = 0f) => this;
}

public class TalkComponent : Component
{
    public class TalkComponentUI : Entity
    {
        public bool Highlighted;
    }

    public Rectangle Bounds;
    public Vector2 DrawAt;
    public Action<Player> OnTalk;
    public bool PlayerMustBeFacing = true;
    public float hoverTimer;
    public TalkComponentUI UI = new() { Visible = false };

    public TalkComponent(Rectangle bounds, Vector2 drawAt, Action<Player> onTalk) : base(true, true)
    {
        Bounds = bounds;
        DrawAt = drawAt;
        OnTalk = onTalk;
    }

    public override void EntityAdded(Scene scene) => scene.Add(UI);
    public override void Removed(Entity entity)
    {
        UI.RemoveSelf();
        base.Removed(entity);
    }

    /// <summary>Talks when the player stands in the bounds and presses the talk button.</summary>
    public override void Update()
    {
        Player player = Scene.Tracker.GetEntity<Player>();
        Rectangle area = new((int)(Entity.X + Bounds.X), (int)(Entity.Y + Bounds.Y), Bounds.Width, Bounds.Height);
        // PlayerMustBeFacing is never read, so facing does not matter here, unlike the game's
        // component.
        if (player == null || player.StateMachine.State != Player.StNormal || !player.CollideRect(area))
        {
            hoverTimer = 0;
            return;
        }
        hoverTimer += Engine.DeltaTime;
        if (Input.Talk.Pressed)
        {
            Input.Talk.ConsumePress();
            OnTalk(player);
        }
    }
}
