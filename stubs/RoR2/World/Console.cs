// Stand-in for the game (RoR2): the console running [ConCommand] methods found by reflection, by name, with their arguments.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace RoR2
{
    [Flags]
    public enum ConVarFlags
    {
        None = 0,
        ExecuteOnServer = 1,
        SenderMustBeServer = 2,
        Cheat = 4,
        Engine = 8,
        Archive = 16
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class ConCommandAttribute : Attribute
    {
        public string commandName;
        public ConVarFlags flags;
        public string helpText = "";
    }

    public struct ConCommandArgs
    {
        public List<string> userArgs;
        public NetworkUser sender;
        public string commandName;

        public int Count => userArgs != null ? userArgs.Count : 0;
        public string this[int i] => userArgs[i];
    }

    public class Console : MonoBehaviour
    {
        public static Console instance { get; private set; }

        static Dictionary<string, (MethodInfo method, ConCommandAttribute attribute)> commands;

        private void Awake()
        {
            instance = this;
        }

        private void OnDestroy()
        {
            if (instance == this) instance = null;
        }

        // Every static method marked [ConCommand] in the game's assembly and those built against it, by its lower-case name.
        static void Collect()
        {
            commands = new Dictionary<string, (MethodInfo, ConCommandAttribute)>();
            Assembly game = typeof(Console).Assembly;
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic || (assembly != game && !assembly.GetReferencedAssemblies().Any(r => r.Name == game.GetName().Name))) continue;
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (Type type in types)
                    foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        IEnumerable<ConCommandAttribute> found;
                        try { found = method.GetCustomAttributes<ConCommandAttribute>(false); }
                        catch (Exception e) when (e is TypeLoadException || e is System.IO.FileNotFoundException) { continue; }
                        foreach (ConCommandAttribute attribute in found) commands[attribute.commandName.ToLowerInvariant()] = (method, attribute);
                    }
            }
        }

        /// <summary>Runs each ';'-separated command of the line: its name, then its arguments (quotes keep spaces).</summary>
        public void SubmitCmd(NetworkUser sender, string cmd, bool recordSubmit = false)
        {
            // recordSubmit is ignored here, unlike the game, which adds a recorded line to the
            // console history. A command's flags are never checked either: the game refuses Cheat
            // commands while cheats are off and sends ExecuteOnServer commands to the server, but
            // here every found command runs at once on this side for any sender. Console variables
            // are not looked up by name here as they are in the game; only [ConCommand] methods
            // can be run.
            foreach (string line in cmd.Split(';'))
            {
                List<string> words = Split(line);
                if (words.Count == 0) continue;
                string name = words[0].ToLowerInvariant();
                if (commands == null || !commands.ContainsKey(name)) Collect();
                if (!commands.TryGetValue(name, out var command))
                {
                    Debug.Log("Command \"" + words[0] + "\" not found.");
                    continue;
                }
                var args = new ConCommandArgs { userArgs = words.Skip(1).ToList(), sender = sender, commandName = name };
                command.method.Invoke(null, new object[] { args });
            }
        }

        static List<string> Split(string line)
        {
            var words = new List<string>();
            var word = new System.Text.StringBuilder();
            bool quoted = false, any = false;
            foreach (char c in line)
            {
                if (c == '"') { quoted = !quoted; any = true; continue; }
                if (char.IsWhiteSpace(c) && !quoted)
                {
                    if (any) words.Add(word.ToString());
                    word.Clear();
                    any = false;
                    continue;
                }
                word.Append(c);
                any = true;
            }
            if (any) words.Add(word.ToString());
            return words;
        }
    }
}
