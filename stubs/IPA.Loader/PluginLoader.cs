// Stand-in for the mod loader itself: finds the [Plugin] classes in the assemblies of a folder, builds each
// through its [Init] constructor or method, runs [OnStart] and [OnEnable] in dependency order, and
// [OnDisable] and [OnExit] in the reverse order at quit.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using IPA.Logging;

namespace IPA.Loader
{
    public class PluginMetadata
    {
        internal PluginMetadata(Assembly assembly)
        {
            Assembly = assembly;
            Name = assembly.GetName().Name;
            // The version here is the assembly's own version, while the loader takes a plug-in's
            // version from its manifest.
            HVersion = assembly.GetName().Version;
            Id = assembly.GetCustomAttributes<AssemblyMetadataAttribute>().FirstOrDefault(a => a.Key == "PluginId")?.Value ?? Name;
        }

        public string Name { get; }

        /// <summary>The plug-in's id: its manifest's (the assembly's "PluginId" metadata), else its assembly name.</summary>
        public string Id { get; }

        public Version HVersion { get; }

        public Assembly Assembly { get; }
    }

    public static class PluginManager
    {
        public static IEnumerable<PluginMetadata> EnabledPlugins => PluginLoader.Plugins;

        public static PluginMetadata GetPluginFromId(string id) => EnabledPlugins.FirstOrDefault(p => p.Id == id);
    }

    public static class PluginLoader
    {
        private static readonly List<(PluginMetadata metadata, object plugin)> _plugins = new List<(PluginMetadata, object)>();
        private static readonly Dictionary<string, Config.Config> _configs = new Dictionary<string, Config.Config>();

        public static IEnumerable<PluginMetadata> Plugins => _plugins.Select(p => p.metadata);

        /// <summary>Loads every assembly of the folder that holds a [Plugin] class and builds its plug-in.</summary>
        public static void LoadPlugins(string folder)
        {
            string loader = typeof(PluginLoader).Assembly.GetName().Name;
            // A plug-in here is any assembly of the folder that references this loader, while the
            // loader finds and describes each plug-in by the manifest embedded in it.
            List<Assembly> assemblies = Directory.GetFiles(folder, "*.dll")
                .Where(path => AssemblyName.GetAssemblyName(path).Name != loader)
                .Select(Assembly.LoadFrom)
                .Where(a => a.GetReferencedAssemblies().Any(r => r.Name == loader))
                .ToList();
            List<Assembly> ordered = new List<Assembly>();
            foreach (Assembly assembly in assemblies)
            {
                AddAfterDependencies(assembly, assemblies, ordered);
            }
            foreach (Assembly assembly in ordered)
            {
                foreach (Type type in assembly.GetTypes().Where(t => t.GetCustomAttribute<PluginAttribute>() != null))
                {
                    PluginMetadata metadata = new PluginMetadata(assembly);
                    _plugins.Add((metadata, Init(type, metadata)));
                }
            }
        }

        public static void StartPlugins()
        {
            Utilities.Async.UnityMainThreadTaskScheduler.Start();
            foreach ((PluginMetadata _, object plugin) in _plugins)
            {
                Call<OnStartAttribute>(plugin);
                Call<OnEnableAttribute>(plugin);
            }
        }

        public static void StopPlugins()
        {
            foreach ((PluginMetadata _, object plugin) in Enumerable.Reverse(_plugins))
            {
                Call<OnDisableAttribute>(plugin);
                Call<OnExitAttribute>(plugin);
            }
            _plugins.Clear();
        }

        private static void AddAfterDependencies(Assembly assembly, List<Assembly> all, List<Assembly> ordered)
        {
            if (ordered.Contains(assembly))
            {
                return;
            }
            // Load order here follows assembly references only: a referenced plug-in is placed
            // first, and references to assemblies outside the folder are skipped. The loader
            // orders plug-ins by the dependencies their manifests list.
            foreach (AssemblyName reference in assembly.GetReferencedAssemblies())
            {
                Assembly dependency = all.FirstOrDefault(a => a.GetName().Name == reference.Name);
                if (dependency != null)
                {
                    AddAfterDependencies(dependency, all, ordered);
                }
            }
            ordered.Add(assembly);
        }

        private static object Init(Type type, PluginMetadata metadata)
        {
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            ConstructorInfo constructor = type.GetConstructors(all).FirstOrDefault(c => c.GetCustomAttribute<InitAttribute>() != null);
            object plugin = constructor != null
                ? constructor.Invoke(Arguments(constructor, metadata))
                : Activator.CreateInstance(type, true);
            foreach (MethodInfo method in type.GetMethods(all).Where(m => m.GetCustomAttribute<InitAttribute>() != null))
            {
                method.Invoke(plugin, Arguments(method, metadata));
            }
            return plugin;
        }

        private static object[] Arguments(MethodBase method, PluginMetadata metadata)
        {
            return method.GetParameters().Select(p =>
                p.ParameterType == typeof(Logger) ? new Logger(metadata.Name)
                : p.ParameterType == typeof(Config.Config) ? ConfigOf(metadata.Name)
                : p.ParameterType == typeof(PluginMetadata) ? (object)metadata
                : throw new InvalidOperationException($"{metadata.Name}: [Init] asks for a {p.ParameterType}, which the loader does not give")).ToArray();
        }

        /// <summary>A plug-in keeps its one config, also when it is loaded again in the same process.</summary>
        private static Config.Config ConfigOf(string name)
        {
            if (!_configs.TryGetValue(name, out Config.Config config))
            {
                _configs[name] = config = new Config.Config(name);
            }
            return config;
        }

        private static void Call<T>(object plugin) where T : Attribute
        {
            foreach (MethodInfo method in plugin.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Where(m => m.GetCustomAttribute<T>() != null))
            {
                method.Invoke(plugin, null);
            }
        }
    }
}
