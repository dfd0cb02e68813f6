/*
 * Reads gravity inversion through optional GravityHelper delegates filled in by MonoMod
 * ModInterop. When those exports are absent the delegates stay null, and both queries report not
 * inverted.
 */
using MonoMod.ModInterop;
using System;
using Monocle;

namespace Celeste.Mod.Ixsalia.Module
{
    public static class GravityHelperImports
    {
        [ModImportName("GravityHelper")]
        public static class Interop
        {
            public static Func<bool> IsPlayerInverted;
            public static Func<Actor, bool> IsActorInverted;
        }

        public static bool IsPlayerInverted()
        {
            return Interop.IsPlayerInverted?.Invoke() ?? false;
        }

        public static bool IsActorInverted(Actor actor)
        {
            return Interop.IsActorInverted?.Invoke(actor) ?? false;
        }
    }
}
