/*
 * Lets the nail hit a TrackSpinner: it rebounds the player and ends the swing, and with
 * SpikeSpinner on it knocks the spinner off its track and leaves it parked there.
 */
using Celeste.Mod.Ixsalia.Components;
namespace Celeste.Mod.Ixsalia.Entities.EntityHooks;

using Monocle;
using System.Collections;

public class TrackSpinnerHook {
    private static bool OnNailHit(Player player, Vector2 nailDir, TrackSpinner self) {
        Logger.Verbose("Ixsalia Nail", "TrackSpinner hit!");

        IxsaliaAPI.ApplyNailRebound();
        IxsaliaAPI.PlayNailTinkSound();
        IxsaliaAPI.ConsumeNailSwing();
        if (IxsaliaModule.Settings.SpikeSpinner) {
            self.Add(new Coroutine(Sequence(self)));
        }
        return true;

        IEnumerator Sequence(TrackSpinner self) {
            self.Moving = false;
            // Speed as an integer sets the push: 0 gives 24 pixels, 1 gives 48. The total move is
            // that plus the 16-pixel lead from pushStart.
            float distance = ((int)self.Speed + 1) * 24f;
            Vector2 start = self.Position;
            Vector2 pushStart = start + nailDir * 16f;
            Vector2 end = pushStart + nailDir * distance;
            for (int i = 1; i <= 100; i += 8) {
                self.SceneAs<Level>().ParticlesBG.Emit(
                    ParticleTypes.Dust,
                    1,
                    self.Position,
                    Vector2.One * 3f,
                    new Color(Color.DarkSlateGray, 0.4f)
                );
                self.Position = Vector2.Lerp(start, end, Ease.CubeOut(i / 100f));
                yield return null;
            }
            // Start and End both set to end collapse the track to one point, so when it moves
            // again the spinner stays there.
            self.Start = end;
            self.End = end;
            self.Moving = true;
            yield break;
        }
    }

    public static void Added(Entity self, Scene scene) {
        if (self.Get<IxsaliaNailCollider>() == null) {
            self.Add(IxsaliaAPI.CreateNailCollider(OnNailHit, (TrackSpinner)self));
        }
    }
}
