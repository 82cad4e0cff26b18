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

        /// <summary>Stand-in entry: loads every [BepInPlugin] class of the assemblies.</summary>
        public static void Start(params Assembly[] assemblies)
        {
            // Only the given assemblies are scanned and plugins start in type order; BepInEx's own
            // chainloader scans the plugins folder and orders plugins by their declared
            // dependencies.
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
                log.LogInfo($"Loading [{metadata.Name} {metadata.Version}]");
                var info = new PluginInfo();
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
    }
}
