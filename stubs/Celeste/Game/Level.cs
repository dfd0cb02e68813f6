// Stand-ins for the game's level, session, map data and the static services the mod calls
// (GFX, Audio, Input). A level loads a room from entity names as a map does.
using System.Globalization;
using Celeste.Mod;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Monocle;

namespace Celeste
{
    public class Celeste
    {
        public static void Freeze(float time) => Engine.FreezeTimer = Math.Max(Engine.FreezeTimer, time);
    }

    public enum RumbleStrength { Light, Medium, Strong }
    public enum RumbleLength { Short, Medium, Long }

    public static class Input
    {
        public static VirtualIntegerAxis MoveX = new(Keys.Left, Keys.Right);
        public static VirtualIntegerAxis MoveY = new(Keys.Up, Keys.Down);
        public static VirtualJoystick Aim = new(MoveX, MoveY);
        public static VirtualButton Grab = new(0.08f, Keys.Z);
        public static VirtualButton Talk = new(0.08f, Keys.X);

        /// <summary>
        /// Does nothing in this stub, unlike the game, where it rumbles the gamepad with the given
        /// strength and length.
        /// </summary>
        public static void Rumble(RumbleStrength strength, RumbleLength length) { }

        /// <summary>The aim snapped to the eight directions, or the facing when there is none.</summary>
        public static Vector2 GetAimVector(Facings defaultFacing)
        {
            Vector2 aim = Aim.Value;
            if (aim == Vector2.Zero) return Vector2.UnitX * (int)defaultFacing;
            float angle = MathF.Round(Calc.Angle(aim) / (MathF.PI / 4f)) * (MathF.PI / 4f);
            Vector2 v = Calc.AngleToVector(angle, 1f);
            return new Vector2(MathF.Abs(v.X) < 1e-5f ? 0 : v.X, MathF.Abs(v.Y) < 1e-5f ? 0 : v.Y);
        }
    }

    public static class GFX
    {
        public static Atlas Game;
        public static SpriteBank SpriteBank;

        /// <summary>Builds the atlas and sprite bank from the content folders, the stand-in's first.</summary>
        public static void Load(IEnumerable<string> roots)
        {
            List<string> all = roots.ToList();
            Game = Atlas.FromFolders(all.Select(r => Path.Combine(r, "Graphics", "Atlases", "Gameplay")));
            SpriteBank = new SpriteBank(Game, all.Select(r => Path.Combine(r, "Graphics", "Sprites.xml")));
        }
    }

    public static class Audio
    {
        public static readonly List<string> Played = new();

        public static FMOD.Studio.EventInstance Play(string path) => Play(path, Vector2.Zero);

        public static FMOD.Studio.EventInstance Play(string path, Vector2 position)
        {
            // Plays no sound. It only appends the path to Played, a list the game's Audio class
            // does not have, and returns an instance that holds just the path. The game starts an
            // FMOD event at the position.
            Played.Add(path);
            return new FMOD.Studio.EventInstance { Path = path };
        }

        /// <summary>
        /// Stops nothing in this stub, unlike the game, which stops the given instance.
        /// </summary>
        public static void Stop(FMOD.Studio.EventInstance instance, bool allowFadeOut = true) { }
    }

    public struct EntityID
    {
        public string Level;
        public int ID;
        public EntityID(string level, int id) { Level = level; ID = id; }
    }

    public class EntityData
    {
        public int ID;
        public string Name;
        public LevelData Level;
        public Vector2 Position;
        public int Width, Height;
        public Vector2[] Nodes = Array.Empty<Vector2>();
        public Dictionary<string, object> Values = new();

        private bool TryGet(string key, out string value)
        {
            value = Values.TryGetValue(key, out object v) && v != null ? Convert.ToString(v, CultureInfo.InvariantCulture) : null;
            return value != null;
        }

        public string Attr(string key, string defaultValue = "") => TryGet(key, out string v) ? v : defaultValue;
        public bool Bool(string key, bool defaultValue = false) => TryGet(key, out string v) && bool.TryParse(v, out bool b) ? b : defaultValue;
        public int Int(string key, int defaultValue = 0) =>
            TryGet(key, out string v) && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : defaultValue;
        public float Float(string key, float defaultValue = 0f) =>
            TryGet(key, out string v) && float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : defaultValue;
        public T Enum<T>(string key, T defaultValue) where T : struct =>
            Values.TryGetValue(key, out object v) && v is T t ? t : TryGet(key, out string s) && System.Enum.TryParse(s, true, out T parsed) ? parsed : defaultValue;
        public Color HexColor(string key, Color defaultValue = default) => TryGet(key, out string v) ? Calc.HexToColor(v) : defaultValue;
    }

    public class DecalData
    {
        public string Texture;
        public Vector2 Position;
        public Vector2 Scale = Vector2.One;
    }

    public class LevelData
    {
        public string Name;
        public Vector2 Position;
        public List<Rectangle> Solids = new();
        public List<EntityData> Entities = new();
        public List<EntityData> Triggers = new();
        public List<DecalData> FgDecals = new();
    }

    public class Session
    {
        public string Level;
        public List<LevelData> Levels = new();
        public HashSet<string> Flags = new();

        public LevelData LevelData => Levels.First(l => l.Name == Level);

        public void SetFlag(string flag, bool setTo = true)
        {
            if (setTo) Flags.Add(flag);
            else Flags.Remove(flag);
        }

        public bool GetFlag(string flag) => Flags.Contains(flag);
    }

    public class Level : Scene
    {
        public Session Session;
        public ParticleSystem ParticlesBG = new(), ParticlesFG = new();
        public bool CanRetry = true, InSpace;

        /// <summary>
        /// Empty in this stub, unlike the game, where it starts a screen shake for the given time.
        /// </summary>
        public void Shake(float time = 0.3f) { }

        public void LoadLevel(Player.IntroTypes playerIntro, bool isFromLoader = false) =>
            On.Celeste.Level.RunLoadLevel(orig_LoadLevel, this, playerIntro, isFromLoader);

        /// <summary>Replaces what the scene holds with the session's room, then adds and wakes it.</summary>
        private static void orig_LoadLevel(Level self, Player.IntroTypes playerIntro, bool isFromLoader)
        {
            foreach (Entity e in self.Entities) self.Remove(e);
            self.UpdateLists();
            LevelData data = self.Session.LevelData;
            foreach (Rectangle rect in data.Solids)
                self.Add(new SolidTiles(new Rectangle(rect.X + (int)data.Position.X, rect.Y + (int)data.Position.Y, rect.Width, rect.Height)));
            foreach (EntityData entity in data.Entities.Concat(data.Triggers))
            {
                entity.Level = data;
                Entity created = self.LoadEntity(entity, data.Position);
                // Throws on a name that neither an Everest loader nor a case below knows, unlike
                // the game, which skips such an entity and goes on loading the room.
                if (created == null) throw new Exception($"Unknown entity: {entity.Name}");
                self.Add(created);
            }
            foreach (DecalData decal in data.FgDecals)
                self.Add(new Decal(decal.Texture, data.Position + decal.Position, decal.Scale, -10500));
            self.UpdateLists();
        }

        private Entity LoadEntity(EntityData data, Vector2 offset)
        {
            if (Everest.EntityLoaders.TryGetValue(data.Name, out var loader))
                return loader(this, data.Level, offset, data);
            EntityID id = new(data.Level.Name, data.ID);
            return data.Name switch
            {
                "player" => new Player(data.Position + offset),
                "spinner" => new CrystalStaticSpinner(data, offset),
                "trackSpinner" => new BladeTrackSpinner(data, offset),
                "rotateSpinner" => new RotateSpinner(data, offset),
                "spikesUp" => new Spikes(data, offset, Spikes.Directions.Up),
                "spikesDown" => new Spikes(data, offset, Spikes.Directions.Down),
                "spikesLeft" => new Spikes(data, offset, Spikes.Directions.Left),
                "spikesRight" => new Spikes(data, offset, Spikes.Directions.Right),
                "triggerSpikesOriginalUp" => new TriggerSpikesOriginal(data, offset, TriggerSpikesOriginal.Directions.Up),
                "triggerSpikesOriginalDown" => new TriggerSpikesOriginal(data, offset, TriggerSpikesOriginal.Directions.Down),
                "triggerSpikesOriginalLeft" => new TriggerSpikesOriginal(data, offset, TriggerSpikesOriginal.Directions.Left),
                "triggerSpikesOriginalRight" => new TriggerSpikesOriginal(data, offset, TriggerSpikesOriginal.Directions.Right),
                "booster" => new Booster(data, offset),
                "theoCrystal" => new TheoCrystal(data, offset),
                "refill" => new Refill(data, offset),
                "dashBlock" => new DashBlock(data, offset, id),
                "crushBlock" => new CrushBlock(data, offset),
                "dashSwitchH" or "dashSwitchV" => DashSwitch.Create(data, offset, id),
                "blackGem" => new HeartGem(data, offset),
                _ => null
            };
        }
    }

    public class Trigger : Entity
    {
        public bool Triggered;

        public Trigger(EntityData data, Vector2 offset) : base(data.Position + offset) =>
            Collider = new Hitbox(data.Width, data.Height);

        public virtual void OnEnter(Player player) { }
    }

    public class Decal : Entity
    {
        public string Name;
        public Vector2 Scale;
        public float AnimationSpeed = 12f;
        public List<MTexture> textures;
        public float frame;

        public Decal(string texture, Vector2 position, Vector2 scale, int depth) : base(position)
        {
            Name = "decals/" + Path.ChangeExtension(texture, null).Replace('\\', '/');
            Scale = scale;
            Depth = depth;
            textures = GFX.Game.GetAtlasSubtextures(Name);
            if (textures.Count == 0) textures.Add(GFX.Game[Name]);
        }

        /// <summary>Gets the handlers that the loaded DecalRegistry.xml gives its path.</summary>
        public override void Added(Scene scene)
        {
            base.Added(scene);
            DecalRegistry.ApplyHandlers(this);
        }

        public override void Update()
        {
            base.Update();
            frame = (frame + AnimationSpeed * Engine.DeltaTime) % textures.Count;
        }
    }
}

namespace FMOD.Studio
{
    /// <summary>A sound that plays nothing.</summary>
    public class EventInstance
    {
        public string Path;
    }
}
