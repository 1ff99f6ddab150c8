// Stand-in for the mod loader's config objects: one Config a plug-in, named after its assembly. The generated
// store is a subclass of the plug-in's config class made at run time, loaded from and saved to
// UserData/<Name>.json: each virtual property's setter saves the file, as the loader's generated store does, and
// every save goes through the store's "<>Serialize".
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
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

        internal static void Save(Config config) => config.store.GetType().GetMethod("<>Serialize").Invoke(config.store, null);

        /// <summary>The body of the store's "&lt;&gt;Serialize": writes the store to its file.</summary>
        private static void Write(object store)
        {
            Config config = configs.First(c => c.store == store);
            Directory.CreateDirectory(Path.GetDirectoryName(config.path));
            File.WriteAllText(config.path, JsonConvert.SerializeObject(store, settings));
        }

        /// <summary>The store's type: a subclass of the plug-in's config class, with a public "&lt;&gt;Serialize" that
        /// writes the file.</summary>
        internal static System.Type StoreType(System.Type type)
        {
            AssemblyBuilder assembly = AssemblyBuilder.DefineDynamicAssembly(new AssemblyName(type.Assembly.GetName().Name + ".GeneratedStore"), AssemblyBuilderAccess.Run);
            // The plug-ins' config classes are internal, as is the writer: the made assembly may reach both.
            ConstructorInfo ignoresAccessChecks = typeof(IgnoresAccessChecksToAttribute).GetConstructor(new[] { typeof(string) });
            foreach (Assembly reached in new[] { type.Assembly, typeof(ConfigRuntime).Assembly })
            {
                assembly.SetCustomAttribute(new CustomAttributeBuilder(ignoresAccessChecks, new object[] { reached.GetName().Name }));
            }
            TypeBuilder store = assembly.DefineDynamicModule(type.Name).DefineType(type.FullName + "<Generated>", TypeAttributes.Public, type);
            ILGenerator il = store.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, System.Type.EmptyTypes).GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Call, type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, System.Type.EmptyTypes));
            il.Emit(OpCodes.Ret);
            il = store.DefineMethod("<>Serialize", MethodAttributes.Public, typeof(void), System.Type.EmptyTypes).GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Call, typeof(ConfigRuntime).GetMethod(nameof(Write), BindingFlags.Static | BindingFlags.NonPublic));
            il.Emit(OpCodes.Ret);
            return store.CreateType();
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
        /// <summary>The plug-in's config object (of the store type), made once and filled from its file; it is saved back as it changes.</summary>
        public static T Generated<T>(this Config config, bool loadSync = true) where T : class
        {
            if (config.store == null)
            {
                ConfigRuntime.Watch(typeof(T));
                ConfigRuntime.Add(config);
                config.store = System.Activator.CreateInstance(ConfigRuntime.StoreType(typeof(T)));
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

namespace System.Runtime.CompilerServices
{
    /// <summary>Lets the assembly that carries it reach the internals of the one it names; the runtime knows it by
    /// name.</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal sealed class IgnoresAccessChecksToAttribute : Attribute
    {
        public IgnoresAccessChecksToAttribute(string assemblyName)
        {
            AssemblyName = assemblyName;
        }

        public string AssemblyName { get; }
    }
}
