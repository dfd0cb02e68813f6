// Stand-in for the MaxHelpingHand mod: its module, and grouped trigger spikes that keep their
// direction in a private field of their own enum.
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.MaxHelpingHand
{
    public class MaxHelpingHandModule : EverestModule
    {
        public MaxHelpingHandModule() => Metadata = new EverestModuleMetadata { Name = "MaxHelpingHand" };
        public override void Load() { }
        public override void Unload() { }
    }
}

namespace Celeste.Mod.MaxHelpingHand.Entities
{
    [CustomEntity("MaxHelpingHand/GroupedTriggerSpikesUp = LoadUp", "MaxHelpingHand/GroupedTriggerSpikesDown = LoadDown",
        "MaxHelpingHand/GroupedTriggerSpikesLeft = LoadLeft", "MaxHelpingHand/GroupedTriggerSpikesRight = LoadRight")]
    public class GroupedTriggerSpikes : Entity
    {
        public enum Directions { Up, Down, Left, Right }

        private readonly Directions direction;

        public static Entity LoadUp(Level level, LevelData levelData, Vector2 offset, EntityData data) => new GroupedTriggerSpikes(data, offset, Directions.Up);
        public static Entity LoadDown(Level level, LevelData levelData, Vector2 offset, EntityData data) => new GroupedTriggerSpikes(data, offset, Directions.Down);
        public static Entity LoadLeft(Level level, LevelData levelData, Vector2 offset, EntityData data) => new GroupedTriggerSpikes(data, offset, Directions.Left);
        public static Entity LoadRight(Level level, LevelData levelData, Vector2 offset, EntityData data) => new GroupedTriggerSpikes(data, offset, Directions.Right);

        public GroupedTriggerSpikes(EntityData data, Vector2 offset, Directions dir) : base(data.Position + offset)
        {
            direction = dir;
            // Only the direction and collider are kept; unlike the real MaxHelpingHand spikes,
            // these never trigger or kill the player.
            int size = dir is Directions.Up or Directions.Down ? data.Width : data.Height;
            Collider = dir switch
            {
                Directions.Up => new Hitbox(size, 3, 0, -3),
                Directions.Down => new Hitbox(size, 3),
                Directions.Left => new Hitbox(3, size, -3),
                _ => new Hitbox(3, size)
            };
        }
    }
}
