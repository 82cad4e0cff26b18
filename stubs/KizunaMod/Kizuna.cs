// Stand-in for the bonds library KizunaMod: signals, characters, partners, threads, shared prefabs, places and states.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using RoR2;
using UnityEngine;

namespace KizunaMod
{
    public static class Kizuna
    {
        // What the characters' plugins name in their [BepInDependency].
        public const string PluginGUID = "com.quanenia.KizunaMod";

        // The maker's prefix that every character's body name starts with.
        private const string prefix = "Quanenia";

        // What one character's mod tells the others: who did it, to whom, and where.
        public class Signal
        {
            public string name;
            public CharacterBody source;
            public CharacterBody other;
            public Vector3 point;
        }

        private static readonly Dictionary<string, List<Action<Signal>>> handlers = new Dictionary<string, List<Action<Signal>>>();
        private static readonly Dictionary<string, GameObject> shared = new Dictionary<string, GameObject>();
        private static readonly ConditionalWeakTable<CharacterBody, Dictionary<string, List<Vector3>>> places =
            new ConditionalWeakTable<CharacterBody, Dictionary<string, List<Vector3>>>();
        private static readonly ConditionalWeakTable<CharacterBody, HashSet<string>> states =
            new ConditionalWeakTable<CharacterBody, HashSet<string>>();

        // ---- signals

        public static void On(string name, Action<Signal> handler)
        {
            if (string.IsNullOrEmpty(name) || handler == null) return;
            if (!handlers.TryGetValue(name, out List<Action<Signal>> list))
                handlers[name] = list = new List<Action<Signal>>();
            list.Add(handler);
        }

        // Sent by a character's mod when its move happens; every handler of that name is called.
        // Returns how many handlers ran.
        public static int Send(string name, CharacterBody source, CharacterBody other, Vector3 point)
        {
            if (name == null || !handlers.TryGetValue(name, out List<Action<Signal>> list)) return 0;
            var signal = new Signal { name = name, source = source, other = other, point = point };
            int ran = 0;
            foreach (Action<Signal> handler in list.ToArray())
            {
                // One mod's failing handler must not keep the signal from the others.
                try
                {
                    handler(signal);
                    ran++;
                }
                catch (Exception e)
                {
                    Debug.LogError("[Kizuna] " + name + ": " + e);
                }
            }
            return ran;
        }

        // ---- characters

        // The character a body prefab (or a live body) stands for: its survivor body's name
        // without the maker's prefix; null when it is no registered survivor's body.
        internal static string CharacterOf(GameObject bodyPrefab)
        {
            if (!bodyPrefab) return null;
            foreach (SurvivorDef survivor in SurvivorCatalog.allSurvivorDefs)
                if (survivor && survivor.bodyPrefab == bodyPrefab) return NameOf(survivor.bodyPrefab.name);
            return null;
        }

        public static string CharacterOf(CharacterBody body)
        {
            if (!body || body.bodyIndex == BodyIndex.None) return null;
            return CharacterOf(BodyCatalog.GetBodyPrefab(body.bodyIndex));
        }

        internal static string NameOf(string bodyName)
        {
            if (bodyName == null) return null;
            return bodyName.StartsWith(prefix) && bodyName.Length > prefix.Length ? bodyName.Substring(prefix.Length) : bodyName;
        }

        public static bool Is(CharacterBody body, string character)
        {
            return character != null && CharacterOf(body) == character;
        }

        // A person: a master of some character who is nobody's summon (its body may be dead).
        public static bool IsPerson(CharacterMaster master)
        {
            if (!master || CharacterOf(master.bodyPrefab) == null) return false;
            return !(master.minionOwnership && master.minionOwnership.ownerMaster);
        }

        internal static bool IsPerson(CharacterBody body)
        {
            return body && IsPerson(body.master);
        }

        // The registered master whose body is that character's survivor body; null if none.
        public static GameObject OwnMasterPrefab(string character)
        {
            GameObject body = null;
            foreach (SurvivorDef survivor in SurvivorCatalog.allSurvivorDefs)
                if (survivor && survivor.bodyPrefab && NameOf(survivor.bodyPrefab.name) == character)
                {
                    body = survivor.bodyPrefab;
                    break;
                }
            if (!body) return null;
            foreach (CharacterMaster master in MasterCatalog.allMasters)
                if (master && master.bodyPrefab == body) return master.gameObject;
            return null;
        }

        // ---- partners

        internal static TeamIndex TeamOf(CharacterBody body)
        {
            return body && body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.None;
        }

        // The living bodies of that character on the body's team, the body itself left out.
        public static List<CharacterBody> Partners(CharacterBody body, string character)
        {
            var found = new List<CharacterBody>();
            if (!body || character == null) return found;
            TeamIndex team = TeamOf(body);
            foreach (CharacterBody other in CharacterBody.readOnlyInstancesList)
                if (other && other != body && TeamOf(other) == team && KizunaKit.Alive(other) && Is(other, character))
                    found.Add(other);
            return found;
        }

        // The bond shown between two partners, drawn if a thread prefab is shared.
        public static void Thread(CharacterBody a, CharacterBody b)
        {
            if (!a || !b) return;
            GameObject line = Shared("Kizuna.Thread");
            if (line)
                EffectManager.SpawnEffect(line, new EffectData { origin = a.corePosition, start = b.corePosition }, true);
        }

        // ---- shared prefabs

        public static void Share(string name, GameObject prefab)
        {
            if (name == null) return;
            if (prefab) shared[name] = prefab;
            else shared.Remove(name);
        }

        public static GameObject Shared(string name)
        {
            return name != null && shared.TryGetValue(name, out GameObject prefab) && prefab ? prefab : null;
        }

        // ---- places a character marks (kunai, mirrors, mists...)

        public static void MarkPlace(string name, CharacterBody body, Vector3 point)
        {
            if (name == null || !body) return;
            Dictionary<string, List<Vector3>> own = places.GetOrCreateValue(body);
            if (!own.TryGetValue(name, out List<Vector3> list)) own[name] = list = new List<Vector3>();
            list.Add(point);
        }

        public static List<Vector3> Places(string name, CharacterBody body)
        {
            if (name != null && body && places.TryGetValue(body, out Dictionary<string, List<Vector3>> own) &&
                own.TryGetValue(name, out List<Vector3> list))
                return new List<Vector3>(list);
            return new List<Vector3>();
        }

        // ---- states a character marks on a body (burning, ...)

        public static void SetState(string name, CharacterBody body, bool on)
        {
            if (name == null || !body) return;
            if (on) states.GetOrCreateValue(body).Add(name);
            else if (states.TryGetValue(body, out HashSet<string> set)) set.Remove(name);
        }

        public static bool Check(string name, CharacterBody body)
        {
            return name != null && body && states.TryGetValue(body, out HashSet<string> set) && set.Contains(name);
        }

        // ---- math

        // The vector laid flat and made unit length; the fallback when nothing is left of it.
        public static Vector3 Level(Vector3 vector, Vector3 fallback)
        {
            vector.y = 0f;
            return vector.sqrMagnitude > 1e-6f ? vector.normalized : fallback;
        }
    }
}
