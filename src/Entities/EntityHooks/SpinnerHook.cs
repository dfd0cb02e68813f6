/*
 * A nail hit destroys a CrystalStaticSpinner, then plays the tink sound, rebounds the player and
 * ends the swing.
 */
using Celeste.Mod.Ixsalia.Components;
namespace Celeste.Mod.Ixsalia.Entities.EntityHooks;

using Monocle;

public class SpinnerHook {

    public static void Added(Entity self, Scene scene) {
        if (self.Get<IxsaliaNailCollider>() == null) {
            self.Add(IxsaliaAPI.CreateNailCollider(OnNailHit, (CrystalStaticSpinner)self));
        }
    }

    private static bool OnNailHit(Player player, Vector2 nailDir, CrystalStaticSpinner self) {
        Logger.Verbose("Ixsalia Nail", "Spinner hit!");
        // Passing false calls Destroy with its flag off.
        self.Destroy(false);
        IxsaliaAPI.PlayNailTinkSound();
        IxsaliaAPI.ApplyNailRebound();
        IxsaliaAPI.ConsumeNailSwing();
        return true;
    }
}
