/*
 * Nail handling for trigger spikes, where one hook object serves one entity. Added stores the
 * entity in spikes and attaches a collider bound to this instance's OnNailHit. A hit counts only
 * when the swing meets the points and the nail hitbox overlaps the spikes.
 */
using Celeste.Mod.Entities;
using Celeste.Mod.Ixsalia.Components;
using Celeste.Mod.Ixsalia.Mechanics;
using Celeste.Mod.Ixsalia.Module;
namespace Celeste.Mod.Ixsalia.Entities.EntityHooks;

using Monocle;
using MonoMod.Utils;

public class TriggerSpikesHook {
    public Entity? spikes;

    public void Added(Entity self, Scene scene) {
        // OnNailHit and NailCollideCheck both read this field, so Added must run before any hit.
        spikes = self;
        if (self.Get<IxsaliaNailCollider>() == null) {
            self.Add(IxsaliaAPI.CreateNailCollider(OnNailHit));
        }
    }

    public bool OnNailHit(Player player, Vector2 nailDir) {
        // The direction field is read through reflection-based access, not a public member, and as a
        // number, since each kind of trigger spikes has a Directions enum of its own.
        int spikeDir = Convert.ToInt32(DynamicData.For(this.spikes!).Get("direction"));

        // The number is read against SpikesHook's order Up, Down, Left, Right.
        if (!SpikesHook.SpikesDirectionCheck(spikeDir, this.spikes!.Collider, nailDir, player)) {

            return false;
        }
        if (!NailCollideCheck(player)) {
            return false;
        }
        IxsaliaAPI.ApplyNailRebound();
        IxsaliaAPI.PlayNailTinkSound();
        IxsaliaAPI.ConsumeNailSwing();
        return true;
    }

    public bool NailCollideCheck(Player player) {
        Collider holdCollider = player.Collider;
        // The player's collider is swapped for the nail hitbox of the rounded nail direction, so
        // the collision check uses the nail's area.
        player.Collider = Nail.NailHitBoxes[Calc.Round(Nail.AbsoluteNailDir)];
        Vector2 holdPosition = player.Collider.Position;
        if (GravityHelperImports.IsPlayerInverted()) {
            // Shifted 14 pixels down under inverted gravity. The hitbox comes from a shared table,
            // so its position and the player's collider are put back afterwards, or the offset
            // would build up.
            player.Collider.Position.Y += 14;
        }
        bool retValue = player.CollideCheck(this.spikes!);
        player.Collider.Position = holdPosition;
        player.Collider = holdCollider;
        return retValue;
    }
}
