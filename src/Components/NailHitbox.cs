/*
 * Shows one nail slash on an entity for a given number of seconds: the direction picks a hitbox
 * rectangle relative to the entity and a slash animation, and the sprite stays on the entity until
 * the component removes itself. Each update rebuilds the vertical offsets from the table, so
 * gravity inversion shifts sprite and hitbox without the shift piling up. Render mirrors the
 * sprite by direction and facing.
 */
using Celeste.Mod.Ixsalia.Module;
using System;
using System.Collections.Generic;
using Celeste.Mod.CelesteNet.Client.Entities;
using Celeste.Mod.Core;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.Ixsalia.Components;

public class NailHitbox : Component
{
    public Rectangle Hitbox;
    public Vector2 NailDir;
    
    public float Duration;
    
    public Sprite NailSprite;
    public bool FlipX;

    /// <summary>
    /// Keys are the eight directions with components in -1, 0 and 1; any other direction throws in
    /// Added.
    /// </summary>
    public readonly Dictionary<Vector2, Rectangle> NailHitBoxes = new()
    {
        {new Vector2(1, 0),     new Rectangle(1, -14, 17, 14)},
        {new Vector2(1, 1),     new Rectangle(-2, -11, 16, 18)},
        {new Vector2(0, 1),     new Rectangle(-9, -6, 18, 18)},
        {new Vector2(-1, 1),    new Rectangle(-14, -11, 16, 18)},
        {new Vector2(-1, 0),    new Rectangle(-18, -14, 17, 14)},
        {new Vector2(-1, -1),   new Rectangle(-14, -20, 16, 18)},
        {new Vector2(0, -1),    new Rectangle(-9, -25, 18, 18)},
        {new Vector2(1, -1),    new Rectangle(-2, -20, 16, 18)}
    };

    /// <summary>
    /// Opposite directions share an animation; Render mirrors the sprite for the left-pointing
    /// ones.
    /// </summary>
    public readonly Dictionary<Vector2, string> NailAnimations = new()
    {
        {new Vector2(1, 0),     "slashHorizontal"},
        {new Vector2(1, 1),     "slashDiagonalDown"},
        {new Vector2(0, 1),     "slashVertical"},
        {new Vector2(-1, 1),    "slashDiagonalDown"},
        {new Vector2(-1, 0),    "slashHorizontal"},
        {new Vector2(-1, -1),   "slashDiagonalUp"},
        {new Vector2(0, -1),    "slashVertical"},
        {new Vector2(1, -1),    "slashDiagonalUp"}
    };

    public bool RenderHitbox = true;
    public Color Color = Color.Green;

    public NailHitbox(float duration, Vector2 nailDir) : base(true, true)
    {
        NailDir = nailDir;
        
        Duration = duration;
        
        NailSprite = GFX.SpriteBank.Create("ixsalia_nail");
    }

    public override void Added(Entity entity)
    {
        base.Added(entity);
        Hitbox = NailHitBoxes[NailDir];
 
        NailSprite.Play(NailAnimations[NailDir]);
        // The straight-down slash sprite is raised 13 pixels; Update repeats this after resetting
        // the position.
        if (NailDir == new Vector2(0, 1))
            NailSprite.Position.Y -= 13;

        // Inverted gravity moves both sprite and hitbox 14 pixels down.
        if (GravityHelperImports.IsPlayerInverted())
        {
            NailSprite.Position.Y += 14;
            Hitbox.Y += 14;
        }
        
        // Facing comes from a player here and from a ghost's sprite scale in CNetCheckGhost; it
        // only affects vertical slashes.
        if (entity is Player p)
            FlipX = p.Facing == Facings.Left;

        if (IxsaliaModule.CelesteNetEnabled)
            CNetCheckGhost(entity);

        entity?.Add(NailSprite);
    }

    public override void Removed(Entity entity)
    {
        base.Removed(entity);
        entity.Remove(NailSprite);
    }

    public override void Update()
    {
        base.Update();
        NailSprite.Position.Y = 0;
        Hitbox.Y = NailHitBoxes[NailDir].Y;
        
        switch (NailDir.Y)
        {
            case 1 when NailDir.X == 0:
                NailSprite.Position.Y -= 13;
                break;
        }
        
        if (GravityHelperImports.IsPlayerInverted())
        {
            NailSprite.Position.Y += 14;
            Hitbox.Y += 14;
        }

        // Duration is checked before it is decremented, so the component survives the update in
        // which it reaches zero and is removed on the next.
        if (Duration <= 0)
        {
            RemoveSelf();
            return;
        }
        
        Duration -= Engine.DeltaTime;
    }

    public override void Render()
    {
        base.Render();

        // Example: a left slash (-1, 0) gets scale (-1, 1); a down slash (0, 1) gets (1, -1), and
        // with FlipX it becomes (-1, -1).
        NailSprite.Scale = new Vector2(NailDir.X < 0 ? -1 : 1, NailDir.Y > 0 && NailDir.X == 0 ? -1 : 1);
        
        if (FlipX && NailDir.X == 0)
            NailSprite.Scale.X *= -1;
    }

    public override void DebugRender(Camera camera)
    {
        if (!RenderHitbox) return;
        
        base.DebugRender(camera);
        Draw.HollowRect(Entity.X + Hitbox.X, Entity.Y + Hitbox.Y, Hitbox.Width, Hitbox.Height, Color);
    }
    
    public void CNetCheckGhost(Entity entity)
    {
        if (entity is Ghost g)
            FlipX = Math.Sign(g.Sprite.Scale.X) == -1;
    }
}
