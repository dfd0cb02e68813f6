using Celeste.Mod.Ixsalia.Components;
using Celeste.Mod.Ixsalia.Mechanics;
namespace Celeste.Mod.Ixsalia.Entities.EntityHooks;

using Monocle;
using MonoMod.Utils;

public class SpikesHook {

    public static void Added(Entity self, Scene scene) {
        if (self.Get<IxsaliaNailCollider>() == null) {
            self.Add(IxsaliaAPI.CreateNailCollider(OnNailHit, (Spikes)self));
        }
    }

    /// <summary>
    /// A swing that fails the direction check returns false, so there is no rebound, sound or
    /// consumed swing.
    /// </summary>
    private static bool OnNailHit(Player player, Vector2 nailDir, Spikes self) {
        if (SpikesDirectionCheck((int)self.Direction, self.Collider, nailDir, player) == false) {
            return false;
        }
        NailMovement((int)self.Direction, self.Position, nailDir, player);
        Logger.Verbose("Ixsalia Nail", "Spikes Hit!");
        IxsaliaAPI.ApplyNailRebound();
        IxsaliaAPI.PlayNailTinkSound();
        IxsaliaAPI.ConsumeNailSwing();
        return true;
    }

    /// <summary>
    /// <para>Returns true if the nail is swung toward the pointed side of the spikes.</para>
    /// <param name="collider">The collider of spikes.</param>
    /// <param name="nailDir">Direction of the nail.</param>
    /// </summary>
    public static bool SpikesDirectionCheck(int spikeDir, Collider collider, Vector2 nailDir, Player player) {
        // Maps Up, Down, Left, Right to 0 to 3; any other value gives false, which counts as a
        // valid hit.
        Direction dir = (Direction)spikeDir;
        bool missesPoints = dir switch {
            Direction.Up => nailDir.Y <= 0,
            Direction.Down => nailDir.Y >= 0,
            Direction.Left => nailDir.X < 0 || player.Right > collider.AbsoluteRight + 2f,
            Direction.Right => nailDir.X > 0 || player.Left < collider.AbsoluteLeft - 2f,
            _ => false
        };
        // missesPoints marks a swing that does not meet the spikes' points, so it is inverted to
        // give true for valid hits.
        return !missesPoints;
    }

    /// <summary>
    /// <para>Pushes player to avoid being unable to quickly use dream blocks above spikes.</para>
    /// </summary>
    public static void NailMovement(int spikeDir, Vector2 position, Vector2 nailDir, Player player) {
        Direction dir = (Direction)spikeDir;
        // Applies only to a downward swing, with the player at least 4 units below the spikes'
        // position, against side-facing spikes.
        bool besideSideSpikes = Nail.RelativeNailDir == new Vector2(0, 1) 
            && player.Position.Y >= position.Y + 4f
            && dir is Direction.Left or Direction.Right;
        if (besideSideSpikes) {
            int pointSide = dir == Direction.Left ? -1 : 1;
            // A player on the side the spikes point to gets a wall boost away from the facing
            // direction for 0.1 seconds.
            if (Math.Sign(player.Position.X - position.X) == pointSide) {
                player.wallBoostDir = -(int)player.Facing;
                Nail.NailWallBoostTimer = 0.1f;
            }
            // Movement back toward the spikes is halved, except during a dream dash.
            if (Math.Sign(player.Speed.X) == -pointSide && player.StateMachine.state != Player.StDreamDash) {
                player.Speed.X *= 0.5f;
            }
        }
    }

    /// <summary>
    /// The order must match the integer values passed in as spikeDir.
    /// </summary>
    private enum Direction {
        Up,
        Down,
        Left,
        Right
    }
}
