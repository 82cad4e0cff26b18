// Stand-in for the Unity engine: AssetBundle, read from the stand-in's plain text bundle file.
//
// The bundle file (plain text; blank lines and lines starting with '#' are skipped; tokens are split
// on spaces, and a "double quoted" part of a token keeps its spaces):
//   <UnityType> <name> [key=value ...]     one asset. UnityType is GameObject, Material, Texture2D, Texture,
//                                         Sprite, Mesh, Shader, RuntimeAnimatorController or any other
//                                         UnityEngine.Object type, by simple or full name.
//   Indented lines below an asset belong to it:
//   for a GameObject (a prefab, kept out of the world with Engine.MarkAsset):
//     child <name> [parent=<childName>] [<ComponentType> ...]   a child, under the root unless a parent is named
//     component <TypeName> [on=<childName>] [field=value ...]   a component on the root (or on that child),
//                                                               added unless the object already has one
//   for a RuntimeAnimatorController:
//     layer <name> [<state>[=<clipSeconds>] ...]   a layer with its states (a state given seconds has a clip)
//     parameter <name> [<type>]                    (the type is not kept)
//   Keys on a Material line: shader=<name>; any other key is a property set to a number (float), a comma
//   list of 3-4 numbers (color) or otherwise the name of a texture asset of the bundle.
//   Keys on a Texture2D/Sprite line: width=<n> height=<n> (default 4 by 4).
// Component types are found by full or simple name across the loaded assemblies. A field or writable
// property value: a comma list of child names fills a string[], Transform[], GameObject[] or component array,
// or an array of structs/classes (each gets the name in its string field and the child in its Transform,
// GameObject or component field); a child name fills a Transform, GameObject or component field; the
// name(s) of assets of the bundle fill other Object fields or arrays (Material[], a controller...); "x,y,z"
// fills a Vector2/3 or Color; numbers, bools, enums and strings are read as such. The root's own name
// counts as a child name.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        class Entry
        {
            public Type type;
            public string name;
            public List<string> tokens;
            public List<List<string>> lines = new List<List<string>>();
            public Object built;
        }

        readonly List<Entry> entries = new List<Entry>();
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

        /// <summary>The bundle in that file, or null when there is no such file.</summary>
        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path)) return null;
            var bundle = new AssetBundle { name = Path.GetFileName(path) };
            foreach (string raw in File.ReadAllLines(path))
            {
                string text = raw.Trim();
                if (text.Length == 0 || text.StartsWith("#")) continue;
                List<string> tokens = Tokens(text);
                if (char.IsWhiteSpace(raw[0]) && bundle.entries.Count > 0)
                    bundle.entries[bundle.entries.Count - 1].lines.Add(tokens);
                else if (tokens.Count >= 2 && Find(tokens[0], typeof(Object)) is Type type)
                    bundle.entries.Add(new Entry { type = type, name = tokens[1], tokens = tokens });
                else
                    Debug.LogWarning($"{bundle.name}: unknown asset line '{text}'");
            }
            return bundle;
        }

        public T LoadAsset<T>(string name) where T : Object => (T)LoadAsset(name, typeof(T));

        /// <summary>The asset of that name and type (the same object on every load), or null.</summary>
        public Object LoadAsset(string name, Type type)
        {
            foreach (Entry e in entries)
                if (Same(e.name, name) && type.IsAssignableFrom(e.type)) return Build(e);
            foreach (Entry e in entries)   // a sprite's texture
                if (Same(e.name, name) && e.type == typeof(Sprite) && type.IsAssignableFrom(typeof(Texture2D))) return ((Sprite)Build(e)).texture;
            return null;
        }

        static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        static List<string> Tokens(string line)
        {
            var list = new List<string>();
            var token = new StringBuilder();
            bool quoted = false, any = false;
            foreach (char c in line)
            {
                if (c == '"') { quoted = !quoted; any = true; }
                else if (char.IsWhiteSpace(c) && !quoted) { if (any) list.Add(token.ToString()); token.Clear(); any = false; }
                else { token.Append(c); any = true; }
            }
            if (any) list.Add(token.ToString());
            return list;
        }

        static Dictionary<string, string> Keys(IEnumerable<string> tokens)
        {
            var keys = new Dictionary<string, string>();
            foreach (string t in tokens)
            {
                int eq = t.IndexOf('=');
                if (eq > 0) keys[t.Substring(0, eq)] = t.Substring(eq + 1);
            }
            return keys;
        }

        /// <summary>A type deriving from the given base, by full or simple name, across loaded assemblies.</summary>
        internal static Type Find(string name, Type baseType)
        {
            string key = baseType.Name + ":" + name;
            if (types.TryGetValue(key, out Type found)) return found;
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] all;
                try { all = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException e) { all = e.Types.Where(t => t != null).ToArray(); }
                foreach (Type t in all)
                    if ((t.FullName == name || t.Name == name) && baseType.IsAssignableFrom(t) && (found == null || t.FullName == name))
                        found = t;
            }
            if (found != null) types[key] = found;
            return found;
        }

        Object Build(Entry e)
        {
            if (e.built) return e.built;
            Dictionary<string, string> keys = Keys(e.tokens.Skip(2));
            int Size(string key) => keys.TryGetValue(key, out string v) ? int.Parse(v, CultureInfo.InvariantCulture) : 4;
            if (e.type == typeof(GameObject)) e.built = Prefab(e);
            else if (e.type == typeof(Material)) e.built = MakeMaterial(e, keys);
            else if (e.type == typeof(Texture2D) || e.type == typeof(Texture)) e.built = new Texture2D(Size("width"), Size("height")) { name = e.name };
            else if (e.type == typeof(Sprite))
                e.built = new Sprite { name = e.name, texture = new Texture2D(Size("width"), Size("height")) { name = e.name } };
            else if (e.type == typeof(Shader)) e.built = Shader.Find(e.name);
            else if (e.type == typeof(RuntimeAnimatorController)) e.built = Controller(e);
            else
            {
                e.built = typeof(ScriptableObject).IsAssignableFrom(e.type) ? ScriptableObject.CreateInstance(e.type) : (Object)Activator.CreateInstance(e.type);
                e.built.name = e.name;
            }
            return e.built;
        }

        Material MakeMaterial(Entry e, Dictionary<string, string> keys)
        {
            var material = new Material(Shader.Find(keys.TryGetValue("shader", out string shader) ? shader : "Standard")) { name = e.name };
            foreach (var pair in keys)
            {
                if (pair.Key == "shader") continue;
                float[] numbers = Numbers(pair.Value);
                if (numbers != null && numbers.Length == 1) material.SetFloat(pair.Key, numbers[0]);
                else if (numbers != null && numbers.Length >= 3) material.SetColor(pair.Key, new Color(numbers[0], numbers[1], numbers[2], numbers.Length > 3 ? numbers[3] : 1f));
                else material.SetTexture(pair.Key, LoadAsset<Texture>(pair.Value));
            }
            return material;
        }

        static RuntimeAnimatorController Controller(Entry e)
        {
            var controller = new RuntimeAnimatorController { name = e.name };
            foreach (List<string> line in e.lines)
            {
                if (line[0] == "layer" && line.Count > 1)
                {
                    var layer = new RuntimeAnimatorController.Layer { name = line[1] };
                    foreach (string state in line.Skip(2))
                    {
                        int eq = state.IndexOf('=');
                        if (eq < 0) layer.states[state] = 0f;
                        else layer.states[state.Substring(0, eq)] = float.Parse(state.Substring(eq + 1), CultureInfo.InvariantCulture);
                    }
                    controller.layers.Add(layer);
                }
                else if (line[0] == "parameter" && line.Count > 1)
                    controller.parameters.Add(new AnimatorControllerParameter { name = line[1] });
            }
            return controller;
        }

        GameObject Prefab(Entry e)
        {
            var root = new GameObject(e.name);
            Engine.MarkAsset(root);
            var children = new Dictionary<string, Transform> { [e.name] = root.transform };
            List<List<string>> childLines = e.lines.Where(l => l[0] == "child" && l.Count > 1).ToList();
            foreach (List<string> line in childLines)
                children[line[1]] = new GameObject(line[1]).transform;
            foreach (List<string> line in childLines)
                children[line[1]].SetParent(Keys(line.Skip(2)).TryGetValue("parent", out string parent) ? children[parent] : root.transform, false);
            foreach (List<string> line in childLines)
                foreach (string typeName in line.Skip(2).Where(t => !t.Contains("=")))
                    Add(children[line[1]].gameObject, typeName);
            foreach (List<string> line in e.lines.Where(l => l[0] == "component" && l.Count > 1))
            {
                Dictionary<string, string> keys = Keys(line.Skip(2));
                GameObject target = keys.TryGetValue("on", out string on) ? children[on].gameObject : root;
                Component component = Add(target, line[1]);
                if (!component) continue;
                foreach (var pair in keys)
                    if (pair.Key != "on") Set(component, pair.Key, pair.Value, children);
            }
            return root;
        }

        static Component Add(GameObject target, string typeName)
        {
            Type type = Find(typeName, typeof(Component));
            if (type == null)
            {
                Debug.LogWarning($"bundle: no component type '{typeName}'");
                return null;
            }
            Component existing = target.GetComponent(type);
            return existing ? existing : target.AddComponent(type);
        }

        void Set(Component target, string key, string value, Dictionary<string, Transform> children)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                if (t.GetField(key, flags) is FieldInfo field)
                {
                    field.SetValue(target, Value(field.FieldType, value, children));
                    return;
                }
                if (t.GetProperty(key, flags) is PropertyInfo property && property.CanWrite)
                {
                    property.SetValue(target, Value(property.PropertyType, value, children));
                    return;
                }
            }
            Debug.LogWarning($"bundle: {target.GetType().Name} has no field '{key}'");
        }

        static float[] Numbers(string value)
        {
            var numbers = new List<float>();
            foreach (string part in value.Split(','))
            {
                if (!float.TryParse(part, NumberStyles.Float, CultureInfo.InvariantCulture, out float n)) return null;
                numbers.Add(n);
            }
            return numbers.ToArray();
        }

        object Value(Type type, string value, Dictionary<string, Transform> children)
        {
            Transform Child(string name) => children.TryGetValue(name, out Transform t) ? t : null;
            if (type == typeof(string)) return value;
            if (type.IsEnum) return Enum.Parse(type, value, true);
            if (type == typeof(bool)) return bool.Parse(value);
            if (type.IsPrimitive) return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            if (type == typeof(Vector3) || type == typeof(Vector2) || type == typeof(Color))
            {
                float[] n = Numbers(value);
                if (type == typeof(Vector2)) return new Vector2(n[0], n[1]);
                if (type == typeof(Vector3)) return new Vector3(n[0], n[1], n[2]);
                return new Color(n[0], n[1], n[2], n.Length > 3 ? n[3] : 1f);
            }
            if (type.IsArray)
            {
                string[] names = value.Length == 0 ? new string[0] : value.Split(',');
                Array array = Array.CreateInstance(type.GetElementType(), names.Length);
                for (int i = 0; i < names.Length; i++) array.SetValue(Value(type.GetElementType(), names[i], children), i);
                return array;
            }
            if (type == typeof(Transform)) return Child(value);
            if (type == typeof(GameObject)) return Child(value) ? Child(value).gameObject : null;
            if (typeof(Component).IsAssignableFrom(type)) return Child(value) ? Child(value).GetComponent(type) : null;
            if (typeof(Object).IsAssignableFrom(type)) return LoadAsset(value, type);
            // A struct or class holding a name and the child of that name.
            object item = Activator.CreateInstance(type);
            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (field.FieldType == typeof(string)) field.SetValue(item, value);
                else if (field.FieldType == typeof(Transform) || field.FieldType == typeof(GameObject) || typeof(Component).IsAssignableFrom(field.FieldType))
                    field.SetValue(item, Value(field.FieldType, value, children));
            }
            return item;
        }
    }
}
