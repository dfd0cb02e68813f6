/*
 * An object the player triggers through the talk prompt to play an animation. Interact starts
 * AnimationRoutine, which makes the player a dummy and walks them to an offset. It then plays the
 * player's own animation or the "pet" animation of a second sprite, sets an optional flag and
 * gives control back. Awake moves the object onto the nearest floor or jumpthru below it. For a
 * one-use object already used, Awake also removes the prompt. Update keeps the prompt shown while
 * the player is in range.
 */
using System;
using System.Collections;
using Celeste.Mod.Entities;
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Celeste.Mod.Helpers;
using Celeste.Mod.Core;

namespace Celeste.Mod.Ixsalia.Entities;

[CustomEntity("Ixsalia/InteractableEntity")]
public class InteractableEntity : Entity {
	public Sprite interactSprite;
	public Sprite Sprite;
	public TalkComponent talk;
	public string playerAnimation, flagToEnable, entitySprite, entityID;
	public int interactionRadius;
	/// <summary>
	/// Where the player stands relative to X; 999 means the player is not walked and their facing
	/// is left alone.
	/// </summary>
	public float playerOffset;
	public bool isHonlyAnimation;
	public bool indicator, flipX, oneUse, flipPlayer, showIndicatorWhenInRadius;
    public float delay;

    public InteractableEntity(EntityData data, Vector2 offset) : base(data.Position + offset) {
		playerOffset = data.Int("playerOffset", 0);
		interactionRadius = data.Int("interactionRadius", 0);
		playerAnimation = data.Attr("playerAnimation", "");
		flagToEnable = data.Attr("flagToEnable", "");
		entitySprite = data.Attr("entitySprite", "");
		indicator = data.Bool("indicator", false);
		flipX = data.Bool("flipX", false);
		flipPlayer = data.Bool("flipPlayer", false);
		oneUse = data.Bool("oneUse", false);
		Depth = data.Int("depth", 0);
		// Built from the ID, room name and position, so the "Disabled" session flag of a one-use
		// object belongs to it alone.
		entityID = data.ID.ToString() + data.Level.Name + data.Position.ToString();
		showIndicatorWhenInRadius = data.Bool("showIndicatorWhenInRadius", false);

		Sprite = GFX.SpriteBank.Create(entitySprite);
		Sprite.Play("idle", false, true);
		Add(Sprite);
		isHonlyAnimation = playerAnimation == "ixsalia_pet";
		interactSprite = GFX.SpriteBank.Create("HonlyHelper_CatPetter");
		interactSprite.Visible = false;
		Add(interactSprite);

		if (flipX) {
			// Mirroring keeps the player on the facing side of the flipped sprite; e.g. an offset
			// of 12 becomes -12, while 999 stays the in-place value.
			if (playerOffset != 999)
				playerOffset *= -1;
			Sprite.FlipX = true;
		}

        // The zone is interactionRadius pixels wide, centred on X, and 8 pixels tall; a radius of
        // 32 gives -16 to 16.
        Add(talk = new TalkComponent(new Rectangle(-interactionRadius / 2, 0, interactionRadius, 8), new Vector2(-0.5f, -20f), Interact) {
            PlayerMustBeFacing = false
        });
        if (!indicator && !showIndicatorWhenInRadius) {
            // Parks the prompt off-screen, so no indicator is drawn while the zone still reacts.
            talk.DrawAt = new Vector2(9999f, 9999f);
        }
    }

    public override void Added(Scene scene) {
        base.Added(scene);
    }

    public override void Update() {
        base.Update();

		if (talk?.Entity == null || !showIndicatorWhenInRadius)
			return;

        Player player = Scene.Tracker.GetEntity<Player>();
        if (player == null)
            return;

        var checkRadius = new Rectangle((int)(talk.Entity.X + talk.Bounds.X), (int)(talk.Entity.Y + talk.Bounds.Y), talk.Bounds.Width, talk.Bounds.Height);
        // While the player overlaps the zone and hoverTimer exceeds 0.1, the prompt is forced on
        // and delay is reset to 0.1 s. After the player leaves, delay counts down and keeps the
        // prompt visible until it reaches zero. Once delay is negative, this branch stops changing
        // the UI.
        if (player.CollideRect(checkRadius) && talk.hoverTimer > 0.1f) {
            talk.UI.Highlighted = true;
            talk.UI.Visible = true;
            delay = 0.1f;
        } else if (delay >= 0) {
            delay -= Engine.DeltaTime;
            talk.UI.Highlighted = false;
            talk.UI.Visible = delay > 0f;
        }
    }

    public override void Awake(Scene scene) {
        // A one-use object already used in this session loses its prompt and plays "finished" if
        // its sprite has that animation.
        if(SceneAs<Level>().Session.GetFlag("Disabled" + entityID)) {

            talk.RemoveSelf();
            if (Sprite.Has("finished")) {
                Sprite.Play("finished");
            }
        }
        AdjustInteractZone();
    }

    /// <summary>
    /// Adjust talk zone and entity position based on distance from floor/jumpthru
    /// </summary>
    public void AdjustInteractZone() {
        Vector2 floorPos = Scene.LineWalkCheck<Solid>(Position - new Vector2(0, 7), new Vector2(X, Y + 999), 1);
        Vector2 jumpthruPos = Scene.LineWalkCheck<JumpThru>(Position - new Vector2(0, 7), new Vector2(X, Y + 999), 1);
        Vector2 pos = Math.Abs(floorPos.Y - Y) <= Math.Abs(jumpthruPos.Y - Y) ? floorPos : jumpthruPos;

        // Puts the entity 7 pixels above the hit point and shifts the sprite back so it stays in
        // place. With Y at 100 and a floor hit at 120, distance is -13, Y becomes 113 and the
        // sprite sits at local -13, still drawn at 100. The prompt ends up 5 pixels lower than
        // before.
        float distance = Y - pos.Y + 7;

        Y -= distance;
        Sprite.Y += distance;
        talk.DrawAt.Y += distance + 5;
    }

    public void Interact(Player player) {
        Add(new Coroutine(AnimationRoutine(player), true));
    }

    public IEnumerator AnimationRoutine(Player player) {
        // The player is a dummy for the whole routine, and retry is blocked until it ends or is
        // aborted.
        player.StateMachine.state = Player.StDummy;
        player.level.CanRetry = false;
        if(playerOffset != 999) {
            yield return player.DummyWalkToExact((int)(X + playerOffset), false, 1f, true);
        }
        // Gives up if the walk ended more than 4 pixels from the target (unless the offset is
        // 999), if the player died, or if they are off the ground. Only a living player is put
        // back into the normal state.
        if(Math.Abs(X - player.X+playerOffset) > 4 && playerOffset != 999 || player.Dead || !player.OnGround()) { 
            if (!player.Dead)
                player.StateMachine.state = Player.StNormal;
            player.level.CanRetry = true;
            yield break;
        }
        Sprite.Play("interact", true);
        if(flagToEnable != "") {
            SceneAs<Level>().Session.SetFlag(flagToEnable);
        }
        if (playerOffset != 999) {
            // Makes the player face the object: an offset of 0 or more puts them on its right, so
            // they face left; flipPlayer inverts this.
            player.Facing = playerOffset >= 0 ? Facings.Left : Facings.Right;
            if (flipPlayer) {
                player.Facing = playerOffset < 0 ? Facings.Left : Facings.Right;
            }
        }
        player.DummyAutoAnimate = false;
        if (player.Sprite.Has(playerAnimation)) {
            player.Sprite.Play(playerAnimation);
            while (player.Sprite.CurrentAnimationID == playerAnimation && player.Sprite.Animating) {
				yield return null;
            }
        }
        else if (isHonlyAnimation) {
            DisablePlayer(player);
            // Waits one second, at most once, if the pet sprite is animating, then shows the
            // player again.
            while (interactSprite.Animating) {
                yield return 1f;
                break;
            }
            EnablePlayer(player);
        }
        player.StateMachine.state = Player.StNormal;
        player.DummyAutoAnimate = true;
        player.Sprite.Play("idle", true);
        player.level.CanRetry = true;
        if (oneUse) {
            talk.RemoveSelf();
            SceneAs<Level>().Session.SetFlag("Disabled" + entityID);
        }
    }

    public void DisablePlayer(Player player) {
        player.Sprite.Visible = false;
        player.Hair.Visible = false;
        interactSprite.Position = new Vector2(playerOffset,8);
        if (playerOffset >= 0 && !flipPlayer) {
            interactSprite.FlipX = true;
        }
        else if (playerOffset < 0 && flipPlayer) {
            interactSprite.FlipX = true;
        }
        interactSprite.Visible = true;
        interactSprite.Play("pet");
        interactSprite.Origin = new Vector2(16, 32);
    }

    public void EnablePlayer(Player player) {
        player.Sprite.Visible = true;
        player.Hair.Visible = true;
        interactSprite.Visible = false;
    }
}
