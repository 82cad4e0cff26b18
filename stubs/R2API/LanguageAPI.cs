// Stand-in for R2API's LanguageAPI: adds tokens to the game's languages (plain C#).
using RoR2;

namespace R2API
{
    public static class LanguageAPI
    {
        public static void Add(string key, string value)
        {
            Language.english.SetStringByToken(key, value);
        }

        public static void Add(string key, string value, string language)
        {
            (string.IsNullOrEmpty(language) ? Language.english : Language.GetOrCreateLanguage(language)).SetStringByToken(key, value);
        }
    }
}
