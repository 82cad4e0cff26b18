using R2API;

namespace KabutoMod.Modules
{
    // The mod's display strings, registered through R2API's language store.
    public static class Language
    {
        public static void Add(string token, string text)
        {
            LanguageAPI.Add(token, text);
        }

        public static void Add(string token, string text, string language)
        {
            LanguageAPI.Add(token, text, language);
        }
    }
}
