// Stand-in for the Unity engine's player loop (not a Unity type): the host (example/ and the tests)
// registers scenes by build index, loads them and runs frames. It finds MonoBehaviour messages by
// reflection, runs Awake/OnEnable/Start/Update/coroutines/animators/LateUpdate/render callbacks/
// end-of-frame coroutines/destroys in Unity's order, fills serialized fields as Unity's serializer
// does, and logs an exception thrown by a script while the frame goes on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// Drives the scripts' objects through frames. AddComponent, Clone and LoadScene register
    /// components and wake them (Awake, then OnEnable) once their object is active; during a scene
    /// build this is put off until the build ends. RunFrame advances time and sends Start, Update,
    /// coroutine steps, animator ticks, LateUpdate and render messages. It then runs end-of-frame
    /// coroutines, carries out queued destroys and any scene switch asked for during the frame, and
    /// sleeps to keep wall-clock pace. Messages are found by reflection, cached per type and name,
    /// and an exception thrown inside one is logged while the frame goes on. The component, routine
    /// and destroy lists are shared static state, and Reset clears them.
    /// </summary>
    public static class Engine
    {
        const float FrameSeconds = 1f / 60f;
        static readonly List<GameObject> gameObjects = new List<GameObject>();
        static readonly List<Component> components = new List<Component>();
        static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly List<KeyValuePair<float, Object>> timedDestroy = new List<KeyValuePair<float, Object>>();
        static readonly List<Routine> routines = new List<Routine>();
        static readonly Dictionary<int, Action> scenes = new Dictionary<int, Action>();
        static readonly Dictionary<(Type, string), MethodInfo> messageCache = new Dictionary<(Type, string), MethodInfo>();
        static List<Component> loadingScene;
        static int pendingScene = -1;
        static bool inFrame, cloning;
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static double nextFrameAt;

        /// <summary>Called at the end of every frame, for the device stand-ins (AR session, recorder).</summary>
        internal static event Action FrameEnded;
        internal static event Action Resetting;

        public static void RegisterScene(int buildIndex, Action build) { scenes[buildIndex] = build; }

        /// <summary>Destroys every object and clears the engine's and the device stand-ins' state.</summary>
        public static void Reset()
        {
            foreach (var go in gameObjects.ToArray()) if (go.transform.parent == null) DestroyNow(go);
            gameObjects.Clear(); components.Clear(); pendingDestroy.Clear(); timedDestroy.Clear(); routines.Clear();
            pendingScene = -1; loadingScene = null;
            Time.Reset(); Input.Reset(); Screen.Reset(); PlayerPrefs.DeleteAll(); Application.Reset();
            Camera.current = null;
            Resetting?.Invoke();
        }

        // ---------------------------------------------------------------- scenes

        internal static void RequestScene(int buildIndex)
        {
            if (!scenes.ContainsKey(buildIndex))
            {
                Debug.LogError("Scene with build index " + buildIndex + " couldn't be loaded because it has not been added to the build settings");
                return;
            }
            if (inFrame) pendingScene = buildIndex;
            else LoadScene(buildIndex);
        }

        /// <summary>Unloads the scene's roots (not DontDestroyOnLoad ones), builds the scene, then wakes it.</summary>
        public static void LoadScene(int buildIndex)
        {
            foreach (var go in gameObjects.ToArray())
                if (!go.destroyed && go.transform.parent == null && !go.keepOnLoad) DestroyNow(go);
            Time.timeSinceLevelLoad = 0;
            loadingScene = new List<Component>();
            try { scenes[buildIndex](); }
            finally
            {
                var woken = loadingScene;
                loadingScene = null;
                foreach (var c in woken) Wake(c);
            }
        }

        // ---------------------------------------------------------------- objects

        internal static void RegisterGameObject(GameObject go) { gameObjects.Add(go); }

        internal static IEnumerable<Object> LiveObjects(Type type)
        {
            if (type == typeof(GameObject)) return gameObjects.Where(g => !g.destroyed).Cast<Object>().ToList();
            return components.Where(c => !c.destroyed && type.IsInstanceOfType(c) && c.gameObject.activeInHierarchy).Cast<Object>().ToList();
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (rc.m_Type0 != null && go.GetComponent(rc.m_Type0) == null) AddComponent(go, rc.m_Type0);
            var c = (Component)Activator.CreateInstance(type, true);
            if (c is RectTransform rt)
            {
                if (go.transform is RectTransform existing) return existing;
                go.ReplaceTransform(rt);
            }
            else go.Attach(c);
            FillSerialized(c, 0);
            components.Add(c);
            if (loadingScene != null) loadingScene.Add(c);
            else if (go.activeInHierarchy) Wake(c);
            return c;
        }

        /// <summary>Awake (once) and OnEnable for a component whose object is active.</summary>
        static void Wake(Component c)
        {
            if (c.destroyed || c.gameObject == null || !c.gameObject.activeInHierarchy) return;
            if (!c.awoken)
            {
                c.awoken = true;
                Send(c, "Awake");
            }
            if (!c.destroyed && c.IsEnabled && !c.enabledCalled && c.gameObject.activeInHierarchy)
            {
                c.enabledCalled = true;
                Send(c, "OnEnable");
            }
        }

        /// <summary>OnDisable; a deactivated object's coroutines stop too (a disabled behaviour's go on).</summary>
        static void Sleep(Component c)
        {
            routines.RemoveAll(r => r.owner == c);
            Disable(c);
        }

        static void Disable(Component c)
        {
            if (!c.enabledCalled) return;
            c.enabledCalled = false;
            Send(c, "OnDisable");
        }

        static void Walk(GameObject go, Action<Component> action)
        {
            foreach (var c in go.components.ToArray()) action(c);
            foreach (var child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf) Walk(child.gameObject, action);
        }

        internal static void ActiveChanged(GameObject go, bool wasActive)
        {
            bool now = go.activeInHierarchy;
            if (now == wasActive || loadingScene != null || cloning) return;
            if (now) Walk(go, Wake);
            else Walk(go, Sleep);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (loadingScene != null || !b.awoken || b.gameObject == null || !b.gameObject.activeInHierarchy) return;
            if (b.enabled && !b.enabledCalled)
            {
                b.enabledCalled = true;
                Send(b, "OnEnable");
            }
            else if (!b.enabled) Disable(b);
        }

        internal static void Destroy(Object obj, float t)
        {
            if (obj == null) return;
            if (t > 0) timedDestroy.Add(new KeyValuePair<float, Object>(Time.time + t, obj));
            else if (!pendingDestroy.Contains(obj)) pendingDestroy.Add(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            if (obj is GameObject go)
            {
                var all = new List<GameObject>();
                CollectTree(go, all);
                foreach (var g in all) if (g.activeInHierarchy) foreach (var c in g.components.ToArray()) Sleep(c);
                foreach (var g in all) foreach (var c in g.components.ToArray()) if (c.awoken && !c.destroyed) { c.awoken = false; Send(c, "OnDestroy"); }
                go.transform.parentTransform?.children.Remove(go.transform);
                go.transform.parentTransform = null;
                foreach (var g in all)
                {
                    foreach (var c in g.components) { c.destroyed = true; components.Remove(c); }
                    routines.RemoveAll(r => r.owner.gameObject == g);
                    g.destroyed = true;
                    gameObjects.Remove(g);
                }
            }
            else if (obj is Component c)
            {
                if (c is Transform) { Debug.LogError("Can't destroy Transform component of '" + c.name + "'."); return; }
                Sleep(c);
                if (c.awoken) Send(c, "OnDestroy");
                c.gameObject.components.Remove(c);
                components.Remove(c);
                routines.RemoveAll(r => r.owner == c);
                c.destroyed = true;
            }
            else
            {
                Send(obj, "OnDestroy");
                obj.destroyed = true;
            }
        }

        static void CollectTree(GameObject go, List<GameObject> all)
        {
            all.Add(go);
            foreach (var child in go.transform.children.ToArray()) CollectTree(child.gameObject, all);
        }

        // ---------------------------------------------------------------- messages

        /// <summary>The most derived method of that name taking no arguments (or only optional ones), any visibility.</summary>
        static MethodInfo FindMethod(Type type, string name)
        {
            var key = (type, name);
            if (messageCache.TryGetValue(key, out var found)) return found;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component)
                 && t != typeof(Object) && t != typeof(ScriptableObject) && t != typeof(StateMachineBehaviour); t = t.BaseType)
            {
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition) continue;
                    var ps = m.GetParameters();
                    if (ps.All(p => p.IsOptional))
                    {
                        found = m;
                        break;
                    }
                }
                if (found != null) break;
            }
            messageCache[key] = found;
            return found;
        }

        /// <summary>Calls a message on one object if its type has it; an exception is logged.</summary>
        internal static bool Send(Object target, string name)
        {
            var m = FindMethod(target.GetType(), name);
            if (m == null) return false;
            try { m.Invoke(target, m.GetParameters().Select(p => p.DefaultValue).ToArray()); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException, target); }
            return true;
        }

        internal static void SendMessage(GameObject go, string name, SendMessageOptions options)
        {
            bool answered = false;
            if (go.activeInHierarchy)
                foreach (var c in go.components.ToArray())
                    if (c is MonoBehaviour && !c.destroyed) answered |= Send(c, name);
            if (!answered && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + name + " has no receiver!", go);
        }

        // ---------------------------------------------------------------- serializer

        static bool IsStandIn(Type t) { return t.Assembly == typeof(Engine).Assembly; }

        static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute))) return false;
            return f.IsPublic || f.IsDefined(typeof(SerializeField));
        }

        static IEnumerable<FieldInfo> InstanceFields(Type type, Type stopAt)
        {
            for (var t = type; t != null && t != stopAt && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    yield return f;
        }

        static bool IsOwnSerializableClass(Type t)
        {
            return t.IsClass && !t.IsAbstract && !typeof(Object).IsAssignableFrom(t) && t.IsDefined(typeof(SerializableAttribute), false)
                && !(t.Namespace ?? "").StartsWith("System") && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
        }

        /// <summary>Fills null serialized fields as Unity's serializer does: "" , empty arrays and lists, new serializable classes.</summary>
        internal static void FillSerialized(object obj, int depth)
        {
            if (depth > 7 || IsStandIn(obj.GetType())) return;
            foreach (var f in InstanceFields(obj.GetType(), typeof(Object)))
            {
                if (!IsSerialized(f)) continue;
                var t = f.FieldType;
                var current = f.GetValue(obj);
                if (current != null)
                {
                    if (IsOwnSerializableClass(current.GetType())) FillSerialized(current, depth + 1);
                    continue;
                }
                object v = null;
                if (t == typeof(string)) v = "";
                else if (t.IsArray && t.GetArrayRank() == 1) v = Array.CreateInstance(t.GetElementType(), 0);
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) v = Activator.CreateInstance(t);
                else if (IsOwnSerializableClass(t))
                {
                    v = Activator.CreateInstance(t, true);
                    FillSerialized(v, depth + 1);
                }
                if (v != null) f.SetValue(obj, v);
            }
        }

        // ---------------------------------------------------------------- Instantiate

        internal static Object Clone(Object original, Transform parent, bool placed = false, Vector3 position = default(Vector3), Quaternion rotation = default(Quaternion))
        {
            if (original is GameObject || original is Component)
            {
                var srcGo = original as GameObject ?? ((Component)original).gameObject;
                var map = new Dictionary<Object, Object>();
                GameObject copy;
                cloning = true;
                try
                {
                    copy = CopyTree(srcGo, map);
                    copy.name = srcGo.name + "(Clone)";
                    foreach (var pair in map.ToArray())
                        if (pair.Key is Component src && !(src is Transform)) CopyFields(src, (Component)pair.Value, map);
                    if (parent != null) copy.transform.SetParent(parent, false);
                    if (placed) { copy.transform.position = position; copy.transform.rotation = rotation; }
                }
                finally { cloning = false; }
                var woken = new List<Component>();
                foreach (var pair in map) if (pair.Value is Component c && !(c is Transform)) { components.Add(c); woken.Add(c); }
                if (loadingScene != null) loadingScene.AddRange(woken);
                else if (copy.activeInHierarchy) foreach (var c in woken) Wake(c);
                return original is GameObject ? copy : map[original];
            }
            var clone = (Object)Activator.CreateInstance(original.GetType(), true);
            CopyAllFields(original, clone, new Dictionary<Object, Object>());
            clone.name = original.name + "(Clone)";
            clone.AfterCloneObject();
            return clone;
        }

        static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(src.name) { tag = src.tag };
            if (src.transform is RectTransform srt)
            {
                var rt = (RectTransform)Activator.CreateInstance(typeof(RectTransform), true);
                copy.ReplaceTransform(rt);
                rt.anchorMin = srt.anchorMin; rt.anchorMax = srt.anchorMax; rt.sizeDelta = srt.sizeDelta; rt.pivot = srt.pivot;
            }
            var t = copy.transform;
            t.localPosition = src.transform.localPosition;
            t.localRotation = src.transform.localRotation;
            t.localScale = src.transform.localScale;
            map[src] = copy;
            map[src.transform] = t;
            if (!src.activeSelf) copy.SetActive(false);
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.Attach(nc);
                map[c] = nc;
            }
            foreach (var child in src.transform.children)
            {
                var cc = CopyTree(child.gameObject, map);
                cc.transform.parentTransform = t;
                t.children.Add(cc.transform);
            }
            return copy;
        }

        static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            bool stand_in = IsStandIn(src.GetType());
            foreach (var f in InstanceFields(src.GetType(), typeof(Component)))
            {
                if (f.DeclaringType == typeof(Behaviour) || f.DeclaringType == typeof(MonoBehaviour)) continue;
                if (!stand_in && !IsSerialized(f)) continue;
                f.SetValue(dst, CloneValue(f.GetValue(src), map, 0));
            }
            if (src is Behaviour b) ((Behaviour)dst).enabled = b.enabled;
            dst.AfterClone();
        }

        static void CopyAllFields(object src, object dst, Dictionary<Object, Object> map)
        {
            foreach (var f in InstanceFields(src.GetType(), typeof(Object)))
                if (!f.IsInitOnly) f.SetValue(dst, CloneValue(f.GetValue(src), map, 0));
        }

        static object CloneValue(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null || depth > 7) return v;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            var t = v.GetType();
            if (t.IsArray)
            {
                var a = (Array)v;
                var n = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) n.SetValue(CloneValue(a.GetValue(i), map, depth + 1), i);
                return n;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var n = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) n.Add(CloneValue(e, map, depth + 1));
                return n;
            }
            if (IsOwnSerializableClass(t))
            {
                var n = Activator.CreateInstance(t, true);
                foreach (var f in InstanceFields(t, typeof(object)))
                    if (IsSerialized(f)) f.SetValue(n, CloneValue(f.GetValue(v), map, depth + 1));
                return n;
            }
            return v;
        }

        // ---------------------------------------------------------------- coroutines

        sealed class Routine
        {
            public MonoBehaviour owner;
            public readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
            public Coroutine handle = new Coroutine();
            public int resumeFrame;
            public float resumeTime = float.NegativeInfinity;
            public bool endOfFrame;
            public Coroutine waitFor;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!", owner);
                return null;
            }
            var r = new Routine { owner = owner };
            r.stack.Push(routine);
            routines.Add(r);
            Step(r);
            return r.handle;
        }

        /// <summary>Runs the routine up to its next yield and records what it waits for.</summary>
        static void Step(Routine r)
        {
            r.endOfFrame = false; r.waitFor = null; r.resumeTime = float.NegativeInfinity;
            while (r.stack.Count > 0)
            {
                bool more;
                try { more = r.stack.Peek().MoveNext(); }
                catch (Exception e) { Debug.LogException(e, r.owner); more = false; r.stack.Clear(); break; }
                if (!routines.Contains(r)) return;
                if (!more) { r.stack.Pop(); continue; }
                var y = r.stack.Peek().Current;
                if (y is IEnumerator nested) { r.stack.Push(nested); continue; }
                if (y is WaitForSeconds w) r.resumeTime = Time.time + w.seconds;
                else if (y is WaitForEndOfFrame) r.endOfFrame = true;
                else if (y is Coroutine c) r.waitFor = c;
                r.resumeFrame = Time.frameCount + 1;
                return;
            }
            r.handle.done = true;
            routines.Remove(r);
        }

        static void RunRoutines(bool endOfFrame)
        {
            foreach (var r in routines.ToArray())
            {
                if (!routines.Contains(r) || r.endOfFrame != endOfFrame) continue;
                if (r.owner == null || !r.owner.gameObject.activeInHierarchy) { routines.Remove(r); continue; }
                if (!endOfFrame)
                {
                    if (r.waitFor != null ? !r.waitFor.done : (Time.frameCount < r.resumeFrame || Time.time < r.resumeTime)) continue;
                }
                Step(r);
            }
        }

        // ---------------------------------------------------------------- the frame

        static List<Component> Running()
        {
            return components.Where(c => !c.destroyed && c.enabledCalled && c.gameObject.activeInHierarchy).ToList();
        }

        static void Each(List<Component> list, string message, Func<Component, bool> filter = null)
        {
            foreach (var c in list)
                if (!c.destroyed && c.enabledCalled && c.gameObject.activeInHierarchy && (filter == null || filter(c)))
                    Send(c, message);
        }

        /// <summary>Runs one frame of 1/60 s, in Unity's order, then waits out the frame's wall-clock time.</summary>
        public static void RunFrame()
        {
            inFrame = true;
            try
            {
                // The time step is always the constant FrameSeconds, however long the frame took
                // on the wall clock, whereas Unity's Time.deltaTime is the measured frame time.
                Time.Advance(FrameSeconds);
                Input.BeginFrame();
                foreach (var c in Running())
                    if (!c.started && c is MonoBehaviour && !c.destroyed && c.enabledCalled)
                    {
                        c.started = true;
                        Send(c, "Start");
                    }
                // No FixedUpdate, OnGUI or physics step runs anywhere in this frame, unlike
                // Unity's player loop, so scripts that rely on those messages never receive them.
                Each(Running(), "Update", c => c.started);
                RunRoutines(false);
                foreach (var a in Running().OfType<Animator>()) a.Tick();
                Each(Running(), "LateUpdate", c => c.started);
                Render();
                RunRoutines(true);
                foreach (var kv in timedDestroy.ToArray())
                    if (kv.Key <= Time.time) { timedDestroy.Remove(kv); Destroy(kv.Value, 0); }
                // Destroys queued during the frame take effect only here, after rendering and
                // end-of-frame coroutines. Unity carries them out after the Update loop and before
                // rendering, so here an object destroyed in Update still gets that frame's render
                // messages.
                while (pendingDestroy.Count > 0)
                {
                    var o = pendingDestroy[0];
                    pendingDestroy.RemoveAt(0);
                    DestroyNow(o);
                }
                FrameEnded?.Invoke();
                Input.EndFrame();
            }
            finally { inFrame = false; }
            if (pendingScene >= 0)
            {
                int s = pendingScene;
                pendingScene = -1;
                LoadScene(s);
            }
            Pace();
        }

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count && !Application.quitRequested; i++) RunFrame();
        }

        static void Pace()
        {
            double now = clock.Elapsed.TotalSeconds;
            if (nextFrameAt < now - FrameSeconds) nextFrameAt = now;
            nextFrameAt += FrameSeconds;
            double wait = nextFrameAt - clock.Elapsed.TotalSeconds;
            if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
        }

        static void Render()
        {
            var running = Running();
            foreach (var cam in running.OfType<Camera>())
            {
                Camera.current = cam;
                // Every enabled renderer gets OnWillRenderObject for every running camera, with no
                // visibility test; Unity sends it only when the object is visible to that camera.
                foreach (var r in running.OfType<Renderer>().Where(r => r.enabled).ToList())
                    foreach (var c in r.gameObject.components.ToArray())
                        if (c is MonoBehaviour && c.enabledCalled) Send(c, "OnWillRenderObject");
                foreach (var c in cam.gameObject.components.ToArray())
                    if (c is MonoBehaviour && c.enabledCalled) Send(c, "OnPostRender");
            }
            Camera.current = null;
        }

        /// <summary>Every live object, for the host's inspection.</summary>
        public static IEnumerable<GameObject> AllGameObjects() { return gameObjects.Where(g => !g.destroyed).ToList(); }
    }
}
