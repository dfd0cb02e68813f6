/*
 * Spikes variant loaded under four entity IDs, one per facing. Each loader picks the direction and
 * otherwise hands the data to the base Spikes constructor unchanged.
 */
using System;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.Ixsalia.Entities;

[CustomEntity(new string[] { "Ixsalia/NailSpikesUp = LoadUp", "Ixsalia/NailSpikesDown = LoadDown", "Ixsalia/NailSpikesLeft = LoadLeft", "Ixsalia/NailSpikesRight = LoadRight" })]
public class NailSpikes : Spikes
{
    public static Entity LoadUp(Level level, LevelData levelData, Vector2 offset, EntityData entityData)
    {
        // Copies the capitalized Type attribute into the lowercase type key, defaulting to
        // "default", so the base constructor reading this same data finds it there; the other
        // three loaders do the same.
        entityData.Values["type"] = entityData.Attr("Type", "default");
        return new NailSpikes(entityData, offset, Directions.Up);
    }

    public static Entity LoadDown(Level level, LevelData levelData, Vector2 offset, EntityData entityData)
    {
        entityData.Values["type"] = entityData.Attr("Type", "default");
        return new NailSpikes(entityData, offset, Directions.Down);
    }

    public static Entity LoadLeft(Level level, LevelData levelData, Vector2 offset, EntityData entityData)
    {
        entityData.Values["type"] = entityData.Attr("Type", "default");
        return new NailSpikes(entityData, offset, Directions.Left);
    }

    public static Entity LoadRight(Level level, LevelData levelData, Vector2 offset, EntityData entityData)
    {
        entityData.Values["type"] = entityData.Attr("Type", "default");
        return new NailSpikes(entityData, offset, Directions.Right);
    }

    public NailSpikes(EntityData data, Vector2 offset, Directions dir)
        : base(data, offset, dir)
    {
    }
}
