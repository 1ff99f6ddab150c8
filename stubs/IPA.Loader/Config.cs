// Stand-in for the mod loader's config objects: one Config a plug-in, named after its assembly. The generated
// store is the plug-in's own config class, loaded from and saved to UserData/<Name>.json: each virtual
// property's setter saves the file, as the loader's generated store does.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using IPA.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace IPA.Config
{
    public class Config
    {
        internal Config(string name)
        {
            Name = name;
        }

        public string Name { get; }

        internal object store;

        internal string path => Path.Combine(UnityGame.UserDataPath, Name + ".json");

        public void LoadSync()
        {
            if (store != null && File.Exists(path))
            {
                ConfigRuntime.loading = true;
                try
                {
                    JsonConvert.PopulateObject(File.ReadAllText(path), store, ConfigRuntime.settings);
                }
                finally
                {
                    ConfigRuntime.loading = false;
                }
            }
        }
    }

    internal static class ConfigRuntime
    {
        private static readonly ConcurrentBag<Config> configs = new ConcurrentBag<Config>();
        internal static bool loading;

        /// <summary>Structs (vectors, colours) are kept by their public fields; a loaded list replaces the one held.</summary>
        internal static readonly JsonSerializerSettings settings = new JsonSerializerSettings { Formatting = Formatting.Indented, ObjectCreationHandling = ObjectCreationHandling.Replace, ContractResolver = new FieldsOfStructs() };

        private class FieldsOfStructs : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(System.Type objectType) => objectType.IsValueType && !objectType.IsPrimitive
                ? objectType.GetFields(BindingFlags.Public | BindingFlags.Instance).Cast<MemberInfo>().ToList()
                : base.GetSerializableMembers(objectType);
        }

        internal static void Add(Config config) => configs.Add(config);

        internal static void Save(Config config)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(config.path));
            File.WriteAllText(config.path, JsonConvert.SerializeObject(config.store, settings));
        }

        /// <summary>Runs after a store property's setter: the file follows the change.</summary>
        private static void Changed(object __instance)
        {
            Config config = configs.FirstOrDefault(c => c.store == __instance);
            if (!loading && config != null)
            {
                Save(config);
            }
        }

        internal static void Watch(System.Type type)
        {
            Harmony harmony = new Harmony("IPA.Config.Stores." + type.FullName);
            HarmonyMethod changed = new HarmonyMethod(typeof(ConfigRuntime).GetMethod(nameof(Changed), BindingFlags.Static | BindingFlags.NonPublic));
            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Where(p => p.SetMethod?.IsVirtual == true))
            {
                harmony.Patch(property.SetMethod, postfix: changed);
            }
        }
    }
}

namespace IPA.Config.Stores
{
    public static class GeneratedStore
    {
        /// <summary>The plug-in's config object, made once and filled from its file; it is saved back as it changes.</summary>
        public static T Generated<T>(this Config config, bool loadSync = true) where T : class
        {
            if (config.store == null)
            {
                ConfigRuntime.Watch(typeof(T));
                ConfigRuntime.Add(config);
                config.store = System.Activator.CreateInstance(typeof(T), true);
            }
            if (loadSync)
            {
                config.LoadSync();
            }
            if (!File.Exists(config.path))
            {
                ConfigRuntime.Save(config);
            }
            return (T)config.store;
        }
    }
}
