/*
 * Lets the nail collect a Refill: on a hit it rebounds and ends the swing, then does what touching
 * the refill does, refilling the player and starting its respawn.
 */
using Celeste.Mod.Ixsalia.Components;
namespace Celeste.Mod.Ixsalia.Entities.EntityHooks;

using Monocle;

public class RefillHook {

    public static void Added(Entity self, Scene scene) {
        if (self.Get<IxsaliaNailCollider>() == null) {
            // The cast means this is only valid for Refill entities.
            self.Add(IxsaliaAPI.CreateNailCollider(OnNailHit, (Refill)self));
        }
    }

    private static bool OnNailHit(Player player, Vector2 nailDir, Refill self) {
        IxsaliaAPI.ApplyNailRebound();
        IxsaliaAPI.PlayNailTinkSound();
        IxsaliaAPI.ConsumeNailSwing();
        Logger.Verbose("Ixsalia Nail", "Refill hit!");
        // Refills one or two dashes as set by twoDashes, then disables the refill and starts its
        // routine with a 2.5 second respawn timer.
        player.UseRefill(self.twoDashes);
        Audio.Play(self.twoDashes ? "event:/new_content/game/10_farewell/pinkdiamond_touch" : "event:/game/general/diamond_touch", self.Position);
        Input.Rumble(RumbleStrength.Medium, RumbleLength.Medium);
        self.Collidable = false;
        self.Add(new Coroutine(self.RefillRoutine(player)));
        self.respawnTimer = 2.5f;
        return true;
    }
}
