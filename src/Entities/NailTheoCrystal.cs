/*
 * Theo crystal that carries a HitCounter, with its count from hitCount (default -1), an offset of
 * -30 and a fixed light color.
 */
using Celeste.Mod.Entities;
using Celeste.Mod.Ixsalia;
using Celeste.Mod.Ixsalia.Components;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.Ixsalia.Entities;

[CustomEntity("Ixsalia/NailTheoCrystal")]
[Tracked(true)]
public class NailTheoCrystal : TheoCrystal
{
    public NailTheoCrystal(EntityData data, Vector2 offset) : base(data, offset)
    {
        Add(new HitCounter(true, data.Int("hitCount", -1), -30, Calc.HexToColor("cbdbfc")));
    }
}
