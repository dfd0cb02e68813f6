using Celeste.Mod.Ixsalia;
using Celeste.Mod.Ixsalia.Mechanics;
using Microsoft.Xna.Framework.Input;
using static Ixsalia.Tests.Room;

namespace Ixsalia.Tests;

public class HelperApiTests
{
    [Fact]
    public void NailEnabledGatesSwing()
    {
        using Room room = new();
        // With the nail not enabled the swing fails and the spinner survives; ForceEnableNail and
        // a reload make the same swing destroy it.
        room.Load(E("spinner", 14, -8));
        Assert.False(room.Swing(Keys.Right));
        Assert.NotNull(room.Get<CrystalStaticSpinner>());
        Settings.ForceEnableNail = true;
        Assert.True(room.Reload().Swing(Keys.Right));
        Assert.Null(room.Get<CrystalStaticSpinner>());
    }

    [Fact]
    public void DiagonalsOffSwingsDown()
    {
        using Room room = R();
        Settings.NailDiagonals = false;
        Assert.True(room.Swing(Keys.Right, Keys.Down));
        Assert.Equal(Vector2.UnitY, Nail.RelativeNailDir);
    }

    [Fact]
    public void SkinWithoutNailPlaysThrow()
    {
        using Room room = R();
        IxsaliaModule.UnsupportedSkins.Add("player");
        Assert.True(room.Swing(Keys.Right));
        Assert.Equal("throw", room.Player.Sprite.CurrentAnimationID);
    }

    [Fact]
    public void TargetReactsOncePerSwingAfterRefusing()
    {
        using Room room = R();
        // The collider refuses the first call and accepts the second. A count of exactly 2 after
        // ten more frames means it is called again after refusing, but not after accepting.
        int calls = 0;
        Entity e = new(new Vector2(12, -8)) { Collider = new Hitbox(8, 8) };
        e.Add(IxsaliaAPI.CreateNailCollider((Func<Player, Vector2, bool>)((p, d) => ++calls > 1)));
        room.Level.Add(e);
        room.Level.UpdateLists();
        Assert.True(room.Swing(Keys.Right));
        room.Frames(10);
        Assert.Equal(2, calls);
    }

    [Fact]
    public void ReboundAppliesOnceAtMax()
    {
        using Room room = R();
        Entity e = new(new Vector2(0, 6)) { Collider = new Hitbox(8, 4) };
        // The collider applies a 1.5 rebound while the spinner below also rebounds. The expected
        // -300 means one rebound at the larger scale, not both added together.
        e.Add(IxsaliaAPI.CreateNailCollider((Func<Player, Vector2, bool>)((p, d) => { IxsaliaAPI.ApplyNailRebound(1.5f); return true; })));
        room.Level.Add(e);
        room.Level.Add(new CrystalStaticSpinner(E("spinner", 0, 8), Vector2.Zero));
        room.Level.UpdateLists();
        Assert.True(room.Swing(Keys.Down));
        Assert.Null(room.Get<CrystalStaticSpinner>());
        Assert.Equal(-300f, room.Player.Speed.Y);
    }
}
