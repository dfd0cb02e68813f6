// Stand-in for the game's Player: the states, timers and fields the mod reads and sets, with plain
// movement (gravity, walking, a dash along the aim, boosters, holding) against solids.
using System.Collections;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste;

public enum Facings { Right = 1, Left = -1 }

public class PlayerSprite : Sprite
{
    public string spriteName = "player";

    public PlayerSprite() : base(GFX.Game, "") => GFX.SpriteBank.CreateOn(this, spriteName);
}

public class PlayerHair : Component
{
    public PlayerHair() : base(true, true) { }
}

/// <summary>Called when the player's dash events run.</summary>
public class DashListener : Component
{
    public Action<Vector2> OnDash;
    public DashListener() : base(false, false) { }
}

public class Player : Actor
{
    public const int StNormal = 0, StDash = 2, StSwim = 3, StBoost = 4, StRedDash = 5, StHitSquash = 6,
        StLaunch = 7, StDreamDash = 9, StDummy = 11, StStarFly = 19;

    public enum IntroTypes { Respawn }

    public Facings Facing = Facings.Right;
    public PlayerSprite Sprite;
    public PlayerHair Hair;
    public StateMachine StateMachine;
    public Vector2 Speed;
    public Vector2 DashDir;
    public Booster CurrentBooster;
    public Vector2 boostTarget;
    public Level level;
    public Vector2 lastAim = Vector2.UnitX;
    public int wallBoostDir, moveX, forceMoveX;
    public bool calledDashEvents, onGround, AutoJump, StartedDashing, Dead, DummyAutoAnimate = true;
    public float varJumpSpeed, varJumpTimer, jumpGraceTimer, dashAttackTimer, forceMoveXTimer;
    public Holdable Holding;
    public int Dashes = 1, MaxDashes = 1;
    private float boostTimer, dashTimer;
    private int dashFrame;

    public Player(Vector2 position) : base(position)
    {
        Collider = new Hitbox(8, 11, -4, -11);
        Add(Sprite = new PlayerSprite());
        Add(Hair = new PlayerHair());
        Add(StateMachine = new StateMachine());
        StateMachine.SetCallbacks(StNormal, NormalUpdate);
        StateMachine.SetCallbacks(StDash, DashUpdate, DashBegin, () => StartedDashing = false);
        StateMachine.SetCallbacks(StRedDash, DashUpdate, DashBegin, () => StartedDashing = false);
        StateMachine.SetCallbacks(StBoost, BoostUpdate, () => { boostTimer = 0.25f; Speed = Vector2.Zero; });
        StateMachine.SetCallbacks(StDummy, DummyUpdate);
    }

    public bool SuperWallJumpAngleCheck => Math.Abs(DashDir.X) <= 0.2f && DashDir.Y <= -0.75f;

    public override void Added(Scene scene)
    {
        base.Added(scene);
        level = scene as Level;
    }

    public override void Update() => On.Celeste.Player.Run(orig_Update, this);

    private static void orig_Update(Player self) => self.UpdateBody();

    private void UpdateBody()
    {
        if (forceMoveXTimer > 0)
        {
            forceMoveXTimer -= Engine.DeltaTime;
            moveX = forceMoveX;
        }
        else
            moveX = Input.MoveX.Value;
        lastAim = Input.GetAimVector(Facing);
        if (varJumpTimer > 0) varJumpTimer -= Engine.DeltaTime;
        if (dashAttackTimer > 0) dashAttackTimer -= Engine.DeltaTime;
        onGround = OnGround();

        base.Update();

        MoveH(Speed.X * Engine.DeltaTime, () => Speed.X = 0);
        MoveV(Speed.Y * Engine.DeltaTime, () => Speed.Y = 0);
        if (Holding != null)
            Holding.Entity.Position = Position + new Vector2(0, -12);

        foreach (Trigger trigger in Scene.Tracker.GetEntities<Trigger>())
        {
            bool inside = CollideCheck(trigger);
            if (inside && !trigger.Triggered) { trigger.Triggered = true; trigger.OnEnter(this); }
            else if (!inside) trigger.Triggered = false;
        }
        foreach (PlayerCollider pc in Scene.Tracker.GetComponents<PlayerCollider>().Cast<PlayerCollider>())
            pc.Check(this);

        UpdateSprite();
    }

    public void UpdateSprite() => On.Celeste.Player.RunUpdateSprite(orig_UpdateSprite, this);

    private static void orig_UpdateSprite(Player self)
    {
        self.Sprite.Scale.X = Calc.Approach(self.Sprite.Scale.X, 1f, 1.75f * Engine.DeltaTime);
        self.Sprite.Scale.Y = Calc.Approach(self.Sprite.Scale.Y, 1f, 1.75f * Engine.DeltaTime);
        if (self.StateMachine.State == StNormal && self.Sprite.CurrentAnimationID == "")
            self.Sprite.Play("idle");
    }

    public void CallDashEvents() => On.Celeste.Player.RunCallDashEvents(orig_CallDashEvents, this);

    private static void orig_CallDashEvents(Player self)
    {
        if (self.calledDashEvents) return;
        self.calledDashEvents = true;
        foreach (DashListener listener in self.Scene.Tracker.GetComponents<DashListener>().Cast<DashListener>())
            listener.OnDash?.Invoke(self.DashDir);
    }

    private int NormalUpdate()
    {
        if (moveX != 0) Facing = (Facings)moveX;
        if (!onGround)
        {
            Speed.Y = Calc.Approach(Speed.Y, 160f, 900f * Engine.DeltaTime);
            if (varJumpTimer > 0 && AutoJump)
                Speed.Y = Math.Min(Speed.Y, varJumpSpeed);
        }
        else if (Speed.Y > 0)
            Speed.Y = 0;
        Speed.X = Calc.Approach(Speed.X, 90f * moveX, (onGround ? 1000f : 650f) * Engine.DeltaTime);

        if (Holding == null && Input.Grab.Pressed)
            foreach (Holdable hold in Scene.Tracker.GetComponents<Holdable>().Cast<Holdable>())
                if (CollideCheck(hold.Entity) && Pickup(hold))
                    break;
        return StNormal;
    }

    public bool Pickup(Holdable hold)
    {
        if (!hold.Check(this)) return false;
        Input.Grab.ConsumeBuffer();
        Holding = hold;
        hold.Holder = this;
        return true;
    }

    private void DashBegin()
    {
        calledDashEvents = false;
        StartedDashing = true;
        dashAttackTimer = 0.3f;
        dashTimer = 0.15f;
        dashFrame = 0;
        Celeste.Freeze(0.05f);
        Speed = Vector2.Zero;
    }

    private int DashUpdate()
    {
        if (dashFrame++ == 0)
        {
            DashDir = lastAim;
            Speed = DashDir * 240f;
            CallDashEvents();
            return StateMachine.State;
        }
        dashTimer -= Engine.DeltaTime;
        if (dashTimer > 0) return StateMachine.State;
        Speed = DashDir * 160f;
        return StNormal;
    }

    public void Boost(Booster booster)
    {
        StateMachine.State = StBoost;
        CurrentBooster = booster;
        boostTarget = booster.Center - Booster.playerOffset;
    }

    private int BoostUpdate()
    {
        MoveToX(boostTarget.X);
        MoveToY(boostTarget.Y);
        boostTimer -= Engine.DeltaTime;
        if (boostTimer > 0 || CurrentBooster == null) return CurrentBooster == null ? StNormal : StBoost;
        Booster booster = CurrentBooster;
        CurrentBooster = null;
        booster.PlayerBoosted(this, lastAim);
        return booster.red ? StRedDash : StDash;
    }

    private int DummyUpdate()
    {
        if (!onGround) Speed.Y = Calc.Approach(Speed.Y, 160f, 900f * Engine.DeltaTime);
        return StDummy;
    }

    public IEnumerator DummyWalkToExact(int x, bool walkBackwards = false, float speedMultiplier = 1f, bool cancelOnFall = false)
    {
        while ((int)Math.Round(X) != x)
        {
            if (cancelOnFall && !OnGround()) yield break;
            if (!walkBackwards) Facing = (Facings)Math.Sign(x - X);
            MoveToX(Calc.Approach(X, x, 64f * speedMultiplier * Engine.DeltaTime));
            yield return null;
        }
    }

    public bool UseRefill(bool twoDashes)
    {
        // Only dashes count in this stub. The game's UseRefill also refills stamina, and it
        // returns true when stamina is low even if the dashes are already full.
        int num = twoDashes ? 2 : MaxDashes;
        if (Dashes >= num) return false;
        Dashes = num;
        return true;
    }

    /// <summary>
    /// Only sets a flag in this stub. The game's Die takes a direction and puts a dead body into
    /// the scene, which leads to a respawn.
    /// </summary>
    public void Die() => Dead = true;

    /// <summary>
    /// Ignores param and value, which the game passes on to Audio.Play along with the player's
    /// center.
    /// </summary>
    public FMOD.Studio.EventInstance Play(string sound, string param = null, float value = 0f) => Audio.Play(sound, Position);
}
