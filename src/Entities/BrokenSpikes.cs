/*
 * Spikes with no nail collider, given a random skin. Each of the four loaders fixes a direction
 * and passes the map data to the Spikes base constructor. Added then removes the nail collider and
 * gives every spike image a random frame from the matching texture set.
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

[CustomEntity("Ixsalia/BrokenSpikesUp = LoadUp",
	"Ixsalia/BrokenSpikesDown = LoadDown",
	"Ixsalia/BrokenSpikesLeft = LoadLeft",
	"Ixsalia/BrokenSpikesRight = LoadRight"
)]
public class BrokenSpikes : Spikes {

	public static Entity LoadUp(Level level, LevelData levelData, Vector2 offset, EntityData entityData) {
		// Copies the map's capitalised "Type" attribute into the lowercase "type" key that the
		// base constructor reads, using "default" when it is absent; the other three loaders do
		// the same.
		entityData.Values["type"] = entityData.Attr("Type", "default");
		return new BrokenSpikes(entityData, offset, Directions.Up);
	}

	public static Entity LoadDown(Level level, LevelData levelData, Vector2 offset, EntityData entityData) {
		entityData.Values["type"] = entityData.Attr("Type", "default");
		return new BrokenSpikes(entityData, offset, Directions.Down);
	}

	public static Entity LoadLeft(Level level, LevelData levelData, Vector2 offset, EntityData entityData) {
		entityData.Values["type"] = entityData.Attr("Type", "default");
		return new BrokenSpikes(entityData, offset, Directions.Left);
	}

	public static Entity LoadRight(Level level, LevelData levelData, Vector2 offset, EntityData entityData) {
		entityData.Values["type"] = entityData.Attr("Type", "default");
		return new BrokenSpikes(entityData, offset, Directions.Right);
	}


	public BrokenSpikes(EntityData data, Vector2 offset, Directions dir) : base(data, offset, dir) {

    }

	public override void Added(Scene scene) {
		base.Added(scene);
        Get<IxsaliaNailCollider>()?.RemoveSelf(); // remove nail collider first, then clean up visuals
		
        // For an upward default spike this builds "danger/spikes/default_up", and each Image makes
        // its own random pick from that set.
        string direction = Direction.ToString().ToLower();
		List<MTexture> atlasSubtextures = GFX.Game.GetAtlasSubtextures("danger/spikes/" + spikeType + "_" + direction);
		foreach (Image image in base.Components.GetAll<Image>())
		{
			image.Texture = Calc.Choose(Calc.Random, atlasSubtextures);
		}
	}
}
