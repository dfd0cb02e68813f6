using Celeste.Mod.CherryHelper;
using Celeste.Mod.CollabUtils2;
using Celeste.Mod.CollabUtils2.Entities;
using Celeste.Mod.MaxHelpingHand;
using Microsoft.Xna.Framework.Input;
using static Ixsalia.Tests.Room;

namespace Ixsalia.Tests;

public class HookTests
{
    [Fact]
    public void BlocksReact()
    {
        using Room room = R(E("dashBlock", 5, -16));
        room.Swing(Keys.Right);
        Assert.Null(room.Get<DashBlock>());
        room.Frames(10);

        room.Load(E("crushBlock", 5, -16));
        room.Swing(Keys.Right);
        room.Frames(5);
        Assert.True(room.Get<CrushBlock>().X > 6);

        // The rightward swing should press only the switch whose leftSide is false.
        foreach (bool left in new[] { false, true })
        {
            room.Load(E("dashSwitchH", 5, -16, "leftSide", left));
            room.Swing(Keys.Right);
            Assert.Equal(!left, room.Get<DashSwitch>().pressed);
            room.Frames(10);
        }
    }

    [Fact]
    public void HeartsCollect()
    {
        using Room room = new(new CollabUtils2Module());
        Settings.ForceEnableNail = true;
        room.Load(E("blackGem", 0, -20), E("CollabUtils2/MiniHeart", 0, -20));
        room.Swing(Keys.Up);
        Assert.True(room.Get<HeartGem>().collected);
        Assert.True(room.Get<MiniHeart>().Collected);
        room.Frames(10);

        room.Load(E("Ixsalia/NailCrystalHeart", 0, -20, "hitCount", 3));
        // With hitCount 3 the heart must stay uncollected after the first two swings and be
        // collected on the third.
        for (int i = 1; i <= 3; i++)
        {
            Assert.True(room.Swing(Keys.Up));
            Assert.Equal(i == 3, room.Get<HeartGem>().collected);
            room.Frames(10);
        }
    }

    [Fact]
    public void SpikesAndCatEyeRebound()
    {
        using Room room = new(new MaxHelpingHandModule(), new CherryHelperModule());
        Settings.ForceEnableNail = true;
        // Each entity sits above the player, so a rebound from the upward swing shows as downward
        // speed. Downward spikes and the cat eye rebound; upward spikes do not.
        foreach (var (name, hit) in new[] { ("triggerSpikesOriginalDown", true), ("triggerSpikesOriginalUp", false),
            ("MaxHelpingHand/GroupedTriggerSpikesDown", true), ("CherryHelper/CatEye", true) })
        {
            room.Load(E(name, -8, -14));
            room.Swing(Keys.Up);
            // The name is passed as the message so that a failing case identifies itself.
            Assert.True(hit == room.Player.Speed.Y > 0, name);
            room.Frames(10);
        }
    }

    [Fact]
    public void GroundReboundsWithForceEnable()
    {
        using Room room = new();
        // NailEnabled is set in the session both times, so the downward swing always succeeds.
        // Only ForceEnableNail also makes the ground rebound the player upward.
        foreach (bool force in new[] { true, false })
        {
            Settings.ForceEnableNail = force;
            IxsaliaModule.Session.NailEnabled = true;
            room.Load();
            Assert.True(room.Swing(Keys.Down));
            Assert.Equal(force, room.Player.Speed.Y < 0);
            room.Frames(10);
        }
    }
}
