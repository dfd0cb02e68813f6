/*
 * A booster the nail can hit, with an optional use counter and a one-use mode. The constructor
 * reads the colour and the counter, then builds the sprite from a custom texture folder. Added
 * attaches a nail collider that calls OnNailHit, which switches to the stock booster textures once
 * the counter reaches zero. Load hooks Booster.BoostRoutine. For one-use instances, the hook hides
 * the outline, light and counter before the boost and removes the booster 0.8 s after it.
 */
using System.Collections;
using MonoMod.Utils;
using Celeste.Mod.Entities;
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Celeste.Mod.Helpers;
using Celeste.Mod.Core;
using Celeste.Mod.Ixsalia.Components;

namespace Celeste.Mod.Ixsalia.Entities;

[CustomEntity("Ixsalia/NailBooster")]
public class NailBooster : Booster {
	public static void Load() {
		On.Celeste.Booster.BoostRoutine += BoosterDeath;
	}

	public static void Unload() {
		On.Celeste.Booster.BoostRoutine -= BoosterDeath;
	}

	private static IEnumerator BoosterDeath(On.Celeste.Booster.orig_BoostRoutine orig, Booster self, Player player, Vector2 direction) {
		if (self is NailBooster nailBooster && nailBooster.oneUse) {
			self.outline.RemoveSelf();
			self.light.Visible = false;
			self.Get<HitCounter>()?.RemoveSelf();
		}
        // SwapImmediately runs the game's routine in place without losing a frame, so the one-use
        // removal waits until the boost is over.
        yield return new SwapImmediately(orig(self, player, direction));

        if (self is NailBooster p && p.oneUse) {
            yield return 0.8f;
            self.RemoveSelf();
        }
    }

    public HitCounter hitCounter;
	public string textureFolder;
	public bool oneUse;
	/// <summary>
	/// The base is built as a blue booster and red is set afterwards, which is why particleType is
	/// chosen again below.
	/// </summary>
	public NailBooster(EntityData data, Vector2 offset) : base(data.Position + offset, false) {
		oneUse = data.Bool("oneUse", false);

		red = data.Bool("red", false);
		textureFolder = data.Attr("textureFolder", "objects/ixsalia/nailSwapBooster/");

		particleType = red ? P_BurstRed : P_Burst; // This color has to correspond to color of the booster wind

		Add(hitCounter = new(true, data.Int("uses", -1), -20));
		hitCounter.SetColor(red ? new(231, 55, 76) : new(33, 140, 101));

		// Must come after the counter is created, since it reads the count.
		UpdateTexture(this);
	}

	public override void Added(Scene scene) {
		base.Added(scene);
		var collider = IxsaliaAPI.CreateNailCollider(OnNailHit, this);
		if (collider is not null) 
			Add(collider);
	}

	public bool OnNailHit(Player player, Vector2 nailDir, NailBooster self) {
		// Refused while the booster is respawning or while this player is inside it.
		if (self.respawnTimer > 0 || player.CurrentBooster == self)
			return false;
		
		if (hitCounter.Count == 0) {
			UpdateTexture(self);
		}
		return true;
	}

	public void UpdateTexture(NailBooster self) {
		if (hitCounter?.Count == 0) {
			hitCounter?.RemoveSelf();
		}
		self.sprite.RemoveSelf();

		string folder = hitCounter?.Count == 0 ? "objects/booster/" : textureFolder;
		string variety = self.red ? "boosterRed" : "booster";
		Sprite newSprite = new(GFX.Game, folder) {
			Visible = true
		};
		newSprite.CenterOrigin();
		newSprite.Justify = new Vector2(0.5f);
		newSprite.AddLoop("loop", variety, 0.1f, 0, 1, 2, 3, 4);
		newSprite.AddLoop("inside", variety, 0.1f, 5, 6, 7, 8);
		newSprite.AddLoop("spin", variety, 0.06f, 18, 19, 20, 21, 22, 23, 24, 25);
		newSprite.Add("pop", variety, 0.08f, 9, 10, 11, 12, 13, 14, 15, 16, 17);
		newSprite.Play("loop");

		self.Add(self.sprite = newSprite);
	}
}
