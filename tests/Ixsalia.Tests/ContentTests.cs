using Celeste.Mod.Ixsalia.Components;
using Microsoft.Xna.Framework.Input;
using static Ixsalia.Tests.Room;

namespace Ixsalia.Tests;

public class ContentTests
{
    [Fact]
    public void ContentLoads()
    {
        using Room room = R(E("Ixsalia/InteractableEntity", 60, -8, "entitySprite", "player"), E("Ixsalia/NailTheoCrystal", 80, -8, "hitCount", 3),
            E("Ixsalia/NailRefill", 100, -30), E("Ixsalia/NailRefill", 120, -30, "twoDash", true), E("Ixsalia/NailBooster", -60, -30),
            E("Ixsalia/NailSwapBooster", -90, -30), E("Ixsalia/NailHittableSprite", -120, -30, "nodes", new Vector2[] { new(-130, -40), new(-110, -20) }));
        // Five frames let the placed entities run their first updates before the player swings.
        room.Frames(5);
        // A rightward swing should show the horizontal slash on the nail hitbox and the side
        // animation on the player sprite.
        Assert.True(room.Swing(Keys.Right));
        Assert.Equal("slashHorizontal", room.Player.Get<NailHitbox>().NailSprite.CurrentAnimationID);
        Assert.Equal("ixsalia_nailSide", room.Player.Sprite.CurrentAnimationID);
        room.Frames(20);
        // After twenty frames a downward swing is expected to use the ground variant of the down
        // animation.
        Assert.True(room.Swing(Keys.Down));
        Assert.Equal("ixsalia_nailDown_ground", room.Player.Sprite.CurrentAnimationID);
    }
}
