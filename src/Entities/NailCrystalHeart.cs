/*
 * A crystal heart that carries a HitCounter, read from "hitCount" with -1 when absent, built with
 * -20 and the colour 5caefa.
 */
using HeartSprites = Celeste.Mod.CollabUtils2.Components.HeartSprites;
using Celeste.Mod.Entities;
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Celeste.Mod.Helpers;
using Celeste.Mod.Core;
using Celeste.Mod.Ixsalia.Components;

namespace Celeste.Mod.Ixsalia.Entities;

[CustomEntity("Ixsalia/NailCrystalHeart")]
public class NailCrystalHeart : HeartGem {
	public NailCrystalHeart(EntityData data, Vector2 offset) : base(data, offset) {
		Add(new HitCounter(true, data.Int("hitCount", -1), -20, Calc.HexToColor("5caefa")));
	}
}
