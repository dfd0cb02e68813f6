/*
 * A dash block built from map data, with an EntityID made from the room name and the map's ID.
 */
using Celeste.Mod.Entities;
using Monocle;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.Ixsalia.Entities;

[CustomEntity("Ixsalia/NailDashBlock")]
public class NailDashBlock : DashBlock {
    public NailDashBlock(EntityData data, Vector2 offset)
        : base(data, offset, new(data.Level.Name, data.ID)) {
    }
}
