// Stand-in for MonoMod's ModInterop (exported static methods filling imported delegate fields)
// and DynamicData (fields read by name, non-public included).
using System.Reflection;

namespace MonoMod.ModInterop
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ModExportNameAttribute : Attribute
    {
        public string Name;
        public ModExportNameAttribute(string name) => Name = name;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ModImportNameAttribute : Attribute
    {
        public string Name;
        public ModImportNameAttribute(string name) => Name = name;
    }

    public static class ModInteropManager
    {
        private static readonly Dictionary<string, List<MethodInfo>> exports = new();

        /// <summary>Registers an export class's public static methods, or fills an import class's delegate fields.</summary>
        public static void ModInterop(this Type type)
        {
            if (type.GetCustomAttribute<ModExportNameAttribute>() is { } export)
                exports[export.Name] = type.GetMethods(BindingFlags.Public | BindingFlags.Static).ToList();
            // An import is filled only if its export class was registered earlier, whereas MonoMod
            // also fills imports that are already registered when an export arrives later.
            if (type.GetCustomAttribute<ModImportNameAttribute>() is not { } import || !exports.TryGetValue(import.Name, out var methods))
                return;
            foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => typeof(Delegate).IsAssignableFrom(f.FieldType)))
            {
                Type[] wanted = field.FieldType.GetMethod("Invoke").GetParameters().Select(p => p.ParameterType).ToArray();
                MethodInfo method = methods.FirstOrDefault(m => m.Name == field.Name && m.GetParameters().Select(p => p.ParameterType).SequenceEqual(wanted));
                if (method != null)
                    field.SetValue(null, method.CreateDelegate(field.FieldType));
            }
        }
    }
}

namespace MonoMod.Utils
{
    public class DynamicData
    {
        private readonly object target;
        private DynamicData(object target) => this.target = target;

        public static DynamicData For(object obj) => new(obj);

        public object Get(string name)
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                if (type.GetField(name, all) is { } field) return field.GetValue(target);
                if (type.GetProperty(name, all) is { } property) return property.GetValue(target);
            }
            throw new MissingMemberException(target.GetType().FullName, name);
        }

        public T Get<T>(string name) => (T)Get(name);
    }
}
