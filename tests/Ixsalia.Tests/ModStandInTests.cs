/*
 * Checks the nail against other mods. CelesteNet carries swings between a local client and a peer,
 * GravityHelper's inversion flips the down swing, and three helper mods' entities get a nail
 * collider only while their modules are registered. Each Room registers the given modules before
 * IxsaliaModule.
 */
using Celeste.Mod.CelesteNet;
using Celeste.Mod.CelesteNet.Client;
using Celeste.Mod.CelesteNet.Client.Entities;
using Celeste.Mod.CherryHelper;
using Celeste.Mod.CollabUtils2;
using Celeste.Mod.GravityHelper;
using Celeste.Mod.Ixsalia.CelesteNet;
using Celeste.Mod.Ixsalia.Components;
using Celeste.Mod.MaxHelpingHand;
using Microsoft.Xna.Framework.Input;
using static Ixsalia.Tests.Room;

namespace Ixsalia.Tests;

public class ModStandInTests
{
    [Fact]
    public void CelesteNetCarriesSwings()
    {
        using Room room = new(new CelesteNetClientModule());
        // Forced on before Load, since this test builds the room itself instead of calling R.
        Settings.ForceEnableNail = true;
        room.Load();
        var me = CelesteNetClientModule.Instance.Connect();
        var peer = CelesteNetRelay.Connect();
        var ghost = new Ghost(me, peer.PlayerInfo);
        room.Level.Add(ghost);
        room.Level.UpdateLists();

        room.Swing(Keys.Up);
        // An up swing sends exactly one NailData to the peer, with direction -UnitY because screen
        // y grows downward.
        Assert.Equal(-Vector2.UnitY, Assert.IsType<NailData>(Assert.Single(peer.Received)).NailDir);
        // The local player's own swing is not put in the queue.
        Assert.False(NailComponent.Queue.ContainsKey(me.Client.PlayerInfo.ID));

        // A direction of (2, 0) is not a unit vector and gives the ghost no hitbox, while UnitX
        // does.
        peer.Send(new NailData(peer.PlayerInfo, new Vector2(2, 0)));
        room.Frames(2);
        Assert.Null(ghost.Get<NailHitbox>());
        peer.Send(new NailData(peer.PlayerInfo, Vector2.UnitX));
        room.Frames(2);
        Assert.Equal(Vector2.UnitX, ghost.Get<NailHitbox>().NailDir);
        CelesteNetRelay.Disconnect(peer);
    }

    [Fact]
    public void InvertedDownSwingHitsAbove()
    {
        using Room room = new(new GravityHelperModule());
        Settings.ForceEnableNail = true;
        GravityHelperModule.PlayerInverted = true;
        // The dash block spans y -22 to -10, above the player, so only an inverted down swing can
        // reach it.
        room.Load(E("dashBlock", -8, -22, "height", 12));
        room.Swing(Keys.Down);
        Assert.Null(room.Get<DashBlock>());
    }

    [Fact]
    public void HelperEntitiesHookedOnlyWithTheirMods()
    {
        foreach (bool on in new[] { true, false })
        {
            using Room room = on ? new(new CollabUtils2Module(), new MaxHelpingHandModule(), new CherryHelperModule()) : new();
            room.Load();
            EntityData d = E("x", 0, -20);
            // The entities are built directly with the same data and added, and UpdateLists runs
            // their Added step where the collider would be attached.
            Entity[] es = { new Celeste.Mod.CollabUtils2.Entities.MiniHeart(d, Vector2.Zero),
                new Celeste.Mod.MaxHelpingHand.Entities.GroupedTriggerSpikes(d, Vector2.Zero, 0), new CatEye(d, Vector2.Zero) };
            foreach (Entity e in es) room.Level.Add(e);
            room.Level.UpdateLists();
            Assert.All(es, e => Assert.Equal(on, e.Get<IxsaliaNailCollider>() != null));
        }
    }
}
