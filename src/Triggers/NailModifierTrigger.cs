using Celeste.Mod.Entities;
using Celeste.Mod.Ixsalia.Components;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.Ixsalia.Triggers;

/// <summary>
/// When the level wakes, gives every other entity it overlaps a NailModifier, and with a method a
/// nail collider that calls that method on a hit.
/// </summary>
[CustomEntity("Ixsalia/NailModifierTrigger")]
public class NailModifierTrigger : Trigger
{
    public bool block, enable, disableInteract, recoil, playTinkSound;
    public string method, parameters;

    public NailModifierTrigger(EntityData data, Vector2 offset) : base(data, offset)
    {
        block = data.Bool("block");
        enable = data.Bool("enable");
        disableInteract = data.Bool("disableInteract");
        method = data.Attr("method", "");
        parameters = data.Attr("parameters", "");
        recoil = data.Bool("recoil", true);
        playTinkSound = data.Bool("playTinkSound", false);
    }

    public override void Awake(Scene scene)
    {
        base.Awake(scene);
        foreach (Entity entity in scene.Entities)
        {
            if (entity == this || !CollideCheck(entity))
                continue;

            entity.Add(new NailModifier(block, enable, disableInteract));
            if (method != "")
                entity.Add(IxsaliaNailCollider.CreateReflectionNailCollider(method, parameters, recoil, playTinkSound));
        }
    }
}
