/*
 * Gives an entity a nail collider whose hit plays a ground-hit sound, rebounds the player and uses
 * up the swing, but only while the ForceEnableNail setting is on.
 */
using Celeste.Mod.Ixsalia.Components;
namespace Celeste.Mod.Ixsalia.Entities.EntityHooks;

using Monocle;

public class PlatformHook {

    public static void Added(Entity self, Scene scene) {
        // The null check keeps a second Added call from attaching another collider.
        if (self.Get<IxsaliaNailCollider>() == null) {
            self.Add(IxsaliaAPI.CreateNailCollider(OnNailHit));
        }
        Logger.Verbose("Ixsalia Platform", $"{self}");
    }

    private static bool OnNailHit(Player player, Vector2 nailDir) {
        // With the setting off, the hit returns false and none of its effects happen.
        if (IxsaliaModule.Settings.ForceEnableNail == false) {
            return false;
        }
        Logger.Verbose("Ixsalia Nail", "Platform Hit!");
        player.Play("event:/bratano_ixsalia/groundHit");
        IxsaliaAPI.ApplyNailRebound();
        IxsaliaAPI.ConsumeNailSwing();
        return true;
    }
}
