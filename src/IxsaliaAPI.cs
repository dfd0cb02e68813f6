using System;
using Celeste.Mod.Ixsalia.Components;
using Celeste.Mod.Ixsalia.Mechanics;
using Microsoft.Xna.Framework;
using Monocle;
using MonoMod.ModInterop;

namespace Celeste.Mod.Ixsalia;

/// <summary>
/// The mod's API, exported to other mods through ModInterop.
/// </summary>
[ModExportName("IxsaliaAPI")]
public static class IxsaliaAPI
{
    /// <summary>
    /// The callback gets the player, the nail direction, then the parameters.
    /// </summary>
    public static IxsaliaNailCollider CreateNailCollider(Delegate callback, params object[] parameters) =>
        IxsaliaNailCollider.CreateCollider(callback, null, parameters);

    public static IxsaliaNailCollider CreateNailColliderWithCustomHitbox(Delegate callback, Hitbox hitbox, params object[] parameters) =>
        IxsaliaNailCollider.CreateCollider(callback, hitbox, parameters);

    public static void ApplyNailRebound(float multiplier = 1f) => Nail.NailRebound(multiplier);

    public static void PlayNailTinkSound() => Nail.PlayNailTinkSound();

    public static void ConsumeNailSwing() => Nail.ConsumeSwing();

    public static Vector2 GetGravityRelativeNailDir() => Nail.RelativeNailDir;
}
