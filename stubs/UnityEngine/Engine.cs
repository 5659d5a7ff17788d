// Stand-in for the Unity player loop: the scene's objects, the behaviour lifecycle called by
// reflection, coroutines, Destroy at the end of the frame, Instantiate, SendMessage, and the reset
// that a domain reload does. The host (host/) and the tests drive it frame by frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>
        /// In this stub every frame counts as exactly this long, and Run turns seconds into a count
        /// of frames; in Unity, frame length follows real time and varies.
        /// </summary>
        public const float FrameTime = 1f / 30f;

        /// <summary>Where Debug.Log, warnings, errors and exceptions go; the host prints them on stderr.</summary>
        public static Action<string> LogSink = line => Console.Error.WriteLine(line);

        static readonly List<GameObject> sceneObjects = new List<GameObject>();
        static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(GameObject owner, double at, Action action)> timers = new List<(GameObject, double, Action)>();
        static readonly Dictionary<(Type, string), MethodInfo> lifecycle = new Dictionary<(Type, string), MethodInfo>();
        static bool sceneAwake;

        internal static void Log(string line) => LogSink?.Invoke(line);
        internal static void LogException(Exception e) => Log((e is TargetInvocationException && e.InnerException != null ? e.InnerException : e).ToString());

        /// <summary>Clears the scene and every static of the game and the stand-ins, as entering play mode does.</summary>
        public static void Reset()
        {
            sceneObjects.Clear();
            pendingDestroy.Clear();
            coroutines.Clear();
            timers.Clear();
            sceneAwake = false;
            Time.Reset();
            Input.Reset();
            PlayerPrefs.DeleteAll();
            Resources.Reset();
            Random.InitState(0);
            Shader.globalFloats.Clear();
            QualitySettings.level = 0;
            Handheld.vibrations = 0;
            SystemInfo.Reset();
            RenderTexture.active = null;
            SceneManagement.SceneManager.Reset();
            foreach (Type type in typeof(Engine).Assembly.GetTypes())
            {
                if ((type.Namespace ?? "").StartsWith("UnityEngine") || type.ContainsGenericParameters) continue;
                foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!field.IsLiteral && !field.IsInitOnly) field.SetValue(null, null);
                }
                // A type initializer runs once; calling it again restores the static field initializers.
                if (type.TypeInitializer != null)
                    unsafe { ((delegate*<void>)type.TypeInitializer.MethodHandle.GetFunctionPointer())(); }
            }
        }

        /// <summary>Takes an object out of the scene: a prefab or asset that only Resources and Instantiate reach.</summary>
        public static void MakeAsset(GameObject root)
        {
            root.isAsset = true;
            sceneObjects.Remove(root);
            foreach (Transform child in root.transform) MakeAsset(child.gameObject);
        }

        /// <summary>Wakes the scene: Awake and OnEnable on every active object, then SceneManager.sceneLoaded.</summary>
        public static void WakeScene(string sceneName)
        {
            sceneAwake = true;
            foreach (GameObject go in sceneObjects.ToList()) WakeObject(go);
            SceneManagement.SceneManager.RaiseSceneLoaded(new SceneManagement.Scene { name = sceneName });
        }

        /// <summary>Runs one frame of 1/30 s.</summary>
        public static void Frame()
        {
            Time.Advance();
            Input.BeginFrame();
            foreach (MonoBehaviour b in LiveBehaviours())
            {
                if (b.started || !b.isActiveAndEnabled) continue;
                b.started = true;
                Call(b, "Start");
            }
            foreach (MonoBehaviour b in LiveBehaviours()) if (b.started && b.isActiveAndEnabled) Call(b, "Update");
            foreach (var timer in timers.ToList())
            {
                if (!timer.owner) timers.Remove(timer);
                else if (Time.timeD >= timer.at)
                {
                    timers.Remove(timer);
                    try { timer.action(); } catch (Exception e) { LogException(e); }
                }
            }
            ResumeCoroutines(false);
            foreach (MonoBehaviour b in LiveBehaviours()) if (b.started && b.isActiveAndEnabled) Call(b, "LateUpdate");
            // In this stub, end-of-frame coroutines resume right after LateUpdate, since nothing
            // is rendered. In Unity, WaitForEndOfFrame resumes only after the cameras and GUI have
            // rendered the frame.
            ResumeCoroutines(true);
            ProcessDestroys();
        }

        /// <summary>Runs frames for that much game time (unscaled: a paused game still runs its frames).</summary>
        public static void Run(float seconds)
        {
            int frames = (int)Math.Round(seconds / FrameTime);
            for (int i = 0; i < frames; i++) Frame();
        }

        /// <summary>Calls action once the scaled game time has passed delay, unless owner is gone by then.</summary>
        public static void After(float delay, GameObject owner, Action action) => timers.Add((owner, Time.timeD + delay, action));

        static IEnumerable<MonoBehaviour> LiveBehaviours() =>
            sceneObjects.ToList().Where(g => g.activeInHierarchy)
                .SelectMany(g => g.components.ToList()).OfType<MonoBehaviour>().Where(b => b.awoken && b);

        internal static void Register(GameObject go) => sceneObjects.Add(go);

        internal static IEnumerable<GameObject> Objects => sceneObjects.Where(g => g).ToList();

        /// <summary>
        /// This stub compares the whole name only, so a name containing '/' matches no object,
        /// whereas Unity's GameObject.Find reads such a name as a path through the hierarchy.
        /// </summary>
        internal static GameObject Find(string name) =>
            sceneObjects.FirstOrDefault(g => g && !g.isAsset && g.activeInHierarchy && g.name == name);

        internal static Component AddComponent(GameObject go, Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = go;
            go.components.Add(component);
            if (component is MonoBehaviour) FieldRules.Fill(component, 0);
            if (component is Behaviour behaviour && sceneAwake && !go.isAsset && go.activeInHierarchy) Wake(behaviour);
            return component;
        }

        static void WakeObject(GameObject go)
        {
            if (!go || go.isAsset || !go.activeInHierarchy) return;
            foreach (Behaviour b in go.components.OfType<Behaviour>().ToList()) Wake(b);
        }

        static void Wake(Behaviour b)
        {
            if (!b.awoken)
            {
                b.awoken = true;
                Call(b, "Awake");
            }
            if (b && b.isEnabled && !b.live && b.gameObject.activeInHierarchy)
            {
                b.live = true;
                Call(b, "OnEnable");
            }
        }

        static void Disable(Behaviour b)
        {
            if (!b.live) return;
            b.live = false;
            Call(b, "OnDisable");
        }

        static List<GameObject> Hierarchy(GameObject root)
        {
            var all = new List<GameObject> { root };
            foreach (Transform child in root.transform) all.AddRange(Hierarchy(child.gameObject));
            return all;
        }

        internal static void SetActive(GameObject go, bool value)
        {
            if (go.selfActive == value) return;
            if (!value)
            {
                var wasLive = Hierarchy(go).SelectMany(g => g.components).OfType<Behaviour>().Where(b => b.live).ToList();
                go.selfActive = false;
                foreach (Behaviour b in wasLive) Disable(b);
                foreach (Coroutine c in coroutines.Where(c => !c.owner.gameObject.activeInHierarchy)) c.done = true;
                return;
            }
            go.selfActive = true;
            if (!sceneAwake || go.isAsset) return;
            foreach (GameObject g in Hierarchy(go)) WakeObject(g);
        }

        internal static void SetEnabled(Behaviour b, bool value)
        {
            if (b.isEnabled == value) return;
            b.isEnabled = value;
            if (value && b.awoken && b.gameObject.activeInHierarchy) Wake(b);
            else if (!value) Disable(b);
        }

        internal static void Destroy(Object obj)
        {
            if (obj && !pendingDestroy.Contains(obj)) pendingDestroy.Add(obj);
        }

        static void ProcessDestroys()
        {
            var batch = pendingDestroy.ToList();
            pendingDestroy.Clear();
            foreach (Object obj in batch)
            {
                if (!obj) continue;
                if (obj is GameObject go)
                {
                    var all = Hierarchy(go);
                    foreach (Behaviour b in all.SelectMany(g => g.components).OfType<Behaviour>().ToList()) Disable(b);
                    foreach (Behaviour b in all.SelectMany(g => g.components).OfType<Behaviour>().Where(b => b.awoken).ToList()) Call(b, "OnDestroy");
                    go.transform.parentTransform?.children.Remove(go.transform);
                    go.transform.parentTransform = null;
                    foreach (GameObject g in all)
                    {
                        g.destroyed = true;
                        foreach (Component c in g.components) c.destroyed = true;
                        sceneObjects.Remove(g);
                    }
                }
                else if (obj is Component component && !(obj is Transform))
                {
                    if (component is Behaviour b)
                    {
                        Disable(b);
                        if (b.awoken) Call(b, "OnDestroy");
                    }
                    component.gameObject.components.Remove(component);
                    component.destroyed = true;
                }
                else obj.destroyed = true;
            }
            coroutines.RemoveAll(c => c.done || !c.owner);
        }

        static MethodInfo FindMethod(Type type, string name, Func<MethodInfo, bool> accept)
        {
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                MethodInfo m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(mi => mi.Name == name && accept(mi));
                if (m != null) return m;
            }
            return null;
        }

        static void Call(Object target, string method)
        {
            var key = (target.GetType(), method);
            if (!lifecycle.TryGetValue(key, out MethodInfo m))
                lifecycle[key] = m = FindMethod(target.GetType(), method, mi => mi.GetParameters().Length == 0);
            if (m == null) return;
            try { m.Invoke(target, null); }
            catch (Exception e) { LogException(e); }
        }

        /// <summary>Unity's SendMessage: calls the method on every component of the object that has it.</summary>
        internal static bool SendMessage(GameObject go, string method, object value, bool hasValue)
        {
            bool received = false;
            foreach (Component c in go.components.ToList())
            {
                MethodInfo m = FindMethod(c.GetType(), method, mi => mi.GetParameters().Length == 1
                                   && (hasValue ? value == null || mi.GetParameters()[0].ParameterType.IsInstanceOfType(value) : mi.GetParameters()[0].ParameterType == typeof(string)))
                               ?? FindMethod(c.GetType(), method, mi => mi.GetParameters().Length == 0);
                if (m == null) continue;
                received = true;
                object[] args = m.GetParameters().Length == 0 ? null : new[] { hasValue ? value : "" };
                try { m.Invoke(c, args); }
                catch (Exception e) { LogException(e); }
            }
            if (!received) Log("SendMessage " + method + " has no receiver!");
            return received;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Log("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var coroutine = new Coroutine { owner = owner };
            coroutine.stack.Push(routine);
            coroutines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        internal static void StopCoroutine(Coroutine coroutine)
        {
            if (coroutine != null) coroutine.done = true;
        }

        static void Step(Coroutine c)
        {
            while (!c.done)
            {
                if (c.stack.Count == 0)
                {
                    c.done = true;
                    return;
                }
                IEnumerator top = c.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    LogException(e);
                    c.done = true;
                    return;
                }
                if (!moved)
                {
                    c.stack.Pop();
                    continue;
                }
                object yielded = top.Current;
                if (yielded is IEnumerator nested && !(yielded is CustomYieldInstruction))
                {
                    c.stack.Push(nested);
                    continue;
                }
                c.waitFor = yielded;
                c.yieldFrame = Time.frameCount;
                if (yielded is WaitForSeconds wait) c.until = Time.timeD + wait.seconds;
                return;
            }
        }

        static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in coroutines.ToList())
            {
                if (c.done) continue;
                if (!c.owner || !c.owner.gameObject.activeInHierarchy)
                {
                    c.done = true;
                    continue;
                }
                bool ready;
                switch (c.waitFor)
                {
                    case WaitForEndOfFrame _: ready = endOfFrame; break;
                    case WaitForSeconds _: ready = !endOfFrame && Time.frameCount > c.yieldFrame && Time.timeD >= c.until - 1e-6; break;
                    case Coroutine other: ready = !endOfFrame && other.done; break;
                    case CustomYieldInstruction custom: ready = !endOfFrame && !custom.keepWaiting; break;
                    default: ready = !endOfFrame && Time.frameCount > c.yieldFrame; break;
                }
                if (ready) Step(c);
            }
            coroutines.RemoveAll(c => c.done);
        }

        /// <summary>Copies a GameObject with its children and components; references inside the copy point into it.</summary>
        internal static GameObject Instantiate(GameObject source, Transform parent)
        {
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component from, Component to)>();
            GameObject root = CloneObject(source, null, map, pairs);
            foreach (var (from, to) in pairs) FieldRules.CopyComponent(from, to, map);
            root.name = source.name + "(Clone)";
            if (parent != null) root.transform.SetParent(parent, false);
            if (sceneAwake) foreach (GameObject g in Hierarchy(root)) WakeObject(g);
            return root;
        }

        static GameObject CloneObject(GameObject source, Transform parent, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var clone = new GameObject(source.name) { layer = source.layer, selfActive = source.selfActive };
            map[source] = clone;
            map[source.transform] = clone.transform;
            pairs.Add((source.transform, clone.transform));
            foreach (Component c in source.components.Skip(1))
            {
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.gameObject = clone;
                clone.components.Add(copy);
                map[c] = copy;
                pairs.Add((c, copy));
            }
            clone.transform.parentTransform = parent;
            parent?.children.Add(clone.transform);
            foreach (Transform child in source.transform) CloneObject(child.gameObject, clone.transform, map, pairs);
            return clone;
        }
    }

    /// <summary>Unity's serialization rules, as far as scene and prefab loading and Instantiate show them.</summary>
    internal static class FieldRules
    {
        static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && IsSerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsAbstract || t.IsGenericType) return false;
            return t.IsSerializable || (t.IsValueType && t.Namespace == "UnityEngine");
        }

        /// <summary>The fields Unity serializes: public or [SerializeField], not static, readonly or [NonSerialized].</summary>
        internal static IEnumerable<FieldInfo> SerializedFields(Type type, Type stopAt)
        {
            for (Type t = type; t != null && t != stopAt && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField)))) continue;
                    if (IsSerializableType(f.FieldType)) yield return f;
                }
            }
        }

        static object Create(Type t) =>
            t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true)
                : RuntimeHelpers.GetUninitializedObject(t);

        /// <summary>Gives every serialized field that is null the value Unity's deserializer would.</summary>
        internal static void Fill(object target, int depth)
        {
            // This stub fills nested objects down to depth 7 and stops at depth 8, whereas Unity's
            // serializer goes down to a depth of 10.
            if (depth > 7) return;
            foreach (FieldInfo f in SerializedFields(target.GetType(), typeof(MonoBehaviour)))
            {
                Type t = f.FieldType;
                if (t.IsValueType || typeof(Object).IsAssignableFrom(t)) continue;
                object value = f.GetValue(target);
                if (value == null)
                {
                    if (t == typeof(string)) value = "";
                    else if (t.IsArray) value = Array.CreateInstance(t.GetElementType(), 0);
                    else value = Create(t);
                    f.SetValue(target, value);
                }
                if (!(value is string) && !(value is IList)) Fill(value, depth + 1);
            }
        }

        internal static object CloneValue(object value, Dictionary<object, object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out object mapped) ? mapped : o;
                case string _: return value;
                case Array array:
                    var newArray = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++) newArray.SetValue(CloneValue(array.GetValue(i), map), i);
                    return newArray;
                case IList list:
                    var newList = (IList)Activator.CreateInstance(list.GetType());
                    foreach (object item in list) newList.Add(CloneValue(item, map));
                    return newList;
            }
            Type t = value.GetType();
            if (t.IsValueType || typeof(Delegate).IsAssignableFrom(t)) return value;
            object copy = Create(t);
            foreach (FieldInfo f in SerializedFields(t, null)) f.SetValue(copy, CloneValue(f.GetValue(value), map));
            return copy;
        }

        /// <summary>Copies a component into its clone: serialized fields of scripts, the whole state of built-in ones.</summary>
        internal static void CopyComponent(Component from, Component to, Dictionary<object, object> map)
        {
            if (from is Behaviour fromBehaviour) ((Behaviour)to).isEnabled = fromBehaviour.isEnabled;
            IEnumerable<FieldInfo> fields = from is MonoBehaviour
                ? SerializedFields(from.GetType(), typeof(MonoBehaviour))
                : BuiltInFields(from.GetType());
            foreach (FieldInfo f in fields) f.SetValue(to, CloneValue(f.GetValue(from), map));
        }

        static IEnumerable<FieldInfo> BuiltInFields(Type type)
        {
            for (Type t = type; t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsNotSerialized && !f.IsInitOnly) yield return f;
        }
    }
}
