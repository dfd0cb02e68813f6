/*
 * A dash switch loaded from two map types. Each loader turns a map bool into the side before the
 * shared constructor reads it, and "canDash" decides whether dashes set it off.
 */
using Celeste.Mod.Entities;
using Monocle;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.Ixsalia.Entities;

[CustomEntity("Ixsalia/NailDashSwitchH = NailDashSwitchH",
	"Ixsalia/NailDashSwitchV = NailDashSwitchV"
)]
public class NailDashSwitch: DashSwitch {
    /// <summary>
    /// Sprite defaults to the game's "default" switch sprite when the attribute is missing.
    /// </summary>
    public NailDashSwitch(EntityData data, Vector2 offset) : base(
        data.Position + offset,
        data.Enum("side", Sides.Up),
        data.Bool("persistent", false),
        data.Bool("allGates", false),
        new(
            data.Level.Name,
            data.ID
        ),
        data.Attr("sprite", "default")
    ) {
        OnDashCollide = data.Bool("canDash") ? OnDashed : null;
    }

    public static Entity NailDashSwitchH(Level level, LevelData levelData, Vector2 offset, EntityData entityData) {
        // leftSide true gives Left and false gives Right; the vertical loader maps ceiling true to
        // Up and false to Down.
        entityData.Values["side"] = (entityData.Bool("leftSide") ? Sides.Left : Sides.Right);
        return new NailDashSwitch(entityData, offset);
    }

    public static Entity NailDashSwitchV(Level level, LevelData levelData, Vector2 offset, EntityData entityData) {
        entityData.Values["side"] = (entityData.Bool("ceiling") ? Sides.Up : Sides.Down);
        return new NailDashSwitch(entityData, offset);
    }
}
