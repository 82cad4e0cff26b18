// Stand-in for the game (RoR2): languages with their tokens, the current language and the English fallback.
using System.Collections.Generic;

namespace RoR2
{
    public class Language
    {
        static readonly Dictionary<string, Language> languagesByName = new Dictionary<string, Language>();
        static Language current;

        static Language()
        {
            // The languages here come from this fixed list, and their strings come only from
            // SetStringByToken. The game loads both from its language folders at startup.
            foreach (string name in new[] { "en", "es-419", "es-ES", "de", "FR", "IT", "ja", "ko", "pt-BR", "RU", "tr", "zh-CN" })
                GetOrCreateLanguage(name);
        }

        public readonly string name;
        readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        Language(string name)
        {
            this.name = name;
        }

        public static Language english => GetOrCreateLanguage("en");
        public static Language currentLanguage => current ?? english;
        public static string currentLanguageName => currentLanguage.name;

        public static Language FindLanguageByName(string languageName)
        {
            return languageName != null && languagesByName.TryGetValue(languageName, out Language language) ? language : null;
        }

        public static Language GetOrCreateLanguage(string languageName)
        {
            Language language = FindLanguageByName(languageName);
            if (language == null) languagesByName[languageName] = language = new Language(languageName);
            return language;
        }

        public static void SetCurrentLanguage(string languageName)
        {
            current = GetOrCreateLanguage(languageName);
        }

        public void SetStringByToken(string token, string localizedString)
        {
            strings[token] = localizedString;
        }

        public bool TokenIsRegistered(string token) => token != null && strings.ContainsKey(token);

        /// <summary>This language's text for the token, else English's, else the token itself.</summary>
        public string GetLocalizedStringByToken(string token)
        {
            if (token == null) return "";
            if (strings.TryGetValue(token, out string text)) return text;
            if (this != english && english.strings.TryGetValue(token, out text)) return text;
            return token;
        }

        public static string GetString(string token) => currentLanguage.GetLocalizedStringByToken(token);

        public static string GetString(string token, string language) => GetOrCreateLanguage(language).GetLocalizedStringByToken(token);
    }
}
