/*
 * Makes an entity respond to the player's nail: HitCheck tests the player against this component's
 * collider, and InvokeNailHit or InvokeAfterNailHit runs the stored action, decrementing the
 * entity's HitCounter when the action returns true. Factory methods build the action either from a
 * delegate with extra arguments or from a method named by string and found by reflection on the
 * entity's type. For actors under inverted gravity, Update mirrors the collider vertically using
 * an untouched clone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Celeste.Mod.Ixsalia.Module;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.Ixsalia.Components;

/// <summary>
/// Tracked lets the scene tracker list these components by type.
/// </summary>
[Tracked]
public class IxsaliaNailCollider : Component
{
    /// <summary>
    /// Both actions return whether the hit counts; a true result decrements the entity's
    /// HitCounter.
    /// </summary>
    public Func<Player, Vector2, bool> AfterHitAction;
    public bool DebugVisible = true;
    public Func<Player, Vector2, bool> HitAction;

    public bool Recoil;
    public bool PlayTinkSound;

    /// <summary>
    /// Keeps the original shape so the inverted position is computed from it each frame instead of
    /// from the already moved collider.
    /// </summary>
    public Collider BaseCollider;
    public Collider Collider;

    public bool? HasBeenHit;

    protected IxsaliaNailCollider(bool recoil, bool playTinkSound, Collider collider = null) : base(true, true)
    {
        Recoil = recoil;
        PlayTinkSound = playTinkSound;
        
        BaseCollider = collider?.Clone();
        Collider = collider;
    }

    public override void Update()
    {
        base.Update();

        if (Entity is not Actor actor) return;
        if (Collider is null) return;
        
        var inverted = GravityHelperImports.IsActorInverted(actor);
        // Example: a base spanning Top -12 to Bottom -4 gets Top 4 when inverted, spanning 4 to
        // 12, and returns to -12 when upright.
        Collider.Top = inverted ? -BaseCollider.Bottom : BaseCollider.Top;

        DebugVisible = IxsaliaHelper.FeatureEnabled(Entity);
    }

    public static IxsaliaNailCollider CreateCollider(Delegate method, Collider collider = null, params object[] parameters) => new(false, false, collider)
    {
        HitAction = (player, nailDir) =>
        {
            var args = new List<object> {player, nailDir};
            args.AddRange(parameters ?? Array.Empty<object>());
            // A null result, as from a method returning void, counts as no hit.
            return (bool?) method.DynamicInvoke(args.ToArray()) ?? false;
        }
    };

    public static IxsaliaNailCollider CreateAfterHitNailCollider(Delegate method, Collider collider = null, params object[] parameters) => new(false, false, collider)
    {
        AfterHitAction = (player, nailDir) =>
        {
            var args = new List<object> {player, nailDir};
            args.AddRange(parameters ?? Array.Empty<object>());
            return (bool?) method.DynamicInvoke(args.ToArray()) ?? false;
        }
    };
    
    public static IxsaliaNailCollider CreateReflectionNailCollider(string method, string parameters, bool recoil = true, bool playTinkSound = false)
    {
        // No collider is passed, so HitCheck falls back to the entity's own collider.
        var knc = new IxsaliaNailCollider(recoil, playTinkSound);
        knc.HitAction = (player, nailDir) =>
        {
            if (recoil)
                Mechanics.Nail.NailRebound();
            
            
            Mechanics.Nail.ConsumeSwing();
            if (playTinkSound)
                player.Play("event:/bratano_ixsalia/tink");
            knc.InvokeReflectionMethod(player, method, parameters);
            // Always reports a hit, so an attached HitCounter is decremented every time this
            // action runs.
            return true;
        };

        return knc;
    }

    public bool HitCheck(Player player)
    {
        if (Entity is null) return false;
        
        var entCol = Entity.Collider;
        // The component's collider is swapped in only for the check and restored before returning,
        // so other collision code keeps seeing the entity's own shape.
        if (Collider is not null) Entity.Collider = Collider;

        var playerCollide = player.CollideCheck(Entity);

        Entity.Collider = entCol;
        return playerCollide;
    }

    public void InvokeNailHit(Player player, Vector2 nailDir)
    {
        if (HitAction is null) return;
        // HasBeenHit keeps the last action result; with no action it stays unchanged.
        HasBeenHit = HitAction?.Invoke(player, nailDir);

        if (HasBeenHit.GetValueOrDefault()) Entity?.Get<HitCounter>()?.Decrement();
    }

    public void InvokeAfterNailHit(Player player, Vector2 nailDir)
    {
        if (AfterHitAction is null) return;
        // Same as InvokeNailHit, but for the action set by CreateAfterHitNailCollider.
        HasBeenHit = AfterHitAction?.Invoke(player, nailDir);
        
        if (HasBeenHit.GetValueOrDefault()) Entity?.Get<HitCounter>()?.Decrement();
    }

    private void InvokeReflectionMethod(Player player, string reflectionMethod, string parameters)
    {
        if (string.IsNullOrEmpty(reflectionMethod)) return;
        
        var paras = new List<object>();
        // Tokens are comma-separated and matched exactly, without trimming; e.g. {player},"abc",2
        // gives player, "abc" and 2f. Any other token must parse as a float or float.Parse throws.
        var splitParams = parameters.Split(',');
        
        foreach (var p in splitParams)
        {
            // An empty string still splits into one empty token, which this stops from being
            // parsed, so the method is called with no arguments.
            if (string.IsNullOrEmpty(parameters)) break;
            
            object para = p switch
            {
                "{player}" => player,
                "{false}" => false,
                "{true}" => true,
                "{null}" => null,
                "{level}" => player.level,
                "{scene}" => player.Scene,
                "{lastAim}" => player.lastAim,
                var x => x.StartsWith('"') ? x.Replace("\"", "") : (object) float.Parse(x)
            };
            
            paras.Add(para);
        }

        var type = Entity.GetType();

        const int maxTries = 5;
        for (var i = 0; i <= maxTries; i++)
        {
            // Instance lookup with these flags does not return private methods declared on base
            // types, so the loop walks up the hierarchy; e.g. a method declared on a grandparent
            // is found at i = 2.
            var method = type.GetMethod(reflectionMethod, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
            
            Logger.Verbose("Ixsalia NailCollider", $"{i}, {method}");
            if (method is not null)
            {
                method.Invoke(Entity, paras.ToArray());
                return;
            }

            // At object BaseType is null and the type stays the same, so later tries repeat the
            // same lookup.
            type = type.BaseType ?? type;
            
            // After six failed lookups (i from 0 to 5) the missing method is reported as an
            // exception.
            if (i >= maxTries)
                throw new Exception($"Nail Modifier could not find method {reflectionMethod} in {Entity.GetType()}");
        }
    }

    public override void DebugRender(Camera camera)
    {
        void Draw(Collider collider)
        {
            if (collider is Circle c)
            {
                Monocle.Draw.Circle(Entity.Position + collider.Position, c.Radius, Color.Green, resolution: 4);
                return;
            }
            
            Monocle.Draw.HollowRect(Entity.Position + collider.Position, collider.Width, collider.Height, Color.Green);
        }
        
        // Drawn only when a collider exists, DebugVisible is set and the nail is enabled; a
        // ColliderList is drawn member by member.
        if (Collider is null || !DebugVisible || !IxsaliaHelper.NailEnabled()) return;
        
        base.DebugRender(camera);
        if (Collider is ColliderList cldrs)
        {
            foreach (var cldr in cldrs.colliders)
                Draw(cldr);
        }
        else
            Draw(Collider);
    }
}
