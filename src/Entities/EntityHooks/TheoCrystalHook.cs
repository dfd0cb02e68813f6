/*
 * Makes the nail knock a Theo crystal around. Added attaches a nail collider with its own hitbox
 * and a coroutine that runs for the entity's life, and OnNailHit sets the crystal's speed from the
 * nail direction, hitting harder when struck downward in the air.
 */
using System.Collections;
using Celeste.Mod.Ixsalia.Components;
using MonoMod.Utils;
namespace Celeste.Mod.Ixsalia.Entities.EntityHooks;

using Monocle;

/// <summary>
/// A hook for adding interactions to the Theo Crystal entity.
/// </summary>
internal class TheoCrystalHook {

    public static void Added(Entity self, Scene scene) {
        // A 17 by 16 box from x -8 to 9 and y -17 to -1, so it sits above the entity's position.
        Hitbox rectangle = new Hitbox(17, 16, -8, -17);

        if (self.Get<IxsaliaNailCollider>() == null) {
            self.Add(IxsaliaAPI.CreateNailColliderWithCustomHitbox(OnNailHit, rectangle, (TheoCrystal)self));
        }
        self.Add(new Coroutine(CheckEnabled((TheoCrystal)self, (Level)scene)));
    }

    private static IEnumerator CheckEnabled(TheoCrystal self, Level level) {
        while (true) {
            if (IxsaliaHelper.FeatureEnabled(self)) {
                // Renewed every frame while the feature is on, so the timer never runs out and the
                // crystal cannot be picked up.
                self.Hold.cannotHoldTimer = 0.02f;
            }
            yield return null;
        }
    }

    private static bool OnNailHit(Player player, Vector2 nailDir, TheoCrystal self) {
        Logger.Verbose("Ixsalia Nail", "TheoCrystal hit!");

        float knockbackStrength = 300f;

        float UpdateSpeed(float speed, float nailDirComponent, bool keepMomentum) {
            // Same direction: at least 300 times the component, or current speed plus 100 times
            // it. Speed 250 hit along +1 gives max(350, 300) = 350.
            if (Math.Sign(speed) == Math.Sign(nailDirComponent)) {
                float additionalSpeed = 100 * Math.Abs(nailDirComponent);
                float baseSpeed = knockbackStrength * Math.Abs(nailDirComponent);
                return Math.Max(Math.Abs(speed) + additionalSpeed, baseSpeed) * Math.Sign(nailDirComponent);
            } else {
                // A zero component keeps the speed on X, and on Y only when it is negative;
                // otherwise the result is zero.
                if (nailDirComponent == 0) {
                    if (keepMomentum || Math.Sign(speed) == -1) {
                        return speed;
                    }
                }
                return knockbackStrength * nailDirComponent;
            }
        }

        // A downward hit relative to gravity rebounds the player; in the air it raises the
        // knockback to 400, which UpdateSpeed sees because it reads the same variable.
        if (IxsaliaAPI.GetGravityRelativeNailDir().Y > 0) {
            IxsaliaAPI.ApplyNailRebound();
            if (!self.OnGround()) {
                knockbackStrength += 100f;
            }
        }

        IxsaliaAPI.PlayNailTinkSound();
        IxsaliaAPI.ConsumeNailSwing();
        self.Speed = new Vector2(
            UpdateSpeed(self.Speed.X, nailDir.X, true),
            UpdateSpeed(self.Speed.Y, nailDir.Y, false));
        return true;
    }
}
