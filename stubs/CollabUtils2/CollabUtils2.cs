// Stand-in for the CollabUtils2 mod: its module, and a mini heart that can be collected.
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.CollabUtils2
{
    public class CollabUtils2Module : EverestModule
    {
        public CollabUtils2Module() => Metadata = new EverestModuleMetadata { Name = "CollabUtils2" };
        public override void Load() { }
        public override void Unload() { }
    }
}

namespace Celeste.Mod.CollabUtils2.Components
{
    public static class HeartSprites { }
}

namespace Celeste.Mod.CollabUtils2.Entities
{
    [CustomEntity("CollabUtils2/MiniHeart")]
    public class MiniHeart : Entity
    {
        public bool Collected;

        public MiniHeart(EntityData data, Vector2 offset) : base(data.Position + offset)
        {
            Collider = new Hitbox(12, 12, -6, -6);
        }

        public void Collect(Player player)
        {
            if (Collected) return;
            Collected = true;
            Collidable = false;
        }
    }
}
