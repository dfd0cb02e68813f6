/*
 * On a nail hit a RotateSpinner rebounds the player and ends the swing, and when the SpikeSpinner
 * setting is on it is knocked 70 pixels along the nail direction.
 */
using Celeste.Mod.Ixsalia.Components;
namespace Celeste.Mod.Ixsalia.Entities.EntityHooks;

using System.Collections;
using Monocle;

public class RotateSpinnerHook {

    public static void Added(Entity self, Scene scene) {
        if (self.Get<IxsaliaNailCollider>() == null) {
            self.Add(IxsaliaAPI.CreateNailCollider(OnNailHit, (RotateSpinner)self));
        }
    }

    private static bool OnNailHit(Player player, Vector2 nailDir, RotateSpinner self) {
        Logger.Verbose("Ixsalia Nail", "RotateSpinner hit!");
        IxsaliaAPI.ApplyNailRebound();
        IxsaliaAPI.PlayNailTinkSound();
        IxsaliaAPI.ConsumeNailSwing();
        if (IxsaliaModule.Settings.SpikeSpinner) {
            self.Add(new Coroutine(Sequence(self)));
        }
        return true;

        IEnumerator Sequence(RotateSpinner self) {
            // Stops the spinner's own rotation; nothing here sets Moving back, so it stays where
            // the push ends.
            self.Moving = false;
            Vector2 start = self.Position;
            Vector2 end = start + nailDir * 70f;
            // Runs 13 frames (i = 1, 9, ..., 97); CubeOut of 0.97 is about 0.99997, so the last
            // step lands almost exactly on end.
            for (int i = 1; i <= 100; i += 8) {
                self.SceneAs<Level>().ParticlesBG.Emit(BladeTrackSpinner.P_Trail, 2, self.Position, Vector2.One * 3f);
                self.Position = Vector2.Lerp(start, end, Ease.CubeOut(i / 100f));
                yield return null;
            }
        }
    }
}
