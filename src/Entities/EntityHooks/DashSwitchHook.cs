/*
 * Gives a DashSwitch a nail collider unless it has one. A hit hands the nail direction to the
 * switch's own dash handler and discards its result, then always rebounds and spends the swing.
 */
using Celeste.Mod.Ixsalia.Components;
using Monocle;
namespace Celeste.Mod.Ixsalia.Entities.EntityHooks;

public class DashSwitchHook {

    public static void Added(Entity self, Scene scene) {
        if (self.Get<IxsaliaNailCollider>() == null) {
            self.Add(IxsaliaAPI.CreateNailCollider(OnNailHit, (DashSwitch)self));
        }
    }

    /// <summary>
    /// The switch decides from the nail's direction whether it is pressed.
    /// </summary>
    private static bool OnNailHit(Player player, Vector2 nailDir, DashSwitch self) {
        Logger.Verbose("Ixsalia Nail", "DashSwitch hit!");
        self.OnDashed(player, nailDir);
        IxsaliaAPI.ApplyNailRebound();
        IxsaliaAPI.ConsumeNailSwing();
        return true;
    }
}
