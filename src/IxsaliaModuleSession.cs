using System.Collections.Generic;
using Celeste.Mod.Ixsalia.Mechanics;

namespace Celeste.Mod.Ixsalia;

public class IxsaliaModuleSession : EverestModuleSession
{
    public bool FirstLoad { get; set; } = true;
    public float SwingCooldown { get; set; } = Nail.SWINGCOOLDOWN;
    public HashSet<string> HitDecals { get; set; } = new();

    /// <summary>
    /// Sessions saved with 0 keep the older booster drift.
    /// </summary>
    public int Version { get; set; } = 1;
    public bool NailEnabled { get; set; } = false;
}
