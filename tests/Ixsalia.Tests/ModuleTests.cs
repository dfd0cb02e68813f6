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
        room.Load(E("spinner", 14, -8));
        Assert.True(room.Swing(Keys.Right));
        Assert.Null(room.Get<CrystalStaticSpinner>());

        Everest.Unregister(room.Modules[0]);
        room.Modules.Clear();
        room.Load(E("spinner", 14, -8));
        room.Swing(Keys.Right);
        Assert.NotNull(room.Get<CrystalStaticSpinner>());
    }
}
