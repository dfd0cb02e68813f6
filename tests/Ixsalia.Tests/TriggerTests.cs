/*
 * Checks the nail triggers. NailTrigger switches the nail on or off, and NailModifierTrigger can
 * block a hit, change interactions or call a named method with parsed parameters.
 */
using Celeste.Mod.Ixsalia.Triggers;
using Microsoft.Xna.Framework.Input;
using static Ixsalia.Tests.Room;

namespace Ixsalia.Tests;

public class TriggerTests
{
    /// <summary>
    /// A hand-placed entity with an 8x8 hitbox centred at (12, -8), in reach of a right swing; Poke
    /// stores its arguments.
    /// </summary>
    class Target : Entity
    {
        public object[] Got;
        public Target() : base(new(12, -8)) => Collider = new Hitbox(8, 8, -4, -4);
        public void Poke(Player p, string s, float n) => Got = new object[] { p, s, n };
    }

    [Fact]
    public void NailTriggerTurnsNailOnAndOff()
    {
        using Room room = new();
        foreach (bool on in new[] { true, false })
        {
            // The same Room is reloaded each pass without R, so the trigger alone decides whether
            // the nail is on.
            room.Load(E("Ixsalia/NailTrigger", -8, -16, "enable", on), E("spinner", 14, -8));
            room.Frames(10);
            room.Swing(Keys.Right);
            Assert.Equal(on, room.Get<CrystalStaticSpinner>() == null);
        }
    }

    [Fact]
    public void BlockModifierShieldsOneSpinner()
    {
        using Room room = R(E("spinner", 14, -12), E("spinner", 14, -2), E("Ixsalia/NailModifierTrigger", 4, -20, "block", true, "height", 6));
        room.Swing(Keys.Right);
        // The spinner at -12 survives the swing, and only the one at -2 is destroyed.
        Assert.Equal(-12, Assert.Single(room.All<CrystalStaticSpinner>()).Y);
    }

    [Fact]
    public void EnableAndDisableInteractModifiers()
    {
        using Room room = new();
        room.Load(E("theoCrystal", 0, 0), E("Ixsalia/NailModifierTrigger", -8, -16, "enable", true));
        room.Frames();
        MInput.Press(Keys.Z);
        room.Frames(3);
        // With "enable" the player cannot grab the crystal, so Holding stays null.
        Assert.Null(room.Player.Holding);

        room.Load(E("refill", 0, -8), E("Ixsalia/NailModifierTrigger", -8, -16, "disableInteract", true));
        room.Player.Dashes = 0;
        room.Frames(3);
        // With "disableInteract" touching the refill does not restore the dash.
        Assert.Equal(0, room.Player.Dashes);
    }

    [Fact]
    public void MethodModifierCallsMethod()
    {
        using Room room = new();
        Settings.ForceEnableNail = true;
        foreach (string m in new[] { "Poke", "Nope" })
        {
            room.Load();
            Target t = new();
            room.Level.Add(t);
            // The parameters hold a {player} placeholder, a quoted string and a number. Poke
            // exists on Target and Nope does not.
            room.Level.Add(new NailModifierTrigger(E("x", 8, -16, "method", m, "parameters", "{player},\"hi\",2.5"), Vector2.Zero));
            room.Level.UpdateLists();
            room.Frames(10);
            if (m == "Nope")
                Assert.Contains("Nail Modifier", Assert.ThrowsAny<Exception>(() => room.Swing(Keys.Right)).Message);
            else
            {
                room.Swing(Keys.Right);
                // The number arrives as a float, 2.5f, matching Poke's parameter.
                Assert.Equal(new object[] { room.Player, "hi", 2.5f }, t.Got);
            }
        }
    }
}
