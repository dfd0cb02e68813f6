// Stand-in for MonoMod's generated hook events (On.*): a hooked method runs every subscribed
// handler around its original, the newest outermost.
using System.Collections;
using Microsoft.Xna.Framework;

namespace On.Monocle
{
    public static class Entity
    {
        public delegate void orig_Added(global::Monocle.Entity self, global::Monocle.Scene scene);
        public delegate void hook_Added(orig_Added orig, global::Monocle.Entity self, global::Monocle.Scene scene);
        private static readonly List<hook_Added> added = new();
        public static event hook_Added Added { add => added.Add(value); remove => added.Remove(value); }

        /// <summary>
        /// Handlers run only where a stubbed method routes its call through Run, whereas MonoMod's
        /// On hooks detour the method itself, so they run on every call.
        /// </summary>
        internal static void Run(orig_Added orig, global::Monocle.Entity self, global::Monocle.Scene scene)
        {
            foreach (hook_Added hook in added.ToList()) { orig_Added inner = orig; orig = (s, sc) => hook(inner, s, sc); }
            orig(self, scene);
        }
    }
}

namespace On.Celeste
{
    using Player_ = global::Celeste.Player;
    using Booster_ = global::Celeste.Booster;
    using Level_ = global::Celeste.Level;

    public static class Player
    {
        public delegate void orig_Update(Player_ self);
        public delegate void hook_Update(orig_Update orig, Player_ self);
        public delegate void orig_UpdateSprite(Player_ self);
        public delegate void hook_UpdateSprite(orig_UpdateSprite orig, Player_ self);
        public delegate void orig_CallDashEvents(Player_ self);
        public delegate void hook_CallDashEvents(orig_CallDashEvents orig, Player_ self);
        private static readonly List<hook_Update> update = new();
        private static readonly List<hook_UpdateSprite> updateSprite = new();
        private static readonly List<hook_CallDashEvents> callDashEvents = new();
        public static event hook_Update Update { add => update.Add(value); remove => update.Remove(value); }
        public static event hook_UpdateSprite UpdateSprite { add => updateSprite.Add(value); remove => updateSprite.Remove(value); }
        public static event hook_CallDashEvents CallDashEvents { add => callDashEvents.Add(value); remove => callDashEvents.Remove(value); }

        internal static void Run(orig_Update orig, Player_ self)
        {
            foreach (hook_Update hook in update.ToList()) { orig_Update inner = orig; orig = s => hook(inner, s); }
            orig(self);
        }

        internal static void RunUpdateSprite(orig_UpdateSprite orig, Player_ self)
        {
            foreach (hook_UpdateSprite hook in updateSprite.ToList()) { orig_UpdateSprite inner = orig; orig = s => hook(inner, s); }
            orig(self);
        }

        internal static void RunCallDashEvents(orig_CallDashEvents orig, Player_ self)
        {
            foreach (hook_CallDashEvents hook in callDashEvents.ToList()) { orig_CallDashEvents inner = orig; orig = s => hook(inner, s); }
            orig(self);
        }
    }

    public static class Level
    {
        public delegate void orig_LoadLevel(Level_ self, Player_.IntroTypes playerIntro, bool isFromLoader);
        public delegate void hook_LoadLevel(orig_LoadLevel orig, Level_ self, Player_.IntroTypes playerIntro, bool isFromLoader);
        private static readonly List<hook_LoadLevel> loadLevel = new();
        public static event hook_LoadLevel LoadLevel { add => loadLevel.Add(value); remove => loadLevel.Remove(value); }

        internal static void RunLoadLevel(orig_LoadLevel orig, Level_ self, Player_.IntroTypes intro, bool isFromLoader)
        {
            foreach (hook_LoadLevel hook in loadLevel.ToList()) { orig_LoadLevel inner = orig; orig = (s, i, f) => hook(inner, s, i, f); }
            orig(self, intro, isFromLoader);
        }
    }

    public static class Booster
    {
        public delegate void orig_Update(Booster_ self);
        public delegate void hook_Update(orig_Update orig, Booster_ self);
        public delegate IEnumerator orig_BoostRoutine(Booster_ self, Player_ player, Vector2 dir);
        public delegate IEnumerator hook_BoostRoutine(orig_BoostRoutine orig, Booster_ self, Player_ player, Vector2 dir);
        private static readonly List<hook_Update> update = new();
        private static readonly List<hook_BoostRoutine> boostRoutine = new();
        public static event hook_Update Update { add => update.Add(value); remove => update.Remove(value); }
        public static event hook_BoostRoutine BoostRoutine { add => boostRoutine.Add(value); remove => boostRoutine.Remove(value); }

        internal static void Run(orig_Update orig, Booster_ self)
        {
            foreach (hook_Update hook in update.ToList()) { orig_Update inner = orig; orig = s => hook(inner, s); }
            orig(self);
        }

        internal static IEnumerator RunBoostRoutine(orig_BoostRoutine orig, Booster_ self, Player_ player, Vector2 dir)
        {
            foreach (hook_BoostRoutine hook in boostRoutine.ToList()) { orig_BoostRoutine inner = orig; orig = (s, p, d) => hook(inner, s, p, d); }
            return orig(self, player, dir);
        }
    }
}
