using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.Ixsalia.Triggers;

/// <summary>
/// Turns the nail on or off for the session when the player walks in.
/// </summary>
[CustomEntity("Ixsalia/NailTrigger")]
public class NailTrigger : Trigger
{
    public bool enable;

    public NailTrigger(EntityData data, Vector2 offset) : base(data, offset)
    {
        enable = data.Bool("enable", true);
    }

    public override void OnEnter(Player player)
    {
        base.OnEnter(player);
        IxsaliaModule.Session.NailEnabled = enable;
    }
}
