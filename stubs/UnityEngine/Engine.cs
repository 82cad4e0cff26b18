// Stand-in for the Unity engine: the stand-in-only loop entry Engine (frames, lifecycle calls, destroys, copies), not Unity's API.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace UnityEngine
{
    public static class Engine
    {
        // Length of one frame (Step) in unscaled seconds.
        public static float frameTime = 1f / 60f;

        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Component> components = new List<Component>();
        static readonly List<KeyValuePair<Object, double>> pendingDestroys = new List<KeyValuePair<Object, double>>();
        static readonly Dictionary<Type, List<Object>> findCache = new Dictionary<Type, List<Object>>();
        static readonly Dictionary<Type, Dictionary<string, MethodInfo[]>> methodCache = new Dictionary<Type, Dictionary<string, MethodInfo[]>>();
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<Type, bool> structCache = new Dictionary<Type, bool>();
        static int version, cacheVersion = -1, suspend;

        // ---- The loop ----

        // One frame: fixed steps as time accumulates (FixedUpdate, then Physics.Simulate), Start for
        // those not started, Update, LateUpdate, then the destroys that are due.
        public static void Step()
        {
            Time.frameCount++;
            Time.unscaledFrameDelta = frameTime;
            Time.unscaledNow += frameTime;
            Time.frameDelta = frameTime * Time.timeScale;
            Time.timeNow += Time.frameDelta;
            StartPending();
            // Every fixed step owed by the accumulated scaled time runs in this frame with no
            // upper bound, whereas Unity caps how much time one frame may add through
            // Time.maximumDeltaTime.
            while (Time.fixedDeltaTime > 0f && Time.fixedNow + Time.fixedDeltaTime <= Time.timeNow + 1e-6)
            {
                Time.fixedNow += Time.fixedDeltaTime;
                Time.inFixedStep = true;
                try
                {
                    Run("FixedUpdate");
                    Physics.Simulate(Time.fixedDeltaTime);
                }
                finally
                {
                    Time.inFixedStep = false;
                }
                StartPending();
            }
            Run("Update");
            Run("LateUpdate");
            RunDestroys();
            components.RemoveAll(c => c.destroyed);
            objects.RemoveAll(g => g.destroyed);
        }

        // Runs frames until that many (unscaled) seconds have passed.
        public static void Advance(float seconds)
        {
            double end = Time.unscaledNow + seconds - 1e-6;
            while (Time.unscaledNow < end)
            {
                Step();
            }
        }

        // Takes a root out of the world: a prefab/asset whose components get no lifecycle calls.
        public static void MarkAsset(GameObject root)
        {
            root.asset = true;
            Changed();
            Refresh(root);
        }

        // A deep copy kept out of the world (no lifecycle call runs).
        public static Object InstantiateAsset(Object original)
        {
            return Copy(original, true, null, false, null, null);
        }

        static void StartPending()
        {
            foreach (var c in components.ToArray())
            {
                if (c.enabledState && !c.started && !c.destroyed)
                {
                    c.started = true;
                    Invoke(c, "Start");
                }
            }
        }

        static void Run(string method)
        {
            foreach (var c in components.ToArray())
            {
                if (c.enabledState && c.started && !c.destroyed)
                {
                    Invoke(c, method);
                }
            }
        }

        // ---- Registration and lifecycle ----

        internal static void Register(GameObject go)
        {
            objects.Add(go);
            Changed();
        }

        internal static void Register(Component c)
        {
            components.Add(c);
            Changed();
        }

        internal static void Changed()
        {
            version++;
        }

        internal static void Refresh(GameObject go)
        {
            if (suspend > 0 || go.destroyed)
            {
                return;
            }
            foreach (var c in go.components.ToArray())
            {
                RefreshComponent(c);
            }
            foreach (var child in go.transform.children.ToArray())
            {
                Refresh(child.gameObject);
            }
        }

        // Brings one component to the state its object asks for: Awake once the object is live and
        // active, then OnEnable/OnDisable as its enabled flag and the object's activation say.
        internal static void Refresh(Component c)
        {
            if (suspend == 0)
            {
                RefreshComponent(c);
            }
        }

        static void RefreshComponent(Component c)
        {
            if (c.destroyed)
            {
                return;
            }
            var go = c.gameObject;
            bool on = !go.dying && go.IsLive && go.activeInHierarchy;
            if (on && !c.awoken)
            {
                c.awoken = true;
                Invoke(c, "Awake");
                if (c.destroyed)
                {
                    return;
                }
                on = !go.dying && go.IsLive && go.activeInHierarchy;
            }
            bool enable = on && c.LifecycleEnabled;
            if (enable && !c.enabledState)
            {
                c.enabledState = true;
                Invoke(c, "OnEnable");
            }
            else if (!enable && c.enabledState)
            {
                c.enabledState = false;
                Invoke(c, "OnDisable");
            }
        }

        // Calls the named method (any access, found on the type or its bases) with no argument or
        // with the one given; false when the target has no such method.
        internal static bool Invoke(object target, string name, object arg = null)
        {
            var type = target.GetType();
            if (!methodCache.TryGetValue(type, out var byName))
            {
                methodCache[type] = byName = new Dictionary<string, MethodInfo[]>();
            }
            if (!byName.TryGetValue(name, out var found))
            {
                var list = new List<MethodInfo>();
                for (var t = type; t != null && list.Count == 0; t = t.BaseType)
                {
                    foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name == name && m.GetParameters().Length <= 1 && !m.ContainsGenericParameters)
                        {
                            list.Add(m);
                        }
                    }
                }
                byName[name] = found = list.ToArray();
            }
            MethodInfo pick = null;
            foreach (var m in found)
            {
                var ps = m.GetParameters();
                if (ps.Length == 1 && (arg == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(arg)))
                {
                    pick = m;
                    break;
                }
                if (ps.Length == 0 && pick == null)
                {
                    pick = m;
                }
            }
            if (pick == null)
            {
                return false;
            }
            try
            {
                pick.Invoke(target, pick.GetParameters().Length == 1 ? new[] { arg } : null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            return true;
        }

        // Every live object of that type (a GameObject or component on an active, live object).
        internal static List<Object> FindLive(Type type)
        {
            if (cacheVersion != version)
            {
                findCache.Clear();
                cacheVersion = version;
            }
            if (!findCache.TryGetValue(type, out var list))
            {
                list = new List<Object>();
                if (type.IsAssignableFrom(typeof(GameObject)))
                {
                    foreach (var go in objects)
                    {
                        if (go.IsLive && !go.dying && go.activeInHierarchy)
                        {
                            list.Add(go);
                        }
                    }
                }
                foreach (var c in components)
                {
                    if (!c.destroyed && type.IsInstanceOfType(c) && c.gameObject.IsLive && !c.gameObject.dying && c.gameObject.activeInHierarchy)
                    {
                        list.Add(c);
                    }
                }
                findCache[type] = list;
            }
            return list;
        }

        // ---- Destroying ----

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            pendingDestroys.Add(new KeyValuePair<Object, double>(obj, Time.timeNow + Math.Max(0f, delay)));
        }

        static void RunDestroys()
        {
            for (int pass = 0; pass < 10; pass++)
            {
                var due = new List<Object>();
                pendingDestroys.RemoveAll(p =>
                {
                    if (p.Value <= Time.timeNow + 1e-6)
                    {
                        due.Add(p.Key);
                        return true;
                    }
                    return false;
                });
                if (due.Count == 0)
                {
                    return;
                }
                foreach (var obj in due)
                {
                    DestroyNow(obj);
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                DestroyGameObject(go);
            }
            else if (obj is Transform t)
            {
                Debug.LogError("Destroying the Transform of " + t.name + " is not allowed; destroy the GameObject");
            }
            else if (obj is Component c)
            {
                if (c.enabledState)
                {
                    c.enabledState = false;
                    Invoke(c, "OnDisable");
                }
                if (c.awoken)
                {
                    Invoke(c, "OnDestroy");
                }
                c.destroyed = true;
                c.gameObject.components.Remove(c);
                Changed();
            }
            else
            {
                obj.destroyed = true;
            }
        }

        static void DestroyGameObject(GameObject root)
        {
            if (root.dying)
            {
                return;
            }
            var all = new List<GameObject>();
            Gather(root, all);
            foreach (var go in all)
            {
                go.dying = true;
            }
            Changed();
            foreach (var go in all)
            {
                foreach (var c in go.components.ToArray())
                {
                    if (c.enabledState)
                    {
                        c.enabledState = false;
                        Invoke(c, "OnDisable");
                    }
                }
            }
            foreach (var go in all)
            {
                foreach (var c in go.components.ToArray())
                {
                    if (c.awoken)
                    {
                        Invoke(c, "OnDestroy");
                    }
                }
            }
            foreach (var go in all)
            {
                foreach (var c in go.components)
                {
                    c.destroyed = true;
                }
                go.destroyed = true;
            }
            root.transform.parentTransform?.children.Remove(root.transform);
            Changed();
        }

        static void Gather(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (var child in go.transform.children)
            {
                Gather(child.gameObject, into);
            }
        }

        // ---- Copying (Object.Instantiate, Engine.InstantiateAsset) ----

        sealed class RefComparer : IEqualityComparer<object>
        {
            public new bool Equals(object a, object b) => ReferenceEquals(a, b);
            public int GetHashCode(object o) => RuntimeHelpers.GetHashCode(o);
        }

        internal static Object Copy(Object original, bool asAsset, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (!original)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            var map = new Dictionary<object, object>(new RefComparer());
            var source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                var plain = original.CloneShallow();
                plain.name = original.name + "(Clone)";
                CopyFields(original, plain, map);
                return plain;
            }
            GameObject root;
            suspend++;
            try
            {
                root = CloneTree(source, map);
                var pairs = new List<KeyValuePair<object, object>>(map);
                foreach (var pair in pairs)
                {
                    if (pair.Key is Component from && !(pair.Key is Transform))
                    {
                        CopyFields(from, pair.Value, map);
                    }
                    else if (pair.Key is RectTransform rt)
                    {
                        CopyFields(rt, pair.Value, map);
                    }
                }
                root.name = source.name + "(Clone)";
                root.asset = asAsset;
                var t = root.transform;
                var st = source.transform;
                if (pos.HasValue)
                {
                    parent?.AddChildRaw(t);
                    t.position = pos.Value;
                    t.rotation = rot.Value;
                }
                else if (parent != null && !worldStays)
                {
                    parent.AddChildRaw(t);
                }
                else
                {
                    parent?.AddChildRaw(t);
                    t.position = st.position;
                    t.rotation = st.rotation;
                }
            }
            finally
            {
                suspend--;
            }
            Changed();
            Refresh(root);
            return (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name);
            if (src.transform is RectTransform)
            {
                go.AddComponent<RectTransform>();
            }
            go.active = src.active;
            go.layer = src.layer;
            go.tag = src.tag;
            go.transform.CopyLocal(src.transform);
            map[src] = go;
            map[src.transform] = go.transform;
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed)
                {
                    continue;
                }
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                if (c is Behaviour b)
                {
                    ((Behaviour)copy).enabledFlag = b.enabledFlag;
                }
                go.Attach(copy);
                Register(copy);
                map[c] = copy;
            }
            foreach (var child in src.transform.children)
            {
                go.transform.AddChildRaw(CloneTree(child.gameObject, map).transform);
            }
            return go;
        }

        // The instance fields declared below the engine's own base classes.
        static FieldInfo[] Fields(Type type)
        {
            if (!fieldCache.TryGetValue(type, out var fields))
            {
                var list = new List<FieldInfo>();
                for (var t = type; t != null && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour)
                    && t != typeof(MonoBehaviour) && t != typeof(Transform) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
                {
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (!f.FieldType.IsPointer)
                        {
                            list.Add(f);
                        }
                    }
                }
                fieldCache[type] = fields = list.ToArray();
            }
            return fields;
        }

        /// <summary>
        /// Every instance field is copied, private and [NonSerialized] ones included, while Unity's
        /// Instantiate copies only serialized fields and leaves the others as the copy's
        /// construction set them.
        /// </summary>
        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            foreach (var f in Fields(from.GetType()))
            {
                var value = f.GetValue(from);
                // As in Unity, a plain class that is not [Serializable] is not copied: the copy
                // keeps the one its own construction gave it.
                if (value != null && Remap(value, map) == value && !(value is Object) && value.GetType().IsClass
                    && !(value is string || value is Delegate || value is Type || value is MemberInfo))
                {
                    continue;
                }
                f.SetValue(to, Remap(value, map));
            }
        }

        // A field value for the copy: objects of the copied hierarchy become their copies, arrays,
        // lists and [Serializable] plain classes are copied, structs get their fields remapped.
        static object Remap(object v, Dictionary<object, object> map)
        {
            if (v == null)
            {
                return null;
            }
            if (v is Object uo)
            {
                return map.TryGetValue(uo, out var mapped) ? mapped : uo;
            }
            var t = v.GetType();
            // Delegates, Type and MemberInfo values pass through unchanged, so the copy shares
            // them with the original; Unity does not serialize these values.
            if (t.IsPrimitive || t.IsEnum || v is string || v is Delegate || v is Type || v is MemberInfo)
            {
                return v;
            }
            if (t.IsValueType)
            {
                if (NeedsRemap(t))
                {
                    foreach (var f in Fields(t))
                    {
                        f.SetValue(v, Remap(f.GetValue(v), map));
                    }
                }
                return v;
            }
            if (map.TryGetValue(v, out var done))
            {
                return done;
            }
            if (v is Array arr)
            {
                var copy = (Array)arr.Clone();
                map[v] = copy;
                var et = t.GetElementType();
                // Arrays of more than one dimension are cloned without remapping their elements;
                // Unity does not serialize such arrays at all.
                if (arr.Rank == 1 && !(et.IsPrimitive || et.IsEnum || et == typeof(string)) && (!et.IsValueType || NeedsRemap(et)))
                {
                    for (int i = 0; i < arr.Length; i++)
                    {
                        copy.SetValue(Remap(arr.GetValue(i), map), i);
                    }
                }
                return copy;
            }
            if (t.IsGenericType)
            {
                var def = t.GetGenericTypeDefinition();
                if (def == typeof(List<>))
                {
                    var list = (IList)Activator.CreateInstance(t);
                    map[v] = list;
                    foreach (var item in (IList)v)
                    {
                        list.Add(Remap(item, map));
                    }
                    return list;
                }
                // Dictionaries and hash sets get a new collection with the same entries, and their
                // items are not remapped; Unity does not serialize either type, so its copies keep
                // whatever their construction gave them.
                if (def == typeof(Dictionary<,>) || def == typeof(HashSet<>))
                {
                    var copy = Activator.CreateInstance(t, v);
                    map[v] = copy;
                    return copy;
                }
            }
            if (t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly
                && !(t.Namespace ?? "").StartsWith("System"))
            {
                // The map makes every reference to one plain object share a single copy and lets
                // cycles end. Unity serializes such objects inline, so shared references become
                // separate copies there unless [SerializeReference] is used.
                var copy = FormatterServices.GetUninitializedObject(t);
                map[v] = copy;
                CopyFields(v, copy, map);
                return copy;
            }
            return v;
        }

        static bool NeedsRemap(Type t)
        {
            if (t.IsPrimitive || t.IsEnum)
            {
                return false;
            }
            if (!structCache.TryGetValue(t, out bool needs))
            {
                structCache[t] = false;
                foreach (var f in Fields(t))
                {
                    var ft = f.FieldType;
                    if (!ft.IsValueType ? ft != typeof(string) : NeedsRemap(ft))
                    {
                        needs = true;
                        break;
                    }
                }
                structCache[t] = needs;
            }
            return needs;
        }
    }
}
