// Stand-in for the GravityHelper mod: its module exports, under its ModInterop name, whether the
// player or an actor is inverted, from a state that the host's side sets.
using MonoMod.ModInterop;

namespace Celeste.Mod.GravityHelper;

public class GravityHelperModule : EverestModule
{
    public static bool PlayerInverted;

    public GravityHelperModule() => Metadata = new EverestModuleMetadata { Name = "GravityHelper" };
    public override void Load() => typeof(GravityHelperExports).ModInterop();
    public override void Unload() { }
}

[ModExportName("GravityHelper")]
public static class GravityHelperExports
{
    public static bool IsPlayerInverted() => GravityHelperModule.PlayerInverted;
    public static bool IsActorInverted(Actor actor) => actor is Player && GravityHelperModule.PlayerInverted;
}
