/*
 * Reskins a Refill from a texture folder, chosen by twoDash or given as textureFolder, and removes
 * its touch pickup.
 */
using Celeste.Mod.Entities;
using System;
using Celeste.Mod.Ixsalia;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.Ixsalia.Entities;

[CustomEntity("Ixsalia/NailRefill")]
public class NailRefill : Refill
{
    public NailRefill(EntityData data, Vector2 offset) : base(data, offset)
    {
        // Without the base PlayerCollider, touching the refill no longer triggers the base pickup.
        Get<PlayerCollider>()?.RemoveSelf();

        string defaultTextureFolder = data.Bool("twoDash") ? "objects/ixsalia/nailRefill/twoDash" : "objects/ixsalia/nailRefill/oneDash";
        string textureFolder = data.Attr("textureFolder", defaultTextureFolder);

        // Slashes are trimmed at both ends because each path below adds its own '/'.
        textureFolder = textureFolder.Trim('/');
        
        sprite.Stop();
        sprite.ClearAnimations();
        // The base animations are cleared and rebuilt; an empty animation path uses every
        // subtexture under the sprite's Path.
        sprite.Path = $"{textureFolder}/idle";
        sprite.AddLoop("idle", "", 0.1f);
        sprite.Play("idle");
        flash.Stop();
        flash.ClearAnimations();
        flash.Path = $"{textureFolder}/flash";
        flash.Add("flash", "", 0.05f);
        Add(outline = new Image(GFX.Game[$"{textureFolder}/outline"]));
        outline.CenterOrigin();
        outline.Visible = false;
    }
}
