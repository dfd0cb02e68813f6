using Celeste.Mod.Ixsalia.Components;
using Celeste.Mod.CollabUtils2.Entities;
using Monocle;
namespace Celeste.Mod.Ixsalia.Entities.EntityHooks;

/// <summary>
/// Keeps its heart, so each heart needs its own hook object.
/// </summary>
public class HeartGemHook {
    protected Entity heart;

    public void Added(Entity self, Scene scene) {
        heart = self;
        if (self.Get<IxsaliaNailCollider>() == null) {
            self.Add(IxsaliaAPI.CreateNailCollider(OnNailHit));
        }
    }

    /// <summary>
    /// The counter decrements after this returns true, so a count of 1 means this hit empties it.
    /// </summary>
    private bool OnNailHit(Player player, Vector2 nailDir) {
        Logger.Verbose("Ixsalia Nail", "Heart hit!");
        IxsaliaAPI.ApplyNailRebound();
        IxsaliaAPI.PlayNailTinkSound();
        IxsaliaAPI.ConsumeNailSwing();
        HitCounter counter = heart.Get<HitCounter>();
        if (counter == null || counter.Count == 1) {
            Collect(player);
        }
        return true;
    }

    protected virtual void Collect(Player player) => ((HeartGem)heart).Collect(player);
}

public class MiniHeartHook : HeartGemHook {
    protected override void Collect(Player player) => ((MiniHeart)heart).Collect(player);
}
