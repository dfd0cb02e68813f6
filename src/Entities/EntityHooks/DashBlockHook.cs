/*
 * Gives a DashBlock a nail collider unless it has one, passing the block as the callback's
 * parameter. A hit breaks the block from the player's centre toward the nail direction, then
 * rebounds and spends the swing, with no tink sound.
 */
using Celeste.Mod.Ixsalia.Components;
using Monocle;
namespace Celeste.Mod.Ixsalia.Entities.EntityHooks;

public class DashBlockHook {

    public static void Added(Entity self, Scene scene) {
        if (self.Get<IxsaliaNailCollider>() == null) {
            self.Add(IxsaliaAPI.CreateNailCollider(OnNailHit, (DashBlock)self));
        }
    }

    /// <summary>
    /// Breaks the block as a dash in the nail's direction would.
    /// </summary>
    private static bool OnNailHit(Player player, Vector2 nailDir, DashBlock self) {
        Logger.Verbose("Ixsalia Nail", "DashBlock hit!");
        self.Break(player.Center, nailDir, true, true);
        IxsaliaAPI.ApplyNailRebound();
        IxsaliaAPI.ConsumeNailSwing();
        return true;
    }
}
