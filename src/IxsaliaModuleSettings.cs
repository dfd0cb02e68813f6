using Microsoft.Xna.Framework.Input;

namespace Celeste.Mod.Ixsalia;

public class IxsaliaModuleSettings : EverestModuleSettings
{
    public bool NailFreezeFrames { get; set; } = true;
    public bool ForceEnableNail { get; set; } = false;
    public bool SpikeSpinner { get; set; } = false;
    public bool NailDiagonals { get; set; } = true;

    /// <summary>
    /// Bound by default to V, a key the game leaves free.
    /// </summary>
    public ButtonBinding SwingButton { get; set; } = new ButtonBinding(Keys.V);
}
