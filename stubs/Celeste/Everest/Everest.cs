// Stand-in for the Everest mod loader: registers modules (settings, session, Load and
// Initialize), maps their [CustomEntity] names, finds their content and applies decal handlers.
using System.Reflection;
using System.Xml;
using Celeste.Mod.Registry.DecalRegistryHandlers;
using Microsoft.Xna.Framework.Input;
using Monocle;
using YamlDotNet.Serialization;

namespace Celeste.Mod
{
    public class EverestModuleMetadata
    {
        public string Name;
        public Version Version = new(1, 0, 0);
    }

    public class EverestModuleSettings { }
    public class EverestModuleSession { }
    public class EverestModuleSaveData { }

    public abstract class EverestModule
    {
        public EverestModuleMetadata Metadata;
        public virtual Type SettingsType => null;
        public virtual Type SessionType => null;
        public virtual Type SaveDataType => null;
        public EverestModuleSettings _Settings;
        public EverestModuleSession _Session;

        public abstract void Load();
        public abstract void Unload();
        public virtual void Initialize() { }
    }

    public static class Logger
    {
        /// <summary>
        /// Drops every message, whereas Everest writes verbose messages when the log level for the
        /// tag allows them.
        /// </summary>
        public static void Verbose(string tag, string message) { }
        public static void Warn(string tag, string message) => Console.Error.WriteLine($"[{tag}] warning: {message}");
    }

    /// <summary>A bindable button of a mod's settings.</summary>
    public class ButtonBinding
    {
        public VirtualButton Button;

        public ButtonBinding(params Keys[] keys) => Button = new VirtualButton(0.08f, keys);

        public bool Pressed => Button.Pressed;
        public void ConsumeBuffer() => Button.ConsumeBuffer();
    }

    public class ModAsset
    {
        public string FilePath;

        public bool TryDeserialize<T>(out T result)
        {
            try
            {
                result = new DeserializerBuilder().IgnoreUnmatchedProperties().Build().Deserialize<T>(File.ReadAllText(FilePath));
                return result != null;
            }
            catch (YamlDotNet.Core.YamlException)
            {
                result = default;
                return false;
            }
        }
    }

    public static class Everest
    {
        public static readonly List<EverestModule> Modules = new();
        public static readonly Dictionary<string, Func<Level, LevelData, Microsoft.Xna.Framework.Vector2, EntityData, Entity>> EntityLoaders = new();
        private static readonly List<string> roots = new();

        /// <summary>Registers a module as Everest loads a mod: content, data types, entity names, Load, Initialize.</summary>
        public static void Register(EverestModule module)
        {
            Assembly assembly = module.GetType().Assembly;
            module.Metadata ??= new EverestModuleMetadata { Name = assembly.GetName().Name };
            string root = Path.GetDirectoryName(assembly.Location);
            if (File.Exists(Path.Combine(root, "everest.yaml")) && !roots.Contains(root))
            {
                roots.Add(root);
                DecalRegistry.LoadDecalRegistry(Path.Combine(root, "DecalRegistry.xml"));
            }
            GFX.Load(roots.Prepend(Path.Combine(AppContext.BaseDirectory, "Content")));
            if (module.SettingsType != null) module._Settings = (EverestModuleSettings)Activator.CreateInstance(module.SettingsType);
            if (module.SessionType != null) module._Session = (EverestModuleSession)Activator.CreateInstance(module.SessionType);
            foreach (Type type in assembly.GetTypes())
                foreach (string id in type.GetCustomAttribute<Entities.CustomEntityAttribute>()?.IDs ?? Array.Empty<string>())
                    EntityLoaders[id.Split('=')[0].Trim()] = EntityLoader(type, id);
            Modules.Add(module);
            // Initialize runs right after Load for each module, so DependencyLoaded calls there
            // see only modules registered earlier; Everest initializes modules once all mods are
            // loaded.
            module.Load();
            module.Initialize();
        }

        public static void Unregister(EverestModule module)
        {
            module.Unload();
            Modules.Remove(module);
        }

        private static Func<Level, LevelData, Microsoft.Xna.Framework.Vector2, EntityData, Entity> EntityLoader(Type type, string id)
        {
            string[] parts = id.Split('=');
            if (parts.Length > 1)
            {
                MethodInfo method = type.GetMethod(parts[1].Trim(), BindingFlags.Public | BindingFlags.Static);
                return (level, levelData, offset, data) => (Entity)method.Invoke(null, new object[] { level, levelData, offset, data });
            }
            ConstructorInfo ctor = type.GetConstructor(new[] { typeof(EntityData), typeof(Microsoft.Xna.Framework.Vector2) });
            return (level, levelData, offset, data) => (Entity)ctor.Invoke(new object[] { data, offset });
        }

        public static class Loader
        {
            public static bool DependencyLoaded(EverestModuleMetadata dependency) =>
                Modules.Any(m => m.Metadata.Name == dependency.Name && m.Metadata.Version >= dependency.Version);
        }

        public static class Content
        {
            /// <summary>Finds a mod's file by its path, with or without a YAML extension.</summary>
            public static ModAsset Get(string path, bool includeDirs = false)
            {
                // includeDirs is ignored and only files are found, whereas Everest can also return
                // folder assets when it is true.
                foreach (string root in roots)
                    foreach (string candidate in new[] { path + ".yaml", path + ".yml", path })
                        if (File.Exists(Path.Combine(root, candidate)))
                            return new ModAsset { FilePath = Path.Combine(root, candidate) };
                return null;
            }
        }
    }

    public static class DecalRegistry
    {
        private static readonly Dictionary<string, Func<DecalRegistryHandler>> handlers = new();
        private static readonly List<(string Path, XmlElement Properties)> entries = new();

        public static void AddPropertyHandler<T>() where T : DecalRegistryHandler, new()
        {
            T handler = new();
            handlers[handler.Name] = () => new T();
        }

        public static void LoadDecalRegistry(string file)
        {
            if (!File.Exists(file)) return;
            XmlDocument doc = new();
            doc.Load(file);
            foreach (XmlElement decal in doc.DocumentElement.ChildNodes.OfType<XmlElement>())
                entries.Add((decal.GetAttribute("path"), decal));
        }

        /// <summary>Each property of an entry whose path names the decal is parsed by its handler, then applied.</summary>
        public static void ApplyHandlers(Decal decal)
        {
            string texture = decal.Name["decals/".Length..];
            foreach (var (path, properties) in entries.Where(e => e.Path == texture))
                foreach (XmlElement property in properties.ChildNodes.OfType<XmlElement>())
                    if (handlers.TryGetValue(property.Name, out var create))
                    {
                        DecalRegistryHandler handler = create();
                        handler.Parse(property.Attributes);
                        handler.ApplyTo(decal);
                    }
        }

        public static void ScaleRectangle(Decal decal, ref int x, ref int y, ref int width, ref int height)
        {
            x = (int)(x * decal.Scale.X);
            y = (int)(y * decal.Scale.Y);
            width = (int)(width * Math.Abs(decal.Scale.X));
            height = (int)(height * Math.Abs(decal.Scale.Y));
        }
    }
}

namespace Celeste.Mod.Registry.DecalRegistryHandlers
{
    public abstract class DecalRegistryHandler
    {
        public abstract string Name { get; }
        public abstract void Parse(XmlAttributeCollection xml);
        public abstract void ApplyTo(Decal decal);

        protected static string GetString(XmlAttributeCollection xml, string attr, string def = null) => xml[attr]?.Value ?? def;
        protected static bool GetBool(XmlAttributeCollection xml, string attr, bool def = false) => xml[attr] is { } a ? bool.Parse(a.Value) : def;
    }
}

namespace Celeste.Mod.Entities
{
    [AttributeUsage(AttributeTargets.Class)]
    public class CustomEntityAttribute : Attribute
    {
        public string[] IDs;
        public CustomEntityAttribute(params string[] ids) => IDs = ids;
    }
}

namespace Celeste.Mod.Core { internal static class Namespace { } }
namespace Celeste.Mod.Helpers { internal static class Namespace { } }
