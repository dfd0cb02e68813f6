// Stand-in for the CherryHelper mod: its module, and a cat eye.
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.CherryHelper;

public class CherryHelperModule : EverestModule
{
    public CherryHelperModule() => Metadata = new EverestModuleMetadata { Name = "CherryHelper" };
    public override void Load() { }
    public override void Unload() { }
}

[CustomEntity("CherryHelper/CatEye")]
public class CatEye : Actor
{
    public CatEye(EntityData data, Vector2 offset) : base(data.Position + offset) => Collider = new Hitbox(10, 10, -5, -10);
}
