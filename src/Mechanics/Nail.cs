/*
 * Adds a nail swing to the player by hooking player update, sprite update, level load and
 * dash-event dispatch, with all swing state held in static fields. A press seen after the original
 * update sets SwingPressed, and the next update calls SwingBegin, which fixes the direction,
 * collects the enabled nail colliders and starts SwingTimer. While the timer runs, NailCollide
 * swaps the player's collider for a direction hitbox and invokes hits on colliders it overlaps.
 * NailRebound and ConsumeSwing let those hit handlers ask for a rebound and mark the swing as
 * landed, and ApplyKnockback turns the strongest rebound into player speed.
 */
using Celeste.Mod.Ixsalia.Components;
using Celeste.Mod.Ixsalia.Entities;
using Celeste.Mod.Ixsalia.Module;
using Celeste.Mod.Ixsalia.Triggers;
using Celeste.Mod.Ixsalia.CelesteNet;
using Monocle;
using System;
using System.Collections.Generic;
using System.Linq;
using static On.Celeste.Level;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.Ixsalia.Mechanics;

/// <summary>
/// The core of the Nail "swinging" feature, used for breaking blocks and cobwebs, and bouncing off enemies.
/// </summary>
public class Nail
{
    public enum Dirs
    {
        R,  // 0
        DR, // 1
        D,  // 2
        DL, // 3
        L,  // 4
        UL, // 5
        U,  // 6
        UR  // 7
    }

    // Store allowed states in an array
    public static int[] AllowedStates = new int[] {
        Player.StNormal,
        Player.StDash,
        Player.StSwim,
        Player.StRedDash,
        Player.StHitSquash,
        Player.StLaunch
    };

    /// <summary>
    /// Each hook added here has a matching removal in Unload, so both lists must change together.
    /// </summary>
    public static void Load()
    {
        On.Celeste.Player.Update += Player_Update;
        On.Celeste.Player.UpdateSprite += Player_UpdateSprite;
        LoadLevel += Level_LoadLevel;
        On.Celeste.Player.CallDashEvents += Player_CallDashEvents;
    }

    /// <summary>
    /// Clearing SwingPressed and SwingTimer before the original load keeps a swing queued or
    /// running in the previous room from firing in the new one.
    /// </summary>
    private static void Level_LoadLevel(On.Celeste.Level.orig_LoadLevel orig, Level self, Player.IntroTypes playerIntro, bool isFromLoader)
    {
        // Reset state on new level load
        SwingPressed = false;
        SwingTimer = 0;

        // Perform the original load
        orig(self, playerIntro, isFromLoader);

        // Set after the original load, so the helper sees the level once the room exists.
        IxsaliaHelper.Level = self;

        if (IxsaliaModule.Session.FirstLoad)
        {
            IxsaliaModule.Session.FirstLoad = false;
        }
    }


    public static void Unload()
    {
        On.Celeste.Player.Update -= Player_Update;
        On.Celeste.Player.UpdateSprite -= Player_UpdateSprite;
        LoadLevel -= Level_LoadLevel;
        On.Celeste.Player.CallDashEvents -= Player_CallDashEvents;
    }

    public const float SWINGCOOLDOWN = 0.1f;
    public const float SWINGTIMER = 0.1f;

    /// <summary>
    /// Facing recorded after each player update; sprite updates during a nail animation force the
    /// player back to it.
    /// </summary>
    public static Facings PreviousFacing = Facings.Right;
    /// <summary>
    /// Remaining cooldown in seconds before another swing may start; SwingBegin reloads it from the
    /// session.
    /// </summary>
    public static float SwingCooldown = IxsaliaModule.Session.SwingCooldown;
    public static float SwingTimer = 0;
    public static float FREEZEFRAMECOOLDOWN = 0.2f;
    public static float FreezeFrameCooldown = 0;
    /// <summary>
    /// Set by a press in one update and consumed by SwingBegin at the start of the next, after any
    /// 0.02s freeze.
    /// </summary>
    public static bool SwingPressed = false;
    public static bool SwingHit = false;
    public static bool HasTinked = false;

    public static bool StartDashNextFrame = false;
    public static bool SuppressDashEvents = false;

    /// <summary>
    /// Keys are the rounded unit aim vectors: an aim normalized to (0.707, 0.707) rounds to (1, 1)
    /// and picks the diagonal down animation. Left and right share names and rely on Facing for
    /// mirroring.
    /// </summary>
    public static readonly Dictionary<Vector2, string> SwingAnimations = new() {
        {new(1, 0), "ixsalia_nailSide"},
        {new(1, 1), "ixsalia_nailDiagonalDown"},
        {new(0, 1), "ixsalia_nailDown"},
        {new(-1, 1), "ixsalia_nailDiagonalDown"},
        {new(-1, 0), "ixsalia_nailSide"},
        {new(-1, -1), "ixsalia_nailDiagonalUp"},
        {new(0, -1), "ixsalia_nailUp"},
        {new(1, -1), "ixsalia_nailDiagonalUp"},
    };

    /// <summary>
    /// Hitbox(width, height, x, y) offsets relative to the player's position, whose y is at the
    /// feet: the right box spans x 1 to 18 and y -14 to 0. These instances are shared and have
    /// their Position changed temporarily in NailCollide.
    /// </summary>
    public static readonly Dictionary<Vector2, Collider> NailHitBoxes = new() {
        {new(1, 0), new Hitbox(17, 14, 1, -14)}, // right
        {new(1, 1), new Hitbox(16, 18, -2, -20 + 9)}, // diagonal down right
        {new(0, 1), new Hitbox(18, 18, -9, -25 + 19)}, // down
        {new(-1, 1), new Hitbox(16, 18, -14, -20 + 9)}, // diagonal down left
        {new(-1, 0), new Hitbox(17, 14, -18, -14)}, // left
        {new(-1, -1), new Hitbox(16, 18, -14, -20)}, // diagonal up left
        {new(0, -1), new Hitbox(18, 18, -9, -25)}, // up
        {new(1, -1), new Hitbox(16, 18, -2, -20)}, // diagonal up right
    };
    private static Vector2 _nailDir;
    public static Vector2 AbsoluteNailDir;
    /// <summary>
    /// Holds the same entries as NailHitBoxes.
    /// </summary>
    public static readonly Dictionary<Vector2, Collider> StrictNailHitBoxes = new() {
        {new(1, 0), new Hitbox(17, 14, 1, -14)}, // right
        {new(1, 1), new Hitbox(16, 18, -2, -20 + 9)}, // diagonal down right
        {new(0, 1), new Hitbox(18, 18, -9, -25 + 19)}, // down
        {new(-1, 1), new Hitbox(16, 18, -14, -20 + 9)}, // diagonal down left
        {new(-1, 0), new Hitbox(17, 14, -18, -14)}, // left
        {new(-1, -1), new Hitbox(16, 18, -14, -20)}, // diagonal up left
        {new(0, -1), new Hitbox(18, 18, -9, -25)}, // up
        {new(1, -1), new Hitbox(16, 18, -2, -20)}, // diagonal up right
    };

    /// <summary>
    /// Largest rebound requested during the current NailCollide call; -1 means none was requested.
    /// </summary>
    public static float HighestReboundMultiplier;
    /// <summary>
    /// Seconds left in which holding toward wallBoostDir after a downward swing beside a platform
    /// grants horizontal speed.
    /// </summary>
    public static float NailWallBoostTimer = 0;
    public static List<Component> NailColliders;

    /// <summary>
    /// Direction relative to gravity. Setting it also sets AbsoluteNailDir in world space, flipping
    /// Y when GravityHelper reports the player inverted, so an up swing (0, -1) becomes (0, 1).
    /// </summary>
    public static Vector2 RelativeNailDir
    {
        get { return _nailDir; }
        set
        {
            _nailDir = value;
            AbsoluteNailDir = _nailDir;
            if (GravityHelperImports.IsPlayerInverted())
            {
                AbsoluteNailDir.Y = AbsoluteNailDir.Y * -1;
            }
        }
    }

    private static void Player_CallDashEvents(On.Celeste.Player.orig_CallDashEvents orig, Player self)
    {
        // Suppresses exactly one dispatch, because the flag is cleared on use.
        if (SuppressDashEvents)
        {
            SuppressDashEvents = false;
            return;
        }

        orig(self);
    }

    public static void Player_UpdateSprite(On.Celeste.Player.orig_UpdateSprite orig, Player self)
    {
        // While a nail animation plays the original sprite update is skipped, so vanilla animation
        // selection cannot replace the swing. Facing is locked, and scale eases back to 1 at 1.75
        // per second.
        if (self.Sprite.CurrentAnimationID.StartsWith("ixsalia_nail"))
        {
            self.Facing = PreviousFacing;
            self.Sprite.Scale.X = Calc.Approach(self.Sprite.Scale.X, 1f, 1.75f * Engine.DeltaTime);
            self.Sprite.Scale.Y = Calc.Approach(self.Sprite.Scale.Y, 1f, 1.75f * Engine.DeltaTime);
            // In StDummy the method returns without changing the playback rate.
            if (self.StateMachine.State != Player.StDummy)
            {
                if (self.level.InSpace)
                {
                    self.Sprite.Rate = 0.5f;
                    return;
                }

                self.Sprite.Rate = 1f;
                return;
            }
        }
        else
        {
            orig(self);
        }
    }

    public static void Player_Update(On.Celeste.Player.orig_Update orig, Player self)
    {
        // The original update runs first, so every check below sees this frame's physics and
        // state.
        orig(self);

        if (IxsaliaModule.CelesteNetEnabled)
        {
            CNetUpdate();
        }

        PreviousFacing = self.Facing;

        // Re-enters the dash a knockback interrupted. calledDashEvents and SuppressDashEvents keep
        // dash events from firing again, and FreezeTimer = 0 cancels any pending freeze.
        if (StartDashNextFrame)
        {
            StartDashNextFrame = false;
            SuppressDashEvents = true;
            self.StateMachine.ForceState(Player.StDash);
            self.calledDashEvents = true;
            Engine.FreezeTimer = 0;
        }

        if (NailWallBoostTimer > 0.0)
        {
            NailWallBoostTimer -= Engine.DeltaTime;
            // The boost fires at most once per window, because the timer is zeroed when it
            // applies: moveX 1 gives Speed.X = 130.
            if (self.moveX == self.wallBoostDir)
            {
                self.Speed.X = 130f * self.moveX;
                NailWallBoostTimer = 0f;
            }
        }

        // This check comes before the input check below, so a press detected this frame starts the
        // swing next frame.
        if (SwingPressed && !self.Dead)
        {
            SwingBegin(self);
            SwingPressed = false;
        }

        if (SwingTimer > 0)
        {
            SwingTimer -= Engine.DeltaTime;
            // Hits are checked every frame of the swing; a landed hit zeroes SwingTimer inside
            // NailCollide.
            NailCollide(self);
        }

        if (IxsaliaHelper.NailEnabled()
            && IxsaliaHelper.SwingButtonPressed()
            && SwingCooldown <= 0
            && self.Holding == null
            && AllowedStates.Contains(self.StateMachine.State))
        {
            // Both buffers are consumed so the same press is not read again as a grab or as a
            // second swing.
            IxsaliaModule.GrabButton.ConsumeBuffer();
            IxsaliaModule.SwingButton.ConsumeBuffer();
            SwingPressed = true;
            if (IxsaliaModule.Settings.NailFreezeFrames && FreezeFrameCooldown <= 0)
            {
                // The brief freeze is skipped while FreezeFrameCooldown runs; ConsumeSwing clears
                // that cooldown after a hit.
                Celeste.Freeze(0.02f);
            }
        }

        if (SwingCooldown > 0)
        {
            SwingCooldown -= Engine.DeltaTime;
        }

        if (FreezeFrameCooldown > 0)
        {
            FreezeFrameCooldown -= Engine.DeltaTime;
        }
    }

    public static void SwingBegin(Player self)
    {
        if (Input.MoveX.Value != 0)
        {
            // Facings values are -1 and 1, so horizontal input converts directly into a facing.
            PreviousFacing = self.Facing = (Facings)Input.MoveX.Value;
        }

        FreezeFrameCooldown = FREEZEFRAMECOOLDOWN;
        SwingCooldown = IxsaliaModule.Session.SwingCooldown;
        SwingTimer = SWINGTIMER;
        SwingHit = false;
        HasTinked = false;

        // lastAim is normalized before rounding picks a hitbox and animation key.
        RelativeNailDir = Calc.SafeNormalize(self.lastAim);

        // Get list of nail collider components in the scene
        NailColliders = self.Scene.Tracker.GetComponents<IxsaliaNailCollider>();

        // Only colliders whose entities have the feature enabled are kept for this swing.
        List<Component> comps = new List<Component>();
        foreach (IxsaliaNailCollider c in NailColliders)
        {
            if (IxsaliaHelper.FeatureEnabled(c.Entity))
            {
                comps.Add(c);
            }
        }
        NailColliders = comps;

        // Set all to have not been hit
        foreach (IxsaliaNailCollider collider in NailColliders)
        {
            // Resets the per-swing flag that NailCollide checks, so each collider can take one hit
            // per swing.
            collider.HasBeenHit = false;
        }

        if (!IxsaliaHelper.DiagonalsEnabled())
        {
            // With diagonals off, the direction is snapped before AbsoluteNailDir is used for the
            // hitbox below.
            RelativeNailDir = IxsaliaHelper.ConvertTo4Dirs(RelativeNailDir);
        }

        NailHitbox existingHitbox = self.Get<NailHitbox>();

        if (existingHitbox != null)
        {
            // Only one NailHitbox is kept on the player, so a new swing replaces the visual of the
            // last one.
            self.Remove(existingHitbox);
        }

        self.Add(new NailHitbox(SWINGTIMER, AbsoluteNailDir.Round()));

        if (IxsaliaModule.CelesteNetEnabled)
        {
            CNetSendSwing();
        }

        // Timers, colliders and the hitbox above are still set up, so a feather swing can hit
        // without playing an animation.
        if (self.StateMachine.State == Player.StStarFly) { return; } // no animation plays for nail swings while flying as a feather

        // Assign the sprite based on where the player is swinging
        if (IxsaliaHelper.SkinHasNailAnimation(self) && !IxsaliaModule.UnsupportedSkins.Contains(self.Sprite.spriteName))
        {
            self.Sprite.Play(SwingAnimations[RelativeNailDir.Round()], true);
            if (self.onGround && RelativeNailDir.Y > 0)
            {
                // A downward swing on the ground replaces the directional animation just started.
                self.Sprite.Play("ixsalia_nailDown_ground", true);
            }
            self.Play("event:/bratano_ixsalia/swing");
        }
        else
        {
            // Fallback for skins without nail animations: frame 1 of the throw animation, or hug
            // for a downward swing on the ground.
            self.Sprite.Play("throw", true);
            if (self.Sprite.CurrentAnimationTotalFrames >= 1)
            {
                self.Sprite.SetAnimationFrame(1);
            }
            if (self.onGround && RelativeNailDir.Y > 0)
            {
                self.Sprite.Play("hug", true);
            }
            self.Play("event:/bratano_ixsalia/swing");
        }
    }

    public static void NailCollide(Player self)
    {
        Vector2 checkPos = self.Position + Vector2.UnitX * (int)self.Facing;
        // True only for a straight-down swing while a Platform sits one pixel away in the facing
        // direction; it later arms the wall boost.
        bool isCollidingHorizontally = RelativeNailDir == Vector2.UnitY && self.CollideCheck<Platform>(checkPos);

        HighestReboundMultiplier = -1f;

        Collider origHitbox = self.Collider;
        // The player's collider is swapped for the nail box so each HitCheck tests the nail area
        // against the collider.
        self.Collider = NailHitBoxes[AbsoluteNailDir.Round()];

        Vector2 origPosition = self.Collider.Position;
        if (GravityHelperImports.IsPlayerInverted())
        {
            // Under inverted gravity the box is shifted down 14 pixels. Because the dictionary
            // hitbox is shared, its position is restored before the original collider is put back.
            self.Collider.Position.Y += 14f;
        }

        // Overlaps are gathered before any handler runs, so handlers act with the player's real
        // collider restored.
        List<Component> toHit = new List<Component>();
        foreach (IxsaliaNailCollider collider in NailColliders)
        {
            if (collider.HasBeenHit != true && collider.HitCheck(self))
            {
                toHit.Add(collider);
            }
        }
        self.Collider.Position = origPosition;
        self.Collider = origHitbox;

        foreach (IxsaliaNailCollider collider in toHit)
        {
            collider.InvokeNailHit(self, AbsoluteNailDir);
        }

        // Every NailHit handler runs before any AfterNailHit handler.
        foreach (IxsaliaNailCollider collider in toHit)
        {
            collider.InvokeAfterNailHit(self, AbsoluteNailDir);
        }

        if (HighestReboundMultiplier != -1f)
        {
            // Rebound is applied once per frame, using the largest multiplier requested by any
            // collider hit.
            ApplyKnockback(HighestReboundMultiplier);
        }

        if (SwingHit)
        {
            if (isCollidingHorizontally)
            {
                self.wallBoostDir = -(int)self.Facing;
                NailWallBoostTimer = 0.1f;
            }
            // A landed hit ends the swing, so no further colliders are checked on later frames.
            SwingTimer = 0;

            // Change nail hitbox colour
            NailHitbox nailHitbox = self.Get<NailHitbox>();

            if (nailHitbox != null)
            {
                nailHitbox.Color.G = 40;
                nailHitbox.Color.A = 128;
            }
        }
    }
    /// <summary>
    /// Keeps the largest request, raised to at least 1: calls with 0.5 and then 2 give 1 and then
    /// 2, and a later 0.5 changes nothing.
    /// </summary>
    public static void NailRebound(float multiplier = 1.0f)
    {
        if (multiplier > HighestReboundMultiplier)
        {
            HighestReboundMultiplier = System.Math.Max(multiplier, 1.0f);
        }
    }

    public static void ApplyKnockback(float multiplier)
    {
        Player player = Engine.Scene.Tracker.GetEntity<Player>();
        if (player.StateMachine.State == Player.StStarFly) { return; } // no knockback while flying as a feather

        // Base values are scaled linearly; at multiplier 2 the vertical recoil becomes -400.
        float varJumpSpeed = -105 * multiplier;
        float verticalRecoilAmount = -200 * multiplier;
        float horizontalRecoilAmount = 125 * multiplier;
        float verticalSpeedAddition = 40 * multiplier;
        float horizontalSpeedAddition = 80 * multiplier;

        void ApplyUpwardKnockback(Player self, float jumpSpeed, float varJumpTimer, float recoilAmount)
        {
            self.AutoJump = true;
            self.varJumpSpeed = jumpSpeed;
            self.varJumpTimer = varJumpTimer;
            self.jumpGraceTimer = 0f;
            if (self.dashAttackTimer > 0.05 && self.SuperWallJumpAngleCheck)
            {
                // During a dash that passes SuperWallJumpAngleCheck the bounce is at least -290 at
                // multiplier 1, instead of the recoil amount.
                self.Speed.Y = Math.Min(self.Speed.Y - verticalSpeedAddition, -250f - verticalSpeedAddition);
            }
            else
            {
                self.Speed.Y = Math.Min(self.Speed.Y - verticalSpeedAddition, recoilAmount);
            }
        }

        void ApplyHorizontalKnockback(Player self, int swingDirection)
        {
            // Pushes opposite the swing: swinging right with Speed.X 90 gives min(10, -125) =
            // -125. forceMoveX briefly holds that direction against input.
            self.Speed.X = swingDirection == 1 ?
                Math.Min(self.Speed.X - horizontalSpeedAddition, -horizontalRecoilAmount) :
                Math.Max(self.Speed.X + horizontalSpeedAddition, horizontalRecoilAmount);
            self.forceMoveX = -swingDirection;
            self.forceMoveXTimer = self.onGround ? 0.03f : 0.05f;
            self.Sprite.Scale = new Vector2(1.1f, 0.8f);
            if (self.dashAttackTimer > 0.05 && self.SuperWallJumpAngleCheck)
            {
                self.Speed.Y = Math.Min(self.Speed.Y, -180f - verticalSpeedAddition);
            }
        }

        void ApplyUpDiagonalKnockback(Player self, int swingDirection)
        {
            // Called for down-diagonal swings and pushes upward at 80% of the straight bounce
            // strength.
            ApplyUpwardKnockback(self, varJumpSpeed * 0.8f, 0.096f, verticalRecoilAmount * 0.8f);
            self.forceMoveX = -swingDirection;
            self.forceMoveXTimer = self.onGround ? 0.03f : 0.05f;
            AdjustSpeedBasedOnDirection(self, swingDirection);
            self.Sprite.Scale = new Vector2(1.2f, 0.9f);
        }

        void ApplyDownDiagonalKnockback(Player self, int swingDirection)
        {
            self.forceMoveX = -swingDirection;
            self.forceMoveXTimer = self.onGround ? 0.03f : 0.05f;
            // Called for up-diagonal swings and pushes downward to at least 160 at multiplier 1.
            self.Speed.Y = Math.Max(self.Speed.Y + verticalSpeedAddition, -verticalRecoilAmount * 0.8f);
            AdjustSpeedBasedOnDirection(self, swingDirection);
            self.Sprite.Scale = new Vector2(1.2f, 0.9f);
        }

        void AdjustSpeedBasedOnDirection(Player self, int swingDirection)
        {
            // If the player already moves away from the swing, only 60% of the recoil is added (75
            // at multiplier 1); otherwise the full 125 is added.
            if (Math.Sign(self.Speed.X) == -swingDirection)
            {
                self.Speed.X += horizontalRecoilAmount * 0.6f * -swingDirection;
            }
            else
            {
                self.Speed.X += horizontalRecoilAmount * -swingDirection;
            }
        }

        player.varJumpTimer = 0;
        // The branch uses the gravity-relative direction, with Y positive downward, so swinging
        // down bounces the player up.
        int xDirection = Math.Sign(RelativeNailDir.X);
        int yDirection = Math.Sign(RelativeNailDir.Y);

        switch (xDirection)
        {
            case 0:
                switch (yDirection)
                {
                    case -1:
                        // An upward swing pushes the player down: Speed.Y 0 becomes max(40, 200) =
                        // 200 at multiplier 1.
                        player.Speed.Y = Math.Max(player.Speed.Y + verticalSpeedAddition, -verticalRecoilAmount);
                        player.Sprite.Scale = new Vector2(0.6f, 1.4f);
                        break;
                    case 1:
                        ApplyUpwardKnockback(player, varJumpSpeed, 0.120f, verticalRecoilAmount);
                        player.Sprite.Scale = new Vector2(0.6f, 1.4f);
                        break;
                }
                break;
            case -1:
                switch (yDirection)
                {
                    case -1:
                        ApplyDownDiagonalKnockback(player, -1);
                        break;
                    case 0:
                        ApplyHorizontalKnockback(player, -1);
                        break;
                    case 1:
                        ApplyUpDiagonalKnockback(player, -1);
                        break;
                }
                break;
            case 1:
                switch (yDirection)
                {
                    case -1:
                        ApplyDownDiagonalKnockback(player, 1);
                        break;
                    case 0:
                        ApplyHorizontalKnockback(player, 1);
                        break;
                    case 1:
                        ApplyUpDiagonalKnockback(player, 1);
                        break;
                }
                break;
        }

        if (player.StateMachine.State == Player.StDash
            && player.dashAttackTimer > 0.14f
            && player.StartedDashing)
        {
            // Use a flag to suppress the dash events, so that they don't peek through
            StartDashNextFrame = true;
        }

        // Forcing the normal state leaves dash and the other allowed states; an interrupted dash
        // is restored by the flag above on the next update.
        player.StateMachine.State = Player.StNormal;
    }

    public static void ConsumeSwing()
    {
        // Marks the swing as landed so NailCollide ends it, and clears the freeze cooldown so the
        // next swing can freeze again.
        SwingHit = true;
        FreezeFrameCooldown = 0;
    }

    public static void PlayNailTinkSound()
    {
        // HasTinked is reset by SwingBegin, so the tink sound plays at most once per swing.
        if (!HasTinked)
        {
            Engine.Scene.Tracker.GetEntity<Player>().Play("event:/bratano_ixsalia/tink");
            HasTinked = true;
        }
    }

    public static void CNetSendSwing()
    {
        // Sends the rounded world-space direction for CelesteNet ghosts.
        NailComponent.HitGhost(AbsoluteNailDir.Round());
    }

    public static void CNetUpdate()
    {
        NailComponent.Update();
    }
}
