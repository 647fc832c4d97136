// Stands in for the engine's player loop, messages (by name, private ones included) and Time. The host drives it:
// build GameObjects -> Player.Load() -> Player.Frame() ... -> Player.Quit(); Player.Reset() before another scene.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Player
    {
        internal static readonly object s_Lock = new object();
        private static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        private static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        private static MonoBehaviour[] s_SortedBehaviours;
        private static readonly List<Object> s_DestroyQueue = new List<Object>();

        private static bool s_Loaded;
        private static int s_FrameDepth;
        internal static Thread s_MainThread;

        /// <summary>Live root objects of the scene (no prefab assets), in creation order.</summary>
        public static GameObject[] SceneRoots
        {
            get { lock (s_Lock) return s_GameObjects.Where(g => !g.m_Destroyed && g.transform.m_Parent == null && !g.m_IsPrefabAsset).ToArray(); }
        }

        /// <summary>Marks a hierarchy as a prefab asset: it never wakes and is not found; its instances are ordinary.</summary>
        public static GameObject MarkAsPrefab(GameObject root)
        {
            root.m_IsPrefabAsset = true;
            return root;
        }

        /// <summary>Whether the object belongs to a prefab asset (its root was marked).</summary>
        internal static bool IsPrefabAsset(GameObject go) => go != null && go.transform.root.gameObject.m_IsPrefabAsset;

        // ------------------------------------------------------------------ registration
        internal static void RegisterGameObject(GameObject go)
        {
            lock (s_Lock) s_GameObjects.Add(go);
        }

        private static void RegisterBehaviour(MonoBehaviour mb)
        {
            lock (s_Lock)
            {
                s_Behaviours.Add(mb);
                s_SortedBehaviours = null;
            }
        }

        private static MonoBehaviour[] SortedBehaviours()
        {
            lock (s_Lock)
            {
                if (s_SortedBehaviours == null)
                {
                    s_Behaviours.RemoveAll(b => b.m_Destroyed);
                    s_SortedBehaviours = s_Behaviours
                        .OrderBy(b => Messages.ExecutionOrder(b.GetType()))
                        .ThenBy(b => b.m_InstanceID)
                        .ToArray();
                }
                return s_SortedBehaviours;
            }
        }

        // ------------------------------------------------------------------ live state
        /// <summary>In the live scene: loaded, not destroyed, active in hierarchy and not part of a prefab asset.</summary>
        internal static bool IsLive(GameObject go)
        {
            if (!s_Loaded || go == null) return false;
            if (!go.activeInHierarchy) return false;
            return !go.transform.root.gameObject.m_IsPrefabAsset;
        }

        internal static bool InScene(GameObject go) => go != null && !go.m_Destroyed && !go.transform.root.gameObject.m_IsPrefabAsset;

        internal static void OnLiveChanged(GameObject go, bool wasLive)
        {
            bool isLive = IsLive(go);
            if (wasLive == isLive) return;
            if (isLive) Activate(go);
            else Deactivate(go);
        }

        internal static void OnComponentAdded(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                RegisterBehaviour(mb);
                if (IsLive(c.gameObject)) Wake(mb);
            }
        }

        /// <summary>Registers cloned behaviours (Instantiate) without waking them.</summary>
        internal static void OnComponentCloned(Component c)
        {
            if (c is MonoBehaviour mb) RegisterBehaviour(mb);
        }

        internal static void OnEnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || mb.m_Destroyed || !mb.m_Awoken) return;
            if (!IsLive(mb.gameObject)) return;
            if (mb.m_Enabled && !mb.m_EnableSent)
            {
                mb.m_EnableSent = true;
                Messages.Send(mb, "OnEnable");
            }
            else if (!mb.m_Enabled && mb.m_EnableSent)
            {
                mb.m_EnableSent = false;
                Messages.Send(mb, "OnDisable");
            }
        }

        /// <summary>Awake (once) then OnEnable (when enabled) for one behaviour of a live object.</summary>
        private static void Wake(MonoBehaviour mb)
        {
            if (mb.m_Destroyed || !IsLive(mb.gameObject)) return;
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                Messages.Send(mb, "Awake");
            }
            if (mb.m_Enabled && !mb.m_EnableSent && !mb.m_Destroyed && IsLive(mb.gameObject))
            {
                mb.m_EnableSent = true;
                Messages.Send(mb, "OnEnable");
            }
        }

        /// <summary>Wakes a hierarchy that just became live: this object's behaviours, then its active children.</summary>
        internal static void Activate(GameObject go)
        {
            if (!IsLive(go)) return;
            foreach (var c in go.m_Components.ToArray())
            {
                if (!IsLive(go)) return;
                if (c is MonoBehaviour mb && mb.m_GameObject == go) Wake(mb);
            }
            foreach (var child in go.transform.m_Children.ToArray())
                if (child.gameObject.m_ActiveSelf) Activate(child.gameObject);
        }

        /// <summary>OnDisable for a hierarchy that just left the live scene; its coroutines stop.</summary>
        internal static void Deactivate(GameObject go)
        {
            foreach (var c in go.m_Components.ToArray())
            {
                if (c is MonoBehaviour mb)
                {
                    if (mb.m_EnableSent)
                    {
                        mb.m_EnableSent = false;
                        Messages.Send(mb, "OnDisable");
                    }
                    Coroutines.StopAll(mb);
                }
            }
            foreach (var child in go.transform.m_Children.ToArray())
                if (child.gameObject.m_ActiveSelf) Deactivate(child.gameObject);
        }

        // ------------------------------------------------------------------ the loop
        /// <summary>Wakes every object created so far: Awake+OnEnable per behaviour, in [DefaultExecutionOrder] then creation order.</summary>
        public static void Load()
        {
            s_MainThread = Thread.CurrentThread;
            if (s_Loaded) return;
            s_Loaded = true;
            foreach (var mb in SortedBehaviours())
            {
                if (mb.m_Destroyed || mb.m_GameObject == null) continue;
                Wake(mb);
            }
            Coroutines.DrainPending();
        }

        /// <summary>One frame: Start, FixedUpdate, Update, coroutines, then the objects destroyed during the frame go.</summary>
        public static void Frame()
        {
            s_MainThread = Thread.CurrentThread;
            if (!s_Loaded) Load();
            s_FrameDepth++;
            try
            {
                Time.BeginFrame();
                Coroutines.BeginFrame();
                Coroutines.DrainPending();

                // Start, before the first frame of each behaviour.
                foreach (var mb in SortedBehaviours())
                {
                    if (mb.m_Started || !IsRunning(mb)) continue;
                    mb.m_Started = true;
                    Messages.Send(mb, "Start");
                }

                // FixedUpdate is sent exactly once per frame here, just before Update; Unity calls
                // it zero or more times per frame, as many times as its fixed timestep fits into
                // the time that has passed.
                Send(SortedBehaviours(), "FixedUpdate", requireStarted: true);

                Send(SortedBehaviours(), "Update", requireStarted: true);
                Coroutines.Run(Coroutines.Phase.Update);
                // This stub sends no LateUpdate; Unity calls LateUpdate on running behaviours
                // after Update and the resumed yield-null coroutines, before the end-of-frame
                // coroutines.
                Coroutines.Run(Coroutines.Phase.EndOfFrame);
            }
            finally
            {
                Coroutines.EndFrame();
                s_FrameDepth--;
                if (s_FrameDepth == 0) FlushDestroyQueue();
            }
        }

        private static bool IsRunning(MonoBehaviour mb) =>
            !mb.m_Destroyed && mb.m_Awoken && mb.m_EnableSent && mb.m_Enabled && mb.m_GameObject != null && IsLive(mb.m_GameObject);

        private static void Send(MonoBehaviour[] behaviours, string message, bool requireStarted)
        {
            foreach (var mb in behaviours)
            {
                if (!IsRunning(mb)) continue;
                if (requireStarted && !mb.m_Started) continue;
                Messages.Send(mb, message);
            }
        }

        private static void SendToAwake(string message, object arg, bool requireLive)
        {
            foreach (var mb in SortedBehaviours())
            {
                if (mb.m_Destroyed || !mb.m_Awoken) continue;
                if (requireLive && !IsLive(mb.gameObject)) continue;
                Messages.SendWithValue(mb, message, arg);
            }
        }

        /// <summary>OnApplicationFocus(hasFocus) to every awake behaviour of the live scene.</summary>
        public static void Focus(bool hasFocus)
        {
            SendToAwake("OnApplicationFocus", hasFocus, true);
        }

        /// <summary>OnApplicationPause(pauseStatus) to every awake behaviour of the live scene.</summary>
        public static void Pause(bool pauseStatus) => SendToAwake("OnApplicationPause", pauseStatus, true);

        /// <summary>As the engine quits: OnApplicationQuit to every awake behaviour, then the scene is destroyed (OnDisable, OnDestroy).</summary>
        public static void Quit()
        {
            s_MainThread = Thread.CurrentThread;
            if (!s_Loaded) return;
            SendToAwake("OnApplicationQuit", null, false);
            DestroyScene();
            s_Loaded = false;
        }

        /// <summary>Destroys every object (sending OnDisable/OnDestroy to awake behaviours) and clears all engine state, for a new scene in the same process.</summary>
        public static void Reset()
        {
            DestroyScene();
            GameObject[] rest;
            lock (s_Lock) rest = s_GameObjects.ToArray();
            foreach (var go in rest) if (!go.m_Destroyed) DestroyNow(go);
            lock (s_Lock)
            {
                s_GameObjects.Clear();
                s_Behaviours.Clear();
                s_SortedBehaviours = null;
                s_DestroyQueue.Clear();
            }
            Coroutines.Clear();
            s_Loaded = false;
            s_FrameDepth = 0;
            s_MainThread = null;
            Time.Reset();
            UnityEngine.InputSystem.InputActionAsset.Reset();
            Screen.Reset();
            Cursor.Reset();
            Application.Reset();
        }

        private static void DestroyScene()
        {
            GameObject[] roots;
            lock (s_Lock) roots = s_GameObjects.Where(g => !g.m_Destroyed && g.transform.m_Parent == null).ToArray();
            foreach (var root in roots)
            {
                try { DestroyNow(root); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        // ------------------------------------------------------------------ destruction
        internal static void Destroy(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.m_Destroyed) return;
            if (s_FrameDepth > 0)
            {
                lock (s_Lock)
                {
                    if (obj.m_DestroyQueued) return;
                    obj.m_DestroyQueued = true;
                    s_DestroyQueue.Add(obj);
                }
                return;
            }
            DestroyNow(obj);
        }

        private static void FlushDestroyQueue()
        {
            while (true)
            {
                Object[] batch;
                lock (s_Lock)
                {
                    if (s_DestroyQueue.Count == 0) return;
                    batch = s_DestroyQueue.ToArray();
                    s_DestroyQueue.Clear();
                }
                foreach (var o in batch) DestroyNow(o);
            }
        }

        /// <summary>Destroys at once: OnDisable and OnDestroy for awake behaviours, removal from the tree, == null from then on.</summary>
        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.m_Destroyed) return;
            switch (obj)
            {
                case GameObject go:
                    DestroyGameObject(go);
                    break;
                case Transform t:
                    if (t.gameObject != null && !t.gameObject.m_Destroyed && t.gameObject.transform == t)
                    {
                        Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                        return;
                    }
                    MarkDestroyed(t);
                    break;
                case Component c:
                    DestroyComponent(c);
                    break;
                default:
                    MarkDestroyed(obj);
                    break;
            }
        }

        private static void DestroyGameObject(GameObject go)
        {
            // Messages first, for the whole hierarchy, while it is still intact.
            bool live = IsLive(go);
            if (live) Deactivate(go);
            SendDestroyMessages(go);
            // Then detach and mark.
            var t = go.transform;
            if (t != null && t.m_Parent != null)
            {
                t.m_Parent.m_Children.Remove(t);
                t.m_Parent = null;
            }
            MarkHierarchy(go);
        }

        private static void SendDestroyMessages(GameObject go)
        {
            foreach (var c in go.m_Components.ToArray())
            {
                if (c is MonoBehaviour mb && !mb.m_Destroyed)
                {
                    if (mb.m_EnableSent)
                    {
                        mb.m_EnableSent = false;
                        Messages.Send(mb, "OnDisable");
                    }
                    Coroutines.StopAll(mb);
                    if (mb.m_Awoken) Messages.Send(mb, "OnDestroy");
                }
            }
            foreach (var child in go.transform.m_Children.ToArray())
                if (!child.gameObject.m_Destroyed) SendDestroyMessages(child.gameObject);
        }

        private static void MarkHierarchy(GameObject go)
        {
            foreach (var child in go.transform.m_Children.ToArray())
                MarkHierarchy(child.gameObject);
            foreach (var c in go.m_Components.ToArray()) MarkDestroyed(c);
            MarkDestroyed(go);
        }

        private static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                if (mb.m_EnableSent)
                {
                    mb.m_EnableSent = false;
                    Messages.Send(mb, "OnDisable");
                }
                Coroutines.StopAll(mb);
                if (mb.m_Awoken) Messages.Send(mb, "OnDestroy");
            }
            c.gameObject?.m_Components.Remove(c);
            MarkDestroyed(c);
        }

        private static void MarkDestroyed(Object o)
        {
            if (o.m_Destroyed) return;
            o.m_Destroyed = true;
            lock (s_Lock)
            {
                if (o is GameObject go) s_GameObjects.Remove(go);
                else if (o is MonoBehaviour mb) { s_Behaviours.Remove(mb); s_SortedBehaviours = null; }
            }
            try { o.OnDestroyedInternal(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        // ------------------------------------------------------------------ finding
        /// <summary>The first object of that type (a GameObject or a component) on an active object of the scene, in creation order.</summary>
        internal static Object FindFirst(Type type)
        {
            GameObject[] all;
            lock (s_Lock) all = s_GameObjects.ToArray();
            foreach (var go in all)
            {
                if (!InScene(go) || !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) return go;
                foreach (var c in go.m_Components.ToArray())
                    if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
            }
            return null;
        }

        /// <summary>Enabled cameras on active scene objects, in creation order.</summary>
        internal static List<Camera> EnabledCameras()
        {
            var result = new List<Camera>();
            lock (s_Lock)
            {
                foreach (var go in s_GameObjects)
                {
                    if (go.m_Destroyed) continue;
                    foreach (var c in go.m_Components)
                    {
                        if (c is Camera cam && cam.m_Enabled && !cam.m_Destroyed && go.activeInHierarchy && !go.transform.root.gameObject.m_IsPrefabAsset)
                            result.Add(cam);
                    }
                }
            }
            return result;
        }
    }

    /// <summary>Finds and calls message methods by name, private ones included, up the class chain.</summary>
    internal static class Messages
    {
        private static readonly ConcurrentDictionary<(Type, string, int), MethodInfo> s_Methods = new ConcurrentDictionary<(Type, string, int), MethodInfo>();
        private static readonly ConcurrentDictionary<Type, int> s_Order = new ConcurrentDictionary<Type, int>();
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static int ExecutionOrder(Type t) => s_Order.GetOrAdd(t, type =>
        {
            for (var x = type; x != null; x = x.BaseType)
            {
                var a = x.GetCustomAttribute<DefaultExecutionOrder>(false);
                if (a != null) return a.order;
            }
            return 0;
        });

        /// <summary>The most derived method of that name with paramCount parameters (0 or 1).</summary>
        internal static MethodInfo Find(Type type, string name, int paramCount) => s_Methods.GetOrAdd((type, name, paramCount), key =>
        {
            for (var t = key.Item1; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                foreach (var m in t.GetMethods(Flags))
                {
                    if (m.Name != key.Item2 || m.IsGenericMethodDefinition) continue;
                    if (m.GetParameters().Length == key.Item3) return m;
                }
            }
            return null;
        });

        private static object Invoke(object target, MethodInfo m, object[] args)
        {
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return null;
            }
        }

        /// <summary>Calls a parameterless message; a message returning IEnumerator (e.g. Start) runs as a coroutine.</summary>
        internal static bool Send(object target, string name)
        {
            var m = Find(target.GetType(), name, 0);
            if (m == null) return false;
            var result = Invoke(target, m, null);
            if (result is IEnumerator routine && target is MonoBehaviour mb) Coroutines.Start(mb, routine);
            return true;
        }

        /// <summary>Calls a message with one argument when the method takes one, else without.</summary>
        internal static bool SendWithValue(object target, string name, object value)
        {
            var m1 = Find(target.GetType(), name, 1);
            if (m1 != null)
            {
                var p = m1.GetParameters()[0].ParameterType;
                if (value == null || p.IsInstanceOfType(value))
                {
                    object arg = value ?? (p.IsValueType ? Activator.CreateInstance(p) : null);
                    var r = Invoke(target, m1, new[] { arg });
                    if (r is IEnumerator routine && target is MonoBehaviour mb) Coroutines.Start(mb, routine);
                    return true;
                }
            }
            return Send(target, name);
        }

        internal static IEnumerator CallForEnumerator(MonoBehaviour target, string name)
        {
            var m = Find(target.GetType(), name, 0);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType)) return null;
            try
            {
                return (IEnumerator)m.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }
    }

    /// <summary>Frame time: a fixed step of 1/60 s per frame.</summary>
    public static class Time
    {
        private static int s_FrameCount;

        /// <summary>
        /// This stub always returns 1/60 s, whatever time has really passed; Unity's deltaTime is
        /// the measured length of the last frame, scaled by timeScale.
        /// </summary>
        public static float deltaTime => 1f / 60f;

        /// <summary>Frames begun since the start (or the last Player.Reset); 1 during the first frame.</summary>
        public static int frameCount => s_FrameCount;

        internal static void BeginFrame() => s_FrameCount++;

        internal static void Reset() => s_FrameCount = 0;
    }
}
