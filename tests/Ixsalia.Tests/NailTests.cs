/*
 * Checks how a swing moves the player. Each test loads the floor room, places the player and
 * swings, then reads the speed or state.
 */
using Microsoft.Xna.Framework.Input;
using static Ixsalia.Tests.Room;

namespace Ixsalia.Tests;

public class NailTests
{
    [Fact]
    public void ReboundOpposesSwing()
    {
        // Each row gives position, aim keys and a speed test. The down swing hits the floor, at y
        // 30 the up swing hits its underside, and at x -175 the right swing hits its left end at
        // -160.
        foreach (var (x, y, k, ok) in new (float, float, Keys[], Func<Vector2, bool>)[] {
            (0, 0, [Keys.Down], s => s.Y == -200),
            (0, 30, [Keys.Up], s => s.Y == 200),
            (-175, 10, [Keys.Right], s => s.X == -125),
            (0, 0, [Keys.Down, Keys.Right], s => s.X < -80 && s.Y == -160) })
        {
            using Room r = R();
            r.Player.Position = new(x, y);
            Assert.True(r.Swing(k));
            // The message shows the last aim key and the speed when a row fails.
            Assert.True(ok(r.Player.Speed), $"{k[^1]} {r.Player.Speed}");
        }
    }

    [Fact]
    public void DownHitAtWallBoosts()
    {
        foreach (int wait in new[] { 0, 8 })
        {
            using Room r = R();
            r.Player.Position = new(-164, 8);
            Assert.True(r.Swing(Keys.Down));
            r.Frames(wait);
            MInput.Press(Keys.Left);
            r.Frames();
            // Left pressed right after the down swing gives -130, and after 8 frames it does not.
            Assert.Equal(wait == 0, r.Player.Speed.X == -130);
        }
    }

    [Fact]
    public void LateDashReboundRestartsDash()
    {
        using Room r = R();
        int n = 0;
        r.Player.Add(new DashListener { OnDash = _ => n++ });
        r.Player.StateMachine.State = Player.StDash;
        Assert.True(r.Swing(Keys.Down));
        Assert.Equal(-200, r.Player.Speed.Y);
        r.Frames();
        // A rebound during a dash sets -200 and then puts the player back into StDash on the next
        // frame, with one dash event fired.
        Assert.Equal(Player.StDash, r.Player.StateMachine.State);
        r.Frames(20);
        Assert.Equal(1, n);
    }

    [Fact]
    public void NoSwingHoldingOrDummy()
    {
        using (Room r = R(E("theoCrystal", 0, 0)))
        {
            Assert.True(r.Player.Pickup(r.Get<TheoCrystal>().Hold));
            // Holding a crystal or being in StDummy blocks the swing.
            Assert.False(r.Swing(Keys.Down));
        }
        using Room d = R();
        d.Player.StateMachine.State = Player.StDummy;
        Assert.False(d.Swing(Keys.Down));
    }
}
