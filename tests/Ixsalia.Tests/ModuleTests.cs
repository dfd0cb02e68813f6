/*
 * Checks module-level behaviour: unregistering the module removes the nail's effect, every spike
 * and dash switch name loads, and swings follow the freeze-frame setting and the session cooldown.
 */
using Celeste.Mod.Ixsalia;
using Celeste.Mod.Ixsalia.Entities;
using Microsoft.Xna.Framework.Input;
using static Ixsalia.Tests.Room;

namespace Ixsalia.Tests;

public class ModuleTests
{
    [Fact]
    public void SwingDestroysSpinnerUntilUnload()
    {
        using Room room = new();
        Settings.ForceEnableNail = true;
        // Unregisters IxsaliaModule and clears Modules so that Dispose does not unregister it a
        // second time, which leaves the spinner standing after the swing.
        Everest.Unregister(room.Modules[0]);
        room.Modules.Clear();
        room.Load(E("spinner", 14, -8));
        room.Swing(Keys.Right);
        Assert.NotNull(room.Get<CrystalStaticSpinner>());
    }

    [Fact]
    public void EntitiesLoadByName()
    {
        using Room room = new();
        var es = new List<EntityData>();
        foreach (string k in new[] { "Nail", "Dull", "Broken" })
            foreach (string d in new[] { "Up", "Down", "Left", "Right" })
                es.Add(E($"Ixsalia/{k}Spikes{d}", 100, -40));
        // Loads the 12 spike names on one spot, then two dash switches whose leftSide and ceiling
        // attributes select Left and Up.
        room.Load([.. es, E("Ixsalia/NailDashSwitchH", -100, -40, "leftSide", true), E("Ixsalia/NailDashSwitchV", -60, -40, "ceiling", true)]);
        Assert.Equal(new[] { DashSwitch.Sides.Left, DashSwitch.Sides.Up }, room.All<NailDashSwitch>().Select(s => s.side));
    }

    [Fact]
    public void FreezeAndCooldown()
    {
        foreach (bool on in new[] { true, false })
        {
            using Room r = R();
            Settings.NailFreezeFrames = on;
            MInput.Press(Keys.V);
            r.Frames();
            // V is the swing button, and freeze frames follow the setting.
            Assert.Equal(on, Engine.FreezeTimer > 0);
        }
        using Room room = R();
        // With a session cooldown of 1 an immediate second swing fails, and one after 60 frames
        // works.
        IxsaliaModule.Session.SwingCooldown = 1;
        Assert.True(room.Swing(Keys.Right));
        Assert.False(room.Swing(Keys.Right));
        room.Frames(60);
        Assert.True(room.Swing(Keys.Right));
    }
}
