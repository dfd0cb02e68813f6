/*
 * Spikes that answer a nail strike aimed at their points with a rebound. Added attaches a nail
 * collider whose callback is OnNailHit, with this entity passed as its argument, then runs the
 * base setup and gives the images random frames. OnNailHit compares the swing with the spike
 * direction. On a match it applies the rebound, plays the tink and uses up the swing.
 */
using System.Collections.Generic;
using FMOD.Studio;
using Celeste.Mod.Entities;
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Celeste.Mod.Helpers;
using Celeste.Mod.Core;
using Celeste.Mod.Ixsalia.Components;
using Celeste.Mod.CollabUtils2.Entities;

namespace Celeste.Mod.Ixsalia.Entities;

[CustomEntity("Ixsalia/DullSpikesUp = LoadUp",
	"Ixsalia/DullSpikesDown = LoadDown",
	"Ixsalia/DullSpikesLeft = LoadLeft",
	"Ixsalia/DullSpikesRight = LoadRight"
)]
public class DullSpikes : Spikes {
	public DullSpikes(EntityData data, Vector2 offset, Directions dir) : base(data, offset, dir) {
	}
	public static Entity LoadUp(Level level, LevelData levelData, Vector2 offset, EntityData entityData) {
		entityData.Values["type"] = entityData.Attr("Type", "default");
		return new DullSpikes(entityData, offset, Directions.Up);
	}

	public static Entity LoadDown(Level level, LevelData levelData, Vector2 offset, EntityData entityData) {
		entityData.Values["type"] = entityData.Attr("Type", "default");
		return new DullSpikes(entityData, offset, Directions.Down);
	}

	public static Entity LoadLeft(Level level, LevelData levelData, Vector2 offset, EntityData entityData) {
		entityData.Values["type"] = entityData.Attr("Type", "default");
		return new DullSpikes(entityData, offset, Directions.Left);
	}

	public static Entity LoadRight(Level level, LevelData levelData, Vector2 offset, EntityData entityData) {
		entityData.Values["type"] = entityData.Attr("Type", "default");
		return new DullSpikes(entityData, offset, Directions.Right);
	}

	public override void Added(Scene scene) {
		// The collider is added before base.Added, so it is already a component when the base
		// setup and any Entity.Added hook run.
		Add(IxsaliaNailCollider.CreateCollider(OnNailHit, null, this));
		base.Added(scene);
		string direction = Direction.ToString().ToLower();
		List<MTexture> atlasSubtextures = GFX.Game.GetAtlasSubtextures("danger/spikes/" + spikeType + "_" + direction);
		foreach (Image image in base.Components.GetAll<Image>())
		{
			image.Texture = Calc.Choose(Calc.Random, atlasSubtextures);
		}
	}
	
	public static bool OnNailHit(Player player, Vector2 nailDir, DullSpikes self) {
		// A swing counts only when it points into the tips. Upward spikes need a downward swing,
		// where Y is 1 because screen Y grows downward. Each component is truncated to int, so a
		// diagonal swing such as (0.7, 0.7) reads as (0, 0) and is refused.
		switch (self.Direction) {
			case Directions.Up: if ((int)nailDir.Y != 1) return false; break;
			case Directions.Down: if ((int)nailDir.Y != -1) return false; break;
			case Directions.Left: if ((int)nailDir.X != 1) return false; break;
			case Directions.Right: if ((int)nailDir.X != -1) return false; break;
			default: return false;
		}
		IxsaliaAPI.ApplyNailRebound(1f);
		IxsaliaAPI.PlayNailTinkSound();
		IxsaliaAPI.ConsumeNailSwing();
		return true;
	}
}
