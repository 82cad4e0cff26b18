/*
 * Passes the mod's messages at info, warning or error level to the source handed to Init; until
 * Init runs the logger is null and any write throws.
 */
using BepInEx.Logging;

namespace KabutoMod
{
    // The mod's log, written through the plugin's logger (handed over in KabutoPlugin.Awake).
    public static class Log
    {
        static ManualLogSource logger;

        public static void Init(ManualLogSource source)
        {
            logger = source;
        }

        public static void Info(string message) => Write(LogLevel.Info, message);

        public static void Warning(string message) => Write(LogLevel.Warning, message);

        public static void Error(string message) => Write(LogLevel.Error, message);

        public static void ErrorAssetBundle(string asset, string bundle)
        {
            // Puts the asset and bundle names in one error line.
            Error($"failed to load asset {asset} from asset bundle {bundle}");
        }

        static void Write(LogLevel level, string message)
        {
            logger.Log(level, message);
        }
    }
}
