using BepInEx.Configuration;

namespace KabutoMod.Modules
{
    // The mod's settings, bound in the plugin's config file.
    public static class Config
    {
        public static ConfigFile MyConfig;

        public static ConfigEntry<T> BindAndOptions<T>(string section, string name, T defaultValue, string description = "")
        {
            return MyConfig.Bind(section, name, defaultValue, description);
        }

        // A key as the HUD shows it: "LeftShift + X" reads "Shift+X" when compact, "Shift + X"
        // otherwise; digits, mouse buttons and keypad keys get their short names.
        public static string KeyLabel(string key, bool compact)
        {
            if (string.IsNullOrEmpty(key)) return "";
            string[] parts = key.Split('+');
            for (int i = 0; i < parts.Length; i++) parts[i] = ShortName(parts[i].Trim());
            return string.Join(compact ? "+" : " + ", parts);
        }

        static string ShortName(string key)
        {
            if (key.StartsWith("Left") || key.StartsWith("Right"))
            {
                string side = key.StartsWith("Left") ? key.Substring(4) : key.Substring(5);
                if (side == "Shift" || side == "Alt") return side;
                if (side == "Control") return "Ctrl";
                if (side == "Command" || side == "Apple") return "Cmd";
            }
            if (key.StartsWith("Alpha") && key.Length == 6) return key.Substring(5);
            if (key.StartsWith("Keypad")) return "Num" + key.Substring(6);
            // Mouse0 is the left button, shown as M1 like the game's own bindings.
            if (key.StartsWith("Mouse") && int.TryParse(key.Substring(5), out int button)) return "M" + (button + 1);
            return key;
        }
    }
}
