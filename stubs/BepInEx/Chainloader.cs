// Stand-in for BepInEx.Bootstrap: the chainloader that finds the plugin classes in the given assemblies and starts them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        static readonly ManualLogSource log = Logging.Logger.CreateLogSource("BepInEx");

        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

        /// <summary>Stand-in entry: loads every [BepInPlugin] class of the assemblies, dependencies first.</summary>
        public static void Start(params Assembly[] assemblies)
        {
            var found = new Dictionary<string, Type>();
            foreach (var type in assemblies.SelectMany(a => a.GetTypes()))
            {
                var metadata = type.GetCustomAttribute<BepInPlugin>();
                if (metadata == null || type.IsAbstract || !typeof(BaseUnityPlugin).IsAssignableFrom(type))
                {
                    continue;
                }
                if (PluginInfos.TryGetValue(metadata.GUID, out var loaded) && loaded.Instance)
                {
                    log.LogWarning($"Skipping {metadata.Name}: already loaded");
                    continue;
                }
                found[metadata.GUID] = type;
            }

            var order = new List<Type>();
            var visiting = new HashSet<string>();
            foreach (string guid in found.Keys.OrderBy(g => g, StringComparer.Ordinal))
            {
                Visit(guid, found, order, visiting);
            }

            foreach (var type in order)
            {
                var metadata = type.GetCustomAttribute<BepInPlugin>();
                // A dependency fails only when it names a plugin class that did not load; a GUID with
                // no plugin class here is a library whose stand-in is simply referenced.
                var missing = type.GetCustomAttributes<BepInDependency>()
                    .Where(d => found.ContainsKey(d.DependencyGUID))
                    .Where(d => !PluginInfos.TryGetValue(d.DependencyGUID, out var dep) || !dep.Instance)
                    .Select(d => d.DependencyGUID).ToList();
                if (missing.Count > 0)
                {
                    log.LogError($"Could not load [{metadata.Name} {metadata.Version}]: missing dependencies {string.Join(", ", missing)}");
                    continue;
                }
                log.LogInfo($"Loading [{metadata.Name} {metadata.Version}]");
                var info = new PluginInfo { Metadata = metadata };
                PluginInfos[metadata.GUID] = info;
                try
                {
                    var host = new GameObject(metadata.Name);
                    UnityEngine.Object.DontDestroyOnLoad(host);
                    info.Instance = (BaseUnityPlugin)host.AddComponent(type);
                }
                catch (Exception e)
                {
                    PluginInfos.Remove(metadata.GUID);
                    log.LogError($"Error loading [{metadata.Name} {metadata.Version}]: {e}");
                }
            }
        }

        // Depth first: a plugin comes after the plugins it depends on (a cycle is broken where it closes).
        static void Visit(string guid, Dictionary<string, Type> found, List<Type> order, HashSet<string> visiting)
        {
            if (!found.TryGetValue(guid, out var type) || order.Contains(type) || !visiting.Add(guid))
            {
                return;
            }
            foreach (var dependency in type.GetCustomAttributes<BepInDependency>())
            {
                Visit(dependency.DependencyGUID, found, order, visiting);
            }
            order.Add(type);
        }
    }
}
