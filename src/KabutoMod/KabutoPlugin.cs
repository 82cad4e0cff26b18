using BepInEx;
using KabutoMod.Survivors.Kabuto;

namespace KabutoMod
{
    // The class the mod loader creates: hands over the logger and the config file, builds the
    // survivor and hands the content pack to the game.
    [BepInDependency(R2API.R2API.PluginGUID)]
    [BepInDependency(KizunaMod.Kizuna.PluginGUID)]
    [BepInPlugin(GUID, NAME, VERSION)]
    public class KabutoPlugin : BaseUnityPlugin
    {
        public const string GUID = "com.quanenia.KabutoMod";
        public const string NAME = "KabutoMod";
        public const string VERSION = "1.0.0";

        void Awake()
        {
            Log.Init(Logger);
            Modules.Config.MyConfig = Config;

            new KabutoSurvivor().Initialize();
            new Modules.ContentPacks().Initialize();
        }
    }
}
