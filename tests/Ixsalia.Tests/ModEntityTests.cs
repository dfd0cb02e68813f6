/*
 * Drives the mod's nail-hittable entities through scripted swings in a test room. Each test builds
 * map entities with E or the local S helper, loads them with the player standing at the origin,
 * then alternates Room.Swing with runs of Engine frames. It checks positions, hit counters,
 * animation IDs, session flags and player speed. The frame runs between swings let the previous
 * swing and the entity's reaction finish before the next hit.
 */
using Celeste.Mod.Ixsalia.Components;
using Celeste.Mod.Ixsalia.Entities;
using Celeste.Mod.Ixsalia.Mechanics;
using Microsoft.Xna.Framework.Input;
using static Ixsalia.Tests.Room;

namespace Ixsalia.Tests;

public class ModEntityTests
{
    /// <summary>
    /// Gives the sprite two nodes around its position, at offsets (-4, -2) and (+3, +2): S(12, -6)
    /// gets (8, -8) and (15, -4). Extra pairs are spread after the defaults, and E assigns them in
    /// order, so a later "textureFolder" pair replaces "t/hs".
    /// </summary>
    static EntityData S(float x, float y, params object[] a) =>
        E("Ixsalia/NailHittableSprite", x, y, ["textureFolder", "t/hs", "nodes", new Vector2[] { new(x - 4, y - 2), new(x + 3, y + 2) }, .. a]);

    [Fact]
    public void ZipMover()
    {
        // Uses only the default 16x16 size and no hitCount, to check the bloom point's height on
        // that path.
        using (Room d = R(E("Ixsalia/NailZipMover", -12, -40, "nodes", new Vector2[] { new(-12, -44) })))
        {
            d.Frames();
            Assert.Equal(3, d.Get<NailZipMover>().Get<BloomPoint>().Y);
        }
        // Runs the same script with and without "noReturn", and only the later resting positions
        // differ.
        foreach (bool nr in new[] { false, true })
        {
            using Room r = R(E("Ixsalia/NailZipMover", -12, -40, "width", 24, "height", 24, "nodes", new Vector2[] { new(-12, -44) },
                "textureFolder", "t/zm", "hitCount", 2, "noReturn", nr));
            var z = r.Get<NailZipMover>();
            var b = z.Get<BloomPoint>();
            var c = z.Get<HitCounter>();
            r.Frames();
            Assert.False(b.Visible);
            // The bloom starts hidden at (14, 7) and shows after the first up swing.
            Assert.Equal(new Vector2(14, 7), b.Position);
            r.Swing(Keys.Up);
            r.Frames(8);
            Assert.True(b.Visible);
            r.Swing(Keys.Up);
            // After two up swings the counter reads 1.
            Assert.Equal(1, c.Count);
            r.Frames(40);
            Assert.Equal(-44, z.Y);
            r.Frames(160);
            // After 160 more frames the mover is back at -40, unless noReturn keeps it at the node
            // (-44).
            Assert.Equal(nr ? -44 : -40, z.Y);
            r.Swing(Keys.Up);
            r.Frames(40);
            // The next swing moves it to the opposite end, so noReturn goes -44 to -40 and the
            // normal mover goes -40 to -44.
            Assert.Equal(nr ? -40 : -44, z.Y);
            r.Frames(160);
            Assert.Equal(0, c.Count);
            r.Swing(Keys.Up);
            r.Frames(40);
            // With the counter at 0 a swing no longer moves it, so both cases end at -40.
            Assert.Equal(-40, z.Y);
        }
    }

    [Fact]
    public void Booster()
    {
        // With two uses, the first right swing leaves one on the counter.
        using (Room r = R(E("Ixsalia/NailBooster", 20, -8, "uses", 2)))
        {
            var b = r.Get<NailBooster>();
            r.Swing(Keys.Right);
            Assert.Equal(1, b.hitCounter.Count);
            r.Frames(90);
            // Puts the player 16 px left of the booster so the second swing reaches it again.
            r.Player.X = b.X - 16;
            r.Swing(Keys.Right);
            r.Frames();
            Assert.Null(b.Get<HitCounter>());
            // Once the uses are spent, the HitCounter is removed and the sprite uses the vanilla
            // booster path.
            Assert.Equal("objects/booster/", b.sprite.Path);
        }
        // A oneUse booster at the player's spot is still present after 70 frames but gone by 90.
        using (Room r = R(E("Ixsalia/NailBooster", 0, -8, "oneUse", true)))
        {
            r.Frames(70);
            Assert.NotNull(r.Get<NailBooster>());
            r.Frames(20);
            Assert.Null(r.Get<NailBooster>());
        }
    }

    [Fact]
    public void SwapBooster()
    {
        using Room r = R(E("Ixsalia/NailSwapBooster", 20, -8), E("Ixsalia/NailSwapBooster", -100, -40, "textureFolder", "objects/booster/"));
        var b = r.Get<NailSwapBooster>();
        r.Swing(Keys.Right);
        // A right swing turns the booster red and uses the mod's own sprite path; a second swing
        // turns it back.
        Assert.True(b.red);
        Assert.Equal("objects/ixsalia/nailSwapBooster/", b.sprite.Path);
        r.Frames(90);
        r.Player.X = b.X - 16;
        r.Swing(Keys.Right);
        Assert.False(b.red);
        r.Frames(90);
        r.Swing(Keys.Up);
        r.Player.Position = b.Position;
        r.Frames();
        // Walking into it after an up swing enters the booster while it stays not red.
        Assert.Equal(b, r.Player.CurrentBooster);
        Assert.False(b.red);
    }

    [Fact]
    public void Refill()
    {
        using Room r = R(E("Ixsalia/NailRefill", 0, -8));
        r.Player.Dashes = 0;
        r.Frames(5);
        // Standing on the refill for 5 frames does not restore the dash; only the swing does.
        Assert.Equal(0, r.Player.Dashes);
        r.Swing(Keys.Right);
        Assert.Equal(1, r.Player.Dashes);
    }

    [Fact]
    public void TheoCounter()
    {
        using Room r = R(E("Ixsalia/NailTheoCrystal", 14, 0, "hitCount", 1));
        var t = r.Get<NailTheoCrystal>();
        var h = t.Get<HitCounter>();
        r.Swing(Keys.Right);
        Assert.True(t.Speed.X > 0);
        // After the hit, the count display shows the first texture of the counter.
        Assert.Same(h.Textures[0], h.CountDisplay.Texture);
        r.Frames(60);
        r.Player.X = t.X - 14;
        r.Swing(Keys.Right);
        // With hitCount 1 spent, a second hit leaves the crystal's horizontal speed at 0.
        Assert.Equal(0, t.Speed.X);
    }

    [Fact]
    public void Spikes()
    {
        // Each tuple is spike type, second aim key and whether the player should rebound downward.
        // Up alone on dull spikes rebounds, Up+Right does not, and broken spikes never do.
        foreach (var (n, k, rb) in new[] { ("Dull", Keys.Up, true), ("Dull", Keys.Right, false), ("Broken", Keys.Up, false) })
        {
            using Room r = R(E($"Ixsalia/{n}SpikesDown", -8, -20));
            r.Swing(Keys.Up, k);
            Assert.Equal(rb, r.Player.Speed.Y > 0);
        }
    }

    [Fact]
    public void HittableSprite()
    {
        using Room r = R(S(12, -6, "flag", "hf", "rebound", true, "consumeSwing", true, "permanent", true), S(-12, -6));
        var s = r.All<NailHittableSprite>();
        r.Swing(Keys.Left);
        // A left swing hits the plain sprite, which gives no rebound, does not consume the swing
        // and sets no flag.
        Assert.Equal("hitLeft", s[1].sprite.CurrentAnimationID);
        Assert.True(r.Player.Speed.X <= 0);
        Assert.False(Nail.SwingHit);
        Assert.Empty(r.Session.Flags);
        r.Frames(10);
        r.Swing(Keys.Right);
        // The right swing hits the rebound sprite, which pushes the player to -125, consumes the
        // swing and sets "hf".
        Assert.Equal(-125, r.Player.Speed.X);
        Assert.True(Nail.SwingHit);
        Assert.Contains("hf", r.Session.Flags);
        r.Reload();
        s = r.All<NailHittableSprite>();
        // After a reload the permanent sprite returns finished and without a nail collider, while
        // the plain one is idle again.
        Assert.Equal("hitFinish", s[0].sprite.CurrentAnimationID);
        Assert.Null(s[0].Get<IxsaliaNailCollider>());
        Assert.Equal("idle", s[1].sprite.CurrentAnimationID);
        using Room i = R(S(12, -6, "textureFolder", "t/hi", "flag", "hi"));
        i.Swing(Keys.Right);
        Assert.Contains("hi", i.Session.Flags);
    }

    [Fact]
    public void SpriteDirections()
    {
        foreach (bool f in new[] { false, true })
        {
            using Room r = R(S(-12, -6, "flipX", f), S(9, -2, "flipX", f, "permanent", true, "animationSpeeds", "3|0.1|3"));
            var s = r.All<NailHittableSprite>();
            r.Swing(Keys.Left);
            r.Frames(10);
            r.Swing(Keys.Right, Keys.Down);
            // flipX mirrors each hit animation, so a left hit plays hitRight and a down-right hit
            // plays hitDownLeft.
            Assert.Equal(f ? "hitRight" : "hitLeft", s[0].sprite.CurrentAnimationID);
            Assert.Equal(f ? "hitDownLeft" : "hitDownRight", s[1].sprite.CurrentAnimationID);
            r.Frames(10);
            // With the custom animationSpeeds the permanent sprite reaches hitFinish within 10
            // frames.
            Assert.Equal("hitFinish", s[1].sprite.CurrentAnimationID);
        }
    }

    [Fact]
    public void Interact()
    {
        foreach (bool pet in new[] { false, true })
        {
            using Room r = R(E("Ixsalia/InteractableEntity", 20, -8, "entitySprite", "player", "interactionRadius", 64, "playerOffset", 10,
                "playerAnimation", pet ? "ixsalia_pet" : "hug", "flagToEnable", "g", "oneUse", true, "showIndicatorWhenInRadius", true));
            var i = r.Get<InteractableEntity>();
            // Gives the player-sprite entity an "interact" animation built from the "hug" frames.
            i.Sprite.Add("interact", "hug", 0.1f);
            MInput.Press(Keys.X);
            r.Frames();
            MInput.ReleaseAll();
            r.Frames(40);
            // After the interaction the player stands at 30, the entity's x of 20 plus
            // playerOffset 10.
            Assert.Equal(30, r.Player.X);
            Assert.Contains("g", r.Session.Flags);
            // A pet plays on the entity's own interact sprite and hides the player, while a hug
            // plays on the player's sprite.
            Assert.Equal(pet ? "pet" : "hug", (pet ? i.interactSprite : r.Player.Sprite).CurrentAnimationID);
            Assert.Equal(pet, i.interactSprite.Visible);
            Assert.NotEqual(pet, r.Player.Sprite.Visible);
            r.Frames(70);
            MInput.Press(Keys.X);
            r.Frames(3);
            // A second press does not start another interaction because of oneUse, so the player
            // stays in StNormal.
            Assert.Equal(Player.StNormal, r.Player.StateMachine.State);
            r.Reload().Frames(2);
        }
        foreach (int off in new[] { 999, 200 })
        {
            using Room r = R(E("Ixsalia/InteractableEntity", 20, -8, "entitySprite", "player", "interactionRadius", 64, "playerOffset", off,
                "flipX", true, "flagToEnable", "g"));
            r.Get<InteractableEntity>().Sprite.Add("interact", "hug", 0.1f);
            MInput.Press(Keys.X);
            r.Frames();
            MInput.ReleaseAll();
            r.Frames(200);
            // With flipX, offset 999 sets the flag but 200 does not, and the level stays retryable
            // either way.
            Assert.Equal(off == 999, r.Session.Flags.Contains("g"));
            Assert.True(r.Level.CanRetry);
        }
    }
}
