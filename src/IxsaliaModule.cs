/*
 * This is Everest's entry point for the mod. The constructor publishes the instance that the
 * static Settings and Session accessors cast from. Load installs the nail, the entity loader, two
 * decal property handlers and both interop types. Initialize records which optional mods are
 * present, then lets the loader add entities that depend on them, and Unload undoes Load's nail
 * and loader steps.
 */
using System;
using System.Collections.Generic;
using Celeste.Mod.Ixsalia.DecalRegistry;
using Celeste.Mod.Ixsalia.Entities;
using Celeste.Mod.Ixsalia.Mechanics;
using Celeste.Mod.Ixsalia.Module;
using Monocle;
using MonoMod.ModInterop;

namespace Celeste.Mod.Ixsalia;

/// <summary>
/// The module Everest calls: Load attaches the hooks, Initialize reads which optional mods are
/// loaded.
/// </summary>
public class IxsaliaModule : EverestModule
{
    public static IxsaliaModule Instance { get; private set; }

    public override Type SettingsType => typeof(IxsaliaModuleSettings);
    /// <summary>
    /// Casts Instance._Settings, so before a module is constructed this throws, and before Everest
    /// fills _Settings it gives null.
    /// </summary>
    public static IxsaliaModuleSettings Settings => (IxsaliaModuleSettings)Instance._Settings;

    public override Type SessionType => typeof(IxsaliaModuleSession);
    public static IxsaliaModuleSession Session => (IxsaliaModuleSession)Instance._Session;

    public override Type SaveDataType => typeof(IxsaliaModuleSaveData);

    public static bool CelesteNetEnabled;
    public static bool CollabUtils2Enabled;
    public static bool MaddiesHelpingHandEnabled;
    public static bool CherryHelperEnabled;

    public static ButtonBinding SwingButton => Settings.SwingButton;
    public static VirtualButton GrabButton => Input.Grab;
    public static readonly HashSet<string> UnsupportedSkins = new();

    public IxsaliaModule()
    {
        Instance = this;
    }

    public override void Load()
    {
        Nail.Load();
        Loader.Load();
        // global:: is needed because inside this namespace DecalRegistry names the mod's own
        // Celeste.Mod.Ixsalia.DecalRegistry namespace.
        global::Celeste.Mod.DecalRegistry.AddPropertyHandler<HittableDecalRegistryHandler>();
        global::Celeste.Mod.DecalRegistry.AddPropertyHandler<NewHittableDecalRegistryHandler>();
        typeof(GravityHelperImports.Interop).ModInterop();
        typeof(IxsaliaAPI).ModInterop();
    }

    public override void Initialize()
    {
        // Only CelesteNet asks for a minimum version, 2.0.0; the other three give none, so the
        // metadata's default version applies.
        CelesteNetEnabled = Everest.Loader.DependencyLoaded(new EverestModuleMetadata { Name = "CelesteNet.Client", Version = new Version(2, 0, 0) });
        CollabUtils2Enabled = Everest.Loader.DependencyLoaded(new EverestModuleMetadata { Name = "CollabUtils2" });
        MaddiesHelpingHandEnabled = Everest.Loader.DependencyLoaded(new EverestModuleMetadata { Name = "MaxHelpingHand" });
        CherryHelperEnabled = Everest.Loader.DependencyLoaded(new EverestModuleMetadata { Name = "CherryHelper" });
        Loader.AddDependentEntities();
    }

    public override void Unload()
    {
        Nail.Unload();
        Loader.Unload();
    }
}
