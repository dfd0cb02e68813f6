/*
 * Lets the player's nail strike boosters. Added attaches a nail collider whose callback,
 * OnNailHit, turns down hits on a respawning or occupied booster. An accepted hit applies the
 * rebound and starts BoosterMove, which slides the booster along the hit direction at a decaying
 * speed. The Update hook then keeps a boosted player attached to a booster that moved that frame,
 * but only for boosters that carry the collider. Load and Unload add and remove that hook as a
 * pair.
 */
using Celeste.Mod.Ixsalia.Components;
using FMOD.Studio;
using Microsoft.Xna.Framework;
using Monocle;
using System.Collections;
namespace Celeste.Mod.Ixsalia.Entities.EntityHooks;

public class BoosterHook {
    public static void Load() {
        On.Celeste.Booster.Update += Booster_Update;
    }

    public static void Unload() {
        On.Celeste.Booster.Update -= Booster_Update;
    }

// We can not hook into Added, since it gets defined in an IL thing for the Childs, meaning it's not overridable
    public static void Added(Entity self, Scene scene) {
        // The check keeps a second collider from being added if Added runs again on the same
        // booster.
        if (self.Get<IxsaliaNailCollider>() == null) {
            self.Add(IxsaliaAPI.CreateNailCollider(OnNailHit, self));
        }
    }

    private static bool OnNailHit(Player player, Vector2 nailDir, Booster self) {
        if (self.respawnTimer > 0 || player.CurrentBooster == self) {
            return false;
        }

        // While the booster is carrying the player, only a swing roughly against the dash counts.
        // Dashing right (1,0) with the nail pointing right gives a dot product of 1, so the hit is
        // turned down; a nail pointing left gives -1, which passes.
        if (Vector2.Dot(player.DashDir, nailDir) > -0.1 && self.BoostingPlayer) {
            return false;
        }

        Logger.Verbose("Ixsalia Nail", "Booster hit!");

        IxsaliaAPI.ApplyNailRebound(1f);
        IxsaliaAPI.ConsumeNailSwing();

        player.CurrentBooster = null;
        Audio.Play(self.red ? "event:/game/05_mirror_temple/redbooster_enter" : "event:/game/04_cliffside/greenbooster_enter", self.Position);
        self.wiggler?.Start();
        // The speed starts at 3 pixels per frame and is multiplied by 0.96 every frame. At the
        // 0.12 stop threshold that is about 79 frames and roughly 72 pixels of travel.
        float movementSpeed = 3;
        float decayRate = 0.96f;
        self.Add(new Coroutine(BoosterMove(nailDir * movementSpeed, decayRate, nailDir, self, player), true));
        return true;
    }

    public static IEnumerator BoosterMove(Vector2 movement, float decayRate, Vector2 dir, Booster self, Player player) {
        // Only exact Booster instances play the appear particles; subclasses skip them.
        if (self.GetType() == typeof(Booster)) {
            self.AppearParticles();
        }

        float particleAngle = Calc.Angle(-dir);
        float minMovement = IxsaliaModule.Session.Version < 1
            ? 0.1f
            : 0.12f;
        while (movement.Length() > minMovement) {
            self.Position += movement;
            if (self.outline != null) {
                self.outline.Position = self.Position;
            }

            movement *= decayRate;
            if (self.loopingSfx != null) {
                self.loopingSfx.Position = self.Position;
            }

            // Particles come only on the 0.04 s interval while the booster moves faster than 1
            // pixel per frame; on every other frame the booster is made collidable.
            if (self.Scene.OnInterval(0.04f) && movement.Length() > 1 && self.particleType != null) {
                (self.Scene as Level)?.ParticlesBG.Emit(self.particleType, 2, self.Position,
                    new Vector2(3f, 3f), particleAngle);
            } else {
                self.Collidable = true;
            }

            yield return null;
        }

        self.wiggler?.Stop();
        if (self.sprite != null) {
            self.sprite.Scale = new Vector2(1f);
        }

        if (IxsaliaModule.Session.Version >= 1) {
            self.Position = self.Position.Round();
        }
    }

    private static void Booster_Update(On.Celeste.Booster.orig_Update orig, Booster self) {
        // The position is sampled before orig runs, so the comparison below sees whether the
        // booster moved during its own update.
        Vector2 prevPos = self.Position;
        orig.Invoke(self);

        // If it doesn't have this component, it doesn't have the other orig-hook
        if (self.Get<IxsaliaNailCollider>() == null) {
            return;
        }

        Player player = self.Scene.Tracker.GetEntity<Player>();
        if (player == null) {
            return;
        }

        // When the player sits in a booster that has just moved and is not dashing, the boost
        // target is recomputed from the booster's centre and the player is moved onto it, so the
        // player follows the sliding booster.
        if (player.CurrentBooster != null && prevPos != self.Position && IxsaliaHelper.FeatureEnabled(self) &&
            player.StateMachine.State !=
            Player.StDash) {
            player.boostTarget = player.CurrentBooster.Center - Booster.playerOffset;
            player.MoveToX(player.boostTarget.X);
            player.MoveToY(player.boostTarget.Y);
        }
    }
}
