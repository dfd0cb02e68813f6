using Celeste.Mod.Ixsalia.Components;
using Monocle;
namespace Celeste.Mod.Ixsalia.Entities.EntityHooks;

public class CrushBlockHook {

    public static void Added(Entity self, Scene scene) {
        if (self.Get<IxsaliaNailCollider>() == null) {
            self.Add(IxsaliaAPI.CreateNailCollider(OnNailHit, (CrushBlock)self));
        }
    }

    /// <summary>
    /// Calls the block's own dash handler rather than OnDashCollide, so a block that ignores dashes
    /// still moves for the nail.
    /// </summary>
    private static bool OnNailHit(Player player, Vector2 nailDir, CrushBlock self) {
        Logger.Verbose("Ixsalia Nail", "CrushBlock hit!");
        self.OnDashed(player, nailDir);
        IxsaliaAPI.ApplyNailRebound();
        IxsaliaAPI.PlayNailTinkSound();
        IxsaliaAPI.ConsumeNailSwing();
        return true;
    }
}
