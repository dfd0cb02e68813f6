/*
 * Holds per-entity nail flags set at construction; when DisableInteract is set, adding it removes
 * the first PlayerCollider found on the entity, so touching the entity no longer triggers that
 * collision.
 */
using Monocle;

namespace Celeste.Mod.Ixsalia.Components;

public class NailModifier : Component
{
    public bool Block;
    public bool Enable;

    public bool DisableInteract;
    public bool StrictHitboxes;

    public NailModifier(bool block = false, bool enable = false, bool disableInteract = false, bool strictHitboxes = false) : base(true, true)
    {
        Block = block;
        Enable = enable;
        
        DisableInteract = disableInteract;
        StrictHitboxes = strictHitboxes;
    }

    public override void Added(Entity entity)
    {
        base.Added(entity);

        if (!DisableInteract) return;
        entity.Get<PlayerCollider>()?.RemoveSelf();
    }
}
