// Stand-in for R2API's plugin identity: its GUID, which plugins name in [BepInDependency] (no plugin class here).
namespace R2API
{
    public static class R2API
    {
        public const string PluginGUID = "com.bepis.r2api";
    }
}
