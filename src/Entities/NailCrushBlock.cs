/*
 * A crush block that takes dashes only when the map's "canDash" option is set; otherwise
 * OnDashCollide stays null.
 */
using Celeste.Mod.Entities;
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Celeste.Mod.Helpers;
using Celeste.Mod.Core;

namespace Celeste.Mod.Ixsalia.Entities;

[CustomEntity("Ixsalia/NailKevin")]
public class NailCrushBlock : CrushBlock {
    public NailCrushBlock(EntityData data, Vector2 offset) : base(data, offset) {
        // Enable Dashing the Kevin
        OnDashCollide = data.Bool("canDash") ? OnDashed : null;
    }
}
