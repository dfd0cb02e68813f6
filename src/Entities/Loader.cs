/*
 * Routes each entity added to a scene to the mod's handlers by type. Load hooks Entity.Added.
 * After the game's own Added runs, Entity_Added calls the handler of every table key that the
 * entity's type is or derives from. Unload removes that hook and the booster hooks.
 * AddDependentEntities adds keys for types from optional mods, and only while those mods are
 * enabled.
 */
using System;
using System.Collections.Generic;
using Monocle;
using Celeste.Mod.Ixsalia.Entities.EntityHooks;
using Celeste.Mod.CollabUtils2.Entities;
using Celeste.Mod.MaxHelpingHand.Entities;
using Celeste.Mod.CherryHelper;

namespace Celeste.Mod.Ixsalia.Entities;

public static class Loader {
    /// <summary>
    /// Each value is a factory that returns the handler and runs on every add, so entries such as
    /// HeartGem build a new hook object for each entity.
    /// </summary>
    public static Dictionary<Type, Func<Action<Entity, Scene>>> table = new() 
    {
        {typeof(CrystalStaticSpinner), () => SpinnerHook.Added},
        {typeof(DashBlock), () => DashBlockHook.Added},
        {typeof(TrackSpinner), () => TrackSpinnerHook.Added },
        {typeof(RotateSpinner), () => RotateSpinnerHook.Added },
        {typeof(CrushBlock), () => CrushBlockHook.Added },
        {typeof(Spikes), () => SpikesHook.Added },
        {typeof(Booster), () => BoosterHook.Added },
        {typeof(TheoCrystal), () => TheoCrystalHook.Added },
        {typeof(Refill), () => RefillHook.Added},
        {typeof(DashSwitch), () => DashSwitchHook.Added },
        {typeof(HeartGem), () => new HeartGemHook().Added },
        {typeof(TriggerSpikesOriginal), () => new TriggerSpikesHook().Added },
        {typeof(Platform), () => PlatformHook.Added },
    };

    public static void Load() {
		On.Monocle.Entity.Added += Entity_Added;
		BoosterHook.Load();
		NailBooster.Load();
		NailSwapBooster.Load();
	}

	public static void AddDependentEntities()
    {
		if (IxsaliaModule.CollabUtils2Enabled)
			AddCollabUtils2();
		if (IxsaliaModule.MaddiesHelpingHandEnabled)
			AddMaddiesHelpingHand();
		if (IxsaliaModule.CherryHelperEnabled)
			AddCherryHelper();
    }

	public static void Unload() {
		On.Monocle.Entity.Added -= Entity_Added;

		BoosterHook.Unload();
		NailBooster.Unload();
		NailSwapBooster.Unload();
	}

	private static void Entity_Added(On.Monocle.Entity.orig_Added orig, Entity self, Scene scene) {
		orig(self, scene);

		Type entityType = self.GetType();

		foreach (Type t in table.Keys) {
			// Every matching key fires, not only the closest one: a DashBlock also derives from
			// Platform, so both its own handler and the Platform handler run.
			if (t.IsAssignableFrom(entityType)) {
				table[t]()(self, scene);
			}
		}
	}
    #region Dependent
    private static void AddCollabUtils2()
    {
		table.Add(typeof(MiniHeart), () => new MiniHeartHook().Added);
    }

	private static void AddMaddiesHelpingHand()
    {
		table.Add(typeof(GroupedTriggerSpikes), () => new TriggerSpikesHook().Added);
    }

	private static void AddCherryHelper()
    {
		table.Add(typeof(CatEye), () => new CatEyeHook().Added);
    }
    #endregion
}
