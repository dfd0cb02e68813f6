using Microsoft.Xna.Framework.Input;
using static Ixsalia.Tests.Room;

namespace Ixsalia.Tests;

public class GameEntityTests
{
    [Fact]
    public void SpinnersKnockedOnlyWithSpikeSpinner()
    {
        // Runs once with SpikeSpinner on and once off; both spinners must pass x 60 only when it
        // is on.
        foreach (bool on in new[] { true, false })
        {
            using Room r = R(E("trackSpinner", 14, -8, "nodes", new Vector2[] { new(14, -60) }),
                E("rotateSpinner", 14, -8, "nodes", new Vector2[] { new(14, -40) }));
            Settings.SpikeSpinner = on;
            Assert.True(r.Swing(Keys.Right));
            r.Frames(30);
            Vector2 t = r.Get<TrackSpinner>().Position, o = r.Get<RotateSpinner>().Position;
            Assert.Equal(on, t.X > 60 && o.X > 60);
        }
    }

    [Fact]
    public void SpikesReboundOnlyTowardPoints()
    {
        // Each case is a player position, a swing key and whether a rebound is expected. Only the
        // downward swing onto the upward points should rebound.
        foreach (var (x, y, k, hit) in new (float, float, Keys, bool)[] {
            (0, -40, Keys.Down, true), (0, -10, Keys.Up, false), (-20, -28, Keys.Right, false) })
        {
            using Room r = R(E("spikesUp", -8, -30));
            r.Player.Position = new(x, y);
            Assert.True(r.Swing(k));
            Vector2 d = k == Keys.Down ? Vector2.UnitY : k == Keys.Up ? -Vector2.UnitY : Vector2.UnitX;
            // A rebound counts as a speed of at least 125 against the swing direction.
            Assert.Equal(hit, Vector2.Dot(r.Player.Speed, d) <= -125);
        }
    }

    [Fact]
    public void BoosterKnockedAndDrifts()
    {
        using Room r = R(E("booster", 24, -8));
        Booster b = r.Get<Booster>();
        Assert.True(r.Swing(Keys.Right));
        // The player is moved onto the knocked booster to check that it still catches the player
        // after being hit.
        r.Player.Position = b.Position;
        r.Frames(5);
        Assert.Same(b, r.Player.CurrentBooster);
        Assert.True(Vector2.Distance(b.Position + new Vector2(0, 4), r.Player.Position) < 1);
        r.Frames(120);
        // After two seconds the booster should have drifted to between 80 and 110, and the next 30
        // frames must not move it.
        float x = b.X;
        Assert.InRange(x, 80, 110);
        r.Frames(30);
        Assert.Equal(x, b.X);
    }

    [Fact]
    public void BoostingBoosterNotKnockedAlongDash()
    {
        using Room r = R(E("booster", 24, -8));
        Booster b = r.Get<Booster>();
        r.Player.Position = b.Position;
        // Thirteen frames inside the booster let it start boosting before the swing, so the hit
        // must leave it where it was placed.
        r.Frames(13);
        Assert.True(r.Swing(Keys.Right));
        Assert.True(b.BoostingPlayer);
        r.Frames(10);
        Assert.Equal(new Vector2(24, -8), b.Position);
    }

    [Fact]
    public void TheoKnockedAndNotHoldable()
    {
        using Room r = R(E("theoCrystal", 14, 0));
        TheoCrystal t = r.Get<TheoCrystal>();
        Assert.True(r.Swing(Keys.Right));
        r.Frames(40);
        Assert.True(t.X > 50);
        r.Player.Position = t.Position;
        // Grab is pressed over the knocked crystal to check that it cannot be picked up.
        MInput.Press(Keys.Z);
        r.Frames(2);
        Assert.Null(r.Player.Holding);
    }
}
