/*
 * Gives an entity a nail collider unless it already has one; a hit logs, rebounds the player,
 * plays the tink sound, spends the swing and reports true.
 */
using Celeste.Mod.Ixsalia.Components;
using Monocle;
namespace Celeste.Mod.Ixsalia.Entities.EntityHooks;

public class CatEyeHook {

    public void Added(Entity self, Scene scene) {
        if (self.Get<IxsaliaNailCollider>() == null) {
            self.Add(IxsaliaAPI.CreateNailCollider(OnNailHit));
        }
    }

    private bool OnNailHit(Player player, Vector2 nailDir) {
        Logger.Verbose("Ixsalia Nail", "CatEye hit!");
        IxsaliaAPI.ApplyNailRebound();
        IxsaliaAPI.PlayNailTinkSound();
        IxsaliaAPI.ConsumeNailSwing();
        return true;
    }
}
