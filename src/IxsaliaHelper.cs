using System;
using System.Linq;
using Celeste.Mod.Ixsalia.Components;
using Celeste.Mod.Ixsalia.Mechanics;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.Ixsalia;

public static class IxsaliaHelper
{
    public static Level Level;

    public static bool NailEnabled() => IxsaliaModule.Settings.ForceEnableNail || IxsaliaModule.Session.NailEnabled;

    public static bool SwingButtonPressed() => IxsaliaModule.SwingButton.Pressed;

    /// <summary>
    /// A blocking modifier wins over an enabling one; without either the entity follows whether the
    /// nail is on.
    /// </summary>
    public static bool FeatureEnabled(Entity entity)
    {
        NailModifier modifier = entity?.Get<NailModifier>();
        if (modifier?.Block == true)
            return false;
        if (modifier?.Enable == true)
            return true;
        return NailEnabled();
    }

    public static bool DiagonalsEnabled() => IxsaliaModule.Settings.NailDiagonals;

    /// <summary>
    /// A diagonal becomes the vertical direction with the same Y sign.
    /// </summary>
    public static Vector2 ConvertTo4Dirs(Vector2 dir) => dir.X != 0 && dir.Y != 0 ? new Vector2(0, Math.Sign(dir.Y)) : dir;

    public static bool SkinHasNailAnimation(Player player) => Nail.SwingAnimations.Values.All(player.Sprite.Has);

    /// <summary>
    /// The signed angle from a to b in radians.
    /// </summary>
    public static float AngleBetween(Vector2 a, Vector2 b) => MathF.Atan2(a.X * b.Y - a.Y * b.X, a.X * b.X + a.Y * b.Y);
}
