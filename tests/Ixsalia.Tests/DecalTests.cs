using Celeste.Mod.Ixsalia.Mechanics;
using Microsoft.Xna.Framework.Input;
using static Ixsalia.Tests.Room;

namespace Ixsalia.Tests;

public class DecalTests
{
    [Fact]
    public void HitDecals()
    {
        using Room r = R();
        var d = r.Session.Levels[0].FgDecals;
        d.Add(new() { Texture = "test/lamp", Position = new(20, -8), Scale = new(2, 1) });
        d.Add(new() { Texture = "test/bell", Position = new(-12, -8), Scale = new(-1, 1) });
        // The decals were added to the level data, so a reload is needed to build Decal entities
        // from them.
        r.Reload();
        // Drops the first twelve characters of each name and sorts them, so the check does not
        // depend on the order the decals were added.
        string N() => string.Join(",", r.All<Decal>().Select(x => x.Name[12..]).Order());
        r.Swing(Keys.Left);
        Assert.Equal("bell_hit,lamp", N());
        Assert.True(Nail.SwingHit);
        Assert.True(r.Player.Speed.X <= 0);
        Assert.Empty(r.Session.Flags);
        r.Frames(15);
        Assert.Equal("bell_hitFinish,lamp", N());
        r.Swing(Keys.Right);
        Assert.Equal("bell_hitFinish,lamp_hit", N());
        Assert.False(Nail.SwingHit);
        Assert.Equal(-125, r.Player.Speed.X);
        Assert.Contains("f", r.Session.Flags);
        r.Frames(15);
        Assert.Single(Audio.Played, "event:/s");
        Assert.Equal("bell_hitFinish,lamp_hitFinish", N());
        // After a reload the bell is back to its plain name while the lamp keeps hitFinish, so
        // only the lamp's hit state carries over.
        r.Reload();
        Assert.Equal("bell,lamp_hitFinish", N());
    }
}
