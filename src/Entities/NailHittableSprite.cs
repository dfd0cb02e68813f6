/*
 * Places a sprite that reacts to nail hits inside a rectangle spanned by its first two nodes. The
 * constructor builds the sprite from a texture folder, records which directional hit animations
 * exist, then arms a nail collider. A hit plays the animation closest to the swing direction and
 * removes the collider; OnFinish then either chains into hitFinish or returns to idle and re-adds
 * the collider. Permanent sprites store their id in the session, so when the entity is built again
 * it shows hitFinish and gets no collider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.Ixsalia;
using Celeste.Mod.Entities;
using Celeste.Mod.Ixsalia.Components;
using Microsoft.Xna.Framework;
using Monocle;
using static Celeste.Trigger;

namespace Celeste.Mod.Ixsalia.Entities;

[CustomEntity("Ixsalia/NailHittableSprite")] 
[Tracked(true)]
public class NailHittableSprite : Entity
{
    public string id;
    private IxsaliaNailCollider knc;
    /// <summary>
    /// Maps unit directions, diagonals included, to the hit animation for that direction; it is
    /// filled only with animations the sprite actually has, so it may be empty.
    /// </summary>
    private Dictionary<Vector2, string> hitDirections = [];
    
    public Sprite sprite;
    public string textureFolder;
    public string hitSound;
    public string flag;

    public bool consumeSwing;
    public bool permanent;
    public bool rebound;

    /// <summary>
    /// Frame delays from animationSpeeds split on '|': index 0 is idle, 1 is every hit animation
    /// and 2 is hitFinish.
    /// </summary>
    public string[] delays;

    public NailHittableSprite(EntityData data, Vector2 offset) : base(data.Position + offset)
    {
        // With fewer than two nodes the hitbox can't be built, so the entity is left with no
        // sprite and no collider.
        if (data.Nodes.Length <= 1)
            return;

        id = data.ID.ToString();

        // Normalizes to exactly one trailing slash, e.g. "a/b//" becomes "a/b/", since TryAdd
        // appends animation names directly.
        textureFolder = data.Attr("textureFolder", "objects/ixsalia/swingthing/").TrimEnd('/') + "/";

        Depth = data.Int("depth", 9000);

        hitSound = data.Attr("hitSound", "");
        flag = data.Attr("flag", "");

        consumeSwing = data.Bool("consumeSwing", false);
        rebound = data.Bool("rebound", false);
        permanent = data.Bool("permanent", false);

        delays = data.Attr("animationSpeeds", "3|3|3").Split('|');

        CreateSprite(data.Width, data.Height, data.Bool("flipX"), data.Bool("flipY"), Calc.ToRad(data.Float("rotation")));
        // Must follow CreateSprite, because the table is built from the animations the new sprite
        // has.
        ConstructDirectionLookupTable();

        // Already hit and permanent in this session: show the finished state and skip adding the
        // collider, so it can't be hit again.
        if (IxsaliaModule.Session.HitDecals.Contains(id))
        {
            if (sprite.Has("hitFinish"))
            {
                sprite.Play("hitFinish");
                return;
            }

            sprite.Play("idle");
            
            Logger.Warn(nameof(IxsaliaModule), $"Nail hittable sprite '{id}' does not have a hitFinish animation even though it's marked premanent.");
            
            return;
        }
        
        sprite.Play("idle");
        Hitbox hitbox = GetHitbox(data);

        Add(knc = IxsaliaAPI.CreateNailColliderWithCustomHitbox(OnNailHit, hitbox));
    }

    private void ConstructDirectionLookupTable()
    {
        if (sprite.Has("hitUp"))
            hitDirections.Add(new Vector2(0, -1), "hitUp");
        if (sprite.Has("hitDown"))
            hitDirections.Add(new Vector2(0, 1), "hitDown");
        if (sprite.Has("hitLeft"))
            hitDirections.Add(new Vector2(-1, 0), "hitLeft");
        if (sprite.Has("hitRight"))
            hitDirections.Add(new Vector2(1, 0), "hitRight");
        if (sprite.Has("hitUpLeft"))
            hitDirections.Add(new Vector2(-1, -1), "hitUpLeft");
        if (sprite.Has("hitUpRight"))
            hitDirections.Add(new Vector2(1, -1), "hitUpRight");
        if (sprite.Has("hitDownLeft"))
            hitDirections.Add(new Vector2(-1, 1), "hitDownLeft");
        if (sprite.Has("hitDownRight"))
            hitDirections.Add(new Vector2(1, 1), "hitDownRight");
    }

    private static Hitbox GetHitbox(EntityData data)
    {
        // Nodes become offsets from the entity, and Min/Max make the box independent of node
        // order; the +1 includes both corner pixels. E.g. offsets (8,16) and (0,0) give a 9 by 17
        // box at (0,0).
        Vector2 startPos = data.Nodes[0] - data.Position;
        Vector2 endPos = data.Nodes[1] - data.Position;

        Vector2 position = Vector2.Min(startPos, endPos);
        Vector2 endVector = Vector2.Max(startPos, endPos) + Vector2.One;

        return new Hitbox(endVector.X - position.X, endVector.Y - position.Y, position.X, position.Y);
    }

    public bool OnNailHit(Player player, Vector2 nailDir)
    {
        if (consumeSwing)
            IxsaliaAPI.ConsumeNailSwing();

        if (rebound) 
            IxsaliaAPI.ApplyNailRebound(1f);

        if (hitSound != "")
            Audio.Play(hitSound, Position);

        if (flag != "")
            ((Level)player.Scene).Session.SetFlag(flag);

        if (permanent) 
            IxsaliaModule.Session.HitDecals.Add(id);

        sprite.Play(GetAnimation(player, nailDir));
        // Removing the collider ignores further hits while the animation plays; OnFinish adds it
        // back unless the sprite settles into hitFinish.
        Remove(knc);

        return true;
    }

    private string GetAnimation(Player player, Vector2 nailDir)
    {
        // Flipping negates the scale, so multiplying by its sign mirrors the swing into the
        // sprite's unflipped frame: with flipX, a rightward swing (1,0) becomes (-1,0) and picks
        // hitLeft.
        nailDir *= Calc.Sign(sprite.Scale);

        if (hitDirections.Count == 0) // no direction based animations
        {
            if (!sprite.Has("hit"))
                return sprite.Has("hitFinish") ? "hitFinish" : "idle"; // Just a backup if 'hit' doesn't exist for some reason.

            return "hit";
        }

        // Each table direction is rotated by the sprite's rotation, and the one with the smallest
        // absolute angle to the swing wins, so a diagonal swing falls back to the nearest cardinal
        // when no diagonal animation exists.
        return hitDirections.MinBy(x => Math.Abs(IxsaliaHelper.AngleBetween(nailDir, x.Key.Rotate(sprite.Rotation))))
            .Value;
    }

    public void CreateSprite(int width, int height, bool flipX, bool flipY, float rotation)
    {
        // Replaces any previous sprite, so this can be called again.
        sprite?.RemoveSelf();

        Sprite newSprite = new Sprite(GFX.Game, textureFolder)
        {
            Visible = true,
            OnFinish = OnFinish,
            Justify = new Vector2(.5f, .5f),
            Rotation = rotation,
        };

        newSprite.CenterOrigin();
        newSprite.Scale *= new Vector2(flipX ? -1 : 1, flipY ? -1 : 1);

        // idle is always added and uses delays[0]; every other animation is added only if its
        // textures exist.
        newSprite.AddLoop("idle", "idle", float.Parse(delays[0]));
        TryAdd("hit", "hit", newSprite, false, 1);
        TryAdd("hitUp", "hitUp", newSprite, false, 1);
        TryAdd("hitDown", "hitDown", newSprite, false, 1);
        TryAdd("hitLeft", "hitLeft", newSprite, false, 1);
        TryAdd("hitRight", "hitRight", newSprite, false, 1);
        TryAdd("hitFinish", "hitFinish", newSprite, true, 2);
        TryAdd("hitUpLeft", "hitUpLeft", newSprite, false, 1);
        TryAdd("hitUpRight", "hitUpRight", newSprite, false, 1);
        TryAdd("hitDownLeft", "hitDownLeft", newSprite, false, 1);
        TryAdd("hitDownRight", "hitDownRight", newSprite, false, 1);

        Add(sprite = newSprite);
    }

    public void OnFinish(string currentAnimationId)
    {
        // Only these three hit animations, and every hit of a permanent sprite, chain into
        // hitFinish; every other one goes back to idle and re-arms the collider.
        if (permanent || currentAnimationId == "hit" || currentAnimationId == "hitLeft" || currentAnimationId == "hitRight")
            if (sprite.Has("hitFinish"))
            {
                sprite.Play("hitFinish");
                return;
            }

        sprite.Play("idle");
        Add(knc);
    }

    public void TryAdd(string animId, string animationPath, Sprite newSprite, bool loop, int index)
    {
        // Skips animations with no textures in the folder, so sprite.Has later reports only the
        // ones present.
        if (!GFX.Game.HasAtlasSubtextures(textureFolder + animationPath))
            return;

        if (loop)
            newSprite.AddLoop(animId, animationPath, float.Parse(delays[index]));
        else
            newSprite.Add(animId, animationPath, float.Parse(delays[index]));
    }
}
