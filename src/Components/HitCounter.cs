/*
 * Shows a remaining-hit count as an image on its entity and counts nail hits down to zero, at most
 * once per frame because Update clears the Hit flag each frame. Reaching zero fires the callback
 * and, if enabled, strips the entity's IxsaliaNailCollider components. IxsaliaNailCollider calls
 * Decrement after a hit that its action reports as successful.
 */
using Celeste.Mod.Ixsalia;
using System;
using System.Collections;
using System.Collections.Generic;
using Celeste.Mod.Core;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.Ixsalia.Components;

public class HitCounter : Component
{
    public int Count;
    public List<MTexture> Textures;
    public Image CountDisplay;
    public bool DisableWhen0;
    
    public bool Hit;

    public Action CallBack;
    public bool Infinite;

    public HitCounter(bool disableWhen0 = false, int count = 3, int displayOffset = -20, Color? color = null) : base(true, true)
    {
        Count = count;
        Textures = GFX.Game.GetAtlasSubtextures("objects/ixsalia/hitCounter/");
        // The texture index is clamped to the atlas range; e.g. count 5 with four textures shows
        // the last one, and a negative count shows the first.
        CountDisplay = new Image(Textures[Math.Min(Math.Max(0, count), Textures.Count - 1)]);
        DisableWhen0 = disableWhen0;
        CountDisplay.Color = color ?? Color.White;
        CountDisplay.Position.Y = displayOffset;

        Hit = false;
    }
    
    /// <summary>
    /// removeKNC becomes DisableWhen0; callBack is invoked dynamically with the given parameters,
    /// and a null callBack leaves the callback a no-op.
    /// </summary>
    public static HitCounter CreateHitCounter(int count, int displayOffset, bool removeKNC, Color color, Delegate callBack = null, params object[] parameters) => new HitCounter(removeKNC, count, displayOffset, color)
    {
        CallBack = () => { callBack?.DynamicInvoke(parameters ?? Array.Empty<object>()); }
    };

    public override void Added(Entity entity)
    {
        base.Added(entity);
        // A negative count removes the counter before its display is ever added.
        if (Count < 0)
        {
            RemoveSelf();
            return;
        }

        entity.Add(CountDisplay);
        // Shifts the image by the entity's center offset so it sits horizontally centered over the
        // entity.
        CountDisplay.Position.X += entity.CenterX - entity.Position.X;
        CountDisplay.CenterOrigin();
        
        // Because this runs on adding, a counter created with count 0 fires its callback
        // immediately.
        UpdateDisplay();
    }
    
    public override void Update()
    {
        base.Update();
        
        Hit = false;
        
        if (IxsaliaModule.CherryHelperEnabled)
            CherryHelperUpdate();
    }

    public void Decrement()
    {
        // Hit blocks a second decrement until the next Update; e.g. two nail colliders hit in the
        // same frame cost one count.
        if (Count <= 0 || Hit)
            return;
        
        Count--;
        UpdateDisplay();
        
        Hit = true;
    }

    public void SetColor(Color color)
    {
        CountDisplay.Color = color;    
    }

    private void UpdateDisplay()
    {
        if (Count < 0)
            Count = 0;
        
        CountDisplay.Texture = Textures[Math.Min(Count, Textures.Count - 1)];
        if (Count != 0) return;
        
        CallBack?.Invoke();
        
        if (DisableWhen0)
            Entity.Add(new Coroutine(RemoveKNC(Entity)));
    }

    /// <summary>
    /// Removes every IxsaliaNailCollider on the entity in one step, then ends.
    /// </summary>
    public IEnumerator RemoveKNC(Entity entity)
    {
        foreach (Component c in entity.Components)
            if (c is IxsaliaNailCollider)
                c.RemoveSelf();

        yield break;
    }
    
    public override void Removed(Entity entity)
    {
        base.Removed(entity);
        // The display image is a component of the entity, so it is removed together with the
        // counter.
        CountDisplay?.RemoveSelf();
    }
    
    // Removes countDisplay when cateye is grabbed
    public void CherryHelperUpdate()
    {
        // Only runs when the entity is a CatEye or derives from it; the display then follows the
        // cat eye's Collidable flag.
        if (!typeof(CherryHelper.CatEye).IsAssignableFrom(Entity.GetType())) return;

        var cateye = Entity as CherryHelper.CatEye;
        CountDisplay.Visible = cateye?.Collidable ?? false;
    }
}
