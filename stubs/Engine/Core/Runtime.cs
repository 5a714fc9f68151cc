// Stand-in for the Unity player loop: object registry, lifecycle messages, Destroy, activation and scene loads, for the .NET build.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace StandIn
{
    /// <summary>
    /// Keeps every GameObject in one list and drives Unity-style messages over it: Awake, OnEnable,
    /// Start, Update, OnDisable and OnDestroy are found by name through reflection and cached per
    /// type. Activation changes, reparenting and enabling all go through Activate, Enable and
    /// Disable, and per-behaviour flags stop any message from being sent twice. While a scene is
    /// being built, activations queue until FlushDeferred runs. Destroy queues objects that
    /// EndOfFrame destroys; after that, a pending scene load replaces every root not marked
    /// DontDestroyOnLoad with what Engine.SceneBuilder builds.
    /// </summary>
    internal static class Runtime
    {
        internal static readonly List<GameObject> s_Objects = new List<GameObject>();
        static readonly List<Object> s_PendingDestroy = new List<Object>();
        static readonly List<MonoBehaviour> s_Deferred = new List<MonoBehaviour>();
        static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();
        internal static int s_BuildDepth;
        static (string name, AsyncOperation op)? s_PendingScene;

        internal static void Register(GameObject go) => s_Objects.Add(go);
        internal static bool IsAsset(GameObject go) => go.transform.root.gameObject.m_IsAsset;
        internal static IEnumerable<GameObject> LiveObjects() => s_Objects.Where(g => !g.m_Destroyed && !IsAsset(g));

        internal static IEnumerable<Object> FindObjects(Type type)
        {
            foreach (var go in LiveObjects().Where(g => g.activeInHierarchy).ToList())
            {
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (var c in go.Own(type)) yield return c;
            }
        }

        // ---- components and lifecycle ----
        internal static Component AddComponent(GameObject go, Type type)
        {
            if (!go) throw new InvalidOperationException("The object of type 'GameObject' has been destroyed but you are still trying to access it.");
            if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
                throw new ArgumentException($"AddComponent: {type} is not a concrete Component type");
            foreach (var req in type.GetCustomAttributes<RequireComponent>(true))
                if (go.GetComponent(req.m_Type0) == null) AddComponent(go, req.m_Type0);
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(go.transform is RectTransform)) ReplaceTransform(go, new RectTransform());
                return go.transform;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            AttachComponent(go, c, true);
            return c;
        }

        internal static void AttachComponent(GameObject go, Component c, bool lifecycle)
        {
            c.m_GameObject = go;
            go.m_Components.Add(c);
            if (lifecycle && c is MonoBehaviour mb && go.activeInHierarchy) Activate(new[] { mb });
        }

        static void ReplaceTransform(GameObject go, Transform t)
        {
            var old = go.transform;
            t.m_GameObject = go; t.CopyFrom(old);
            t.m_Parent = old.m_Parent;
            t.m_Children.AddRange(old.m_Children);
            foreach (var c in t.m_Children) c.m_Parent = t;
            if (old.m_Parent != null) old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = t;
            go.m_Components[0] = t;
            old.m_Destroyed = true;
        }

        // Awake to every component that hasn't had it, then OnEnable to the enabled ones (deferred inside BuildScene).
        internal static void Activate(IEnumerable<MonoBehaviour> list)
        {
            if (s_BuildDepth > 0) { s_Deferred.AddRange(list); return; }
            var all = list.ToList();
            foreach (var c in all)
                if (c && !c.m_Awoken && c.gameObject.activeInHierarchy) { c.m_Awoken = true; Send(c, "Awake"); }
            foreach (var c in all) Enable(c);
        }

        internal static void FlushDeferred()
        {
            var list = s_Deferred.ToList();
            s_Deferred.Clear();
            Activate(list);
        }

        static void Enable(MonoBehaviour c)
        {
            if (!c || !c.m_Awoken || c.m_EnableSent || !c.enabled || !c.gameObject.activeInHierarchy) return;
            c.m_EnableSent = true;
            Send(c, "OnEnable");
        }

        static void Disable(MonoBehaviour c)
        {
            if (!c.m_EnableSent) return;
            c.m_EnableSent = false;
            Send(c, "OnDisable");
        }

        internal static void OnEnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || mb.m_GameObject == null) return;
            if (mb.enabled) Enable(mb); else Disable(mb);
        }

        static List<MonoBehaviour> Behaviours(GameObject root) =>
            root.Hierarchy().SelectMany(g => g.m_Components).OfType<MonoBehaviour>().ToList();

        internal static void SetActive(GameObject go, bool value)
        {
            if (go.m_ActiveSelf == value) return;
            bool was = go.activeInHierarchy;
            go.m_ActiveSelf = value;
            ActivationChanged(go, was);
        }

        static void ActivationChanged(GameObject go, bool was)
        {
            bool now = go.activeInHierarchy;
            if (was == now) return;
            var list = Behaviours(go);
            if (now) { Activate(list); return; }
            foreach (var c in list) { Disable(c); Scheduler.StopAll(c); }
        }

        internal static void Reparent(Transform t, Transform p, bool lifecycle = true)
        {
            bool was = t.gameObject.activeInHierarchy;
            t.m_Parent?.m_Children.Remove(t);
            t.m_Parent = p;
            p?.m_Children.Add(t);
            if (lifecycle) ActivationChanged(t.gameObject, was);
        }

        static readonly HashSet<RectTransform> s_Resizing = new HashSet<RectTransform>();

        // Tells the object's scripts that its rect changed (not again while they are handling it).
        internal static void DimensionsChanged(RectTransform rt)
        {
            if (rt.m_GameObject == null || !rt.gameObject.activeInHierarchy || !s_Resizing.Add(rt)) return;
            try
            {
                foreach (var c in rt.gameObject.m_Components.OfType<MonoBehaviour>().Where(c => c.m_Awoken).ToList())
                    Send(c, "OnRectTransformDimensionsChange");
            }
            finally { s_Resizing.Remove(rt); }
        }

        // Calls a message by name on the runtime type (any access, walking base types), as Unity does.
        internal static object Send(Object target, string message, params object[] args)
        {
            var m = FindMessage(target.GetType(), message, args.Length);
            if (m == null) return null;
            Engine.EnsureContext();
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, target); return null; }
        }

        static MethodInfo FindMessage(Type type, string message, int argc)
        {
            if (s_Methods.TryGetValue((type, message), out var found)) return found;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = type; t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Object) && found == null; t = t.BaseType)
                found = t.GetMethods(flags).FirstOrDefault(m => m.Name == message && m.GetParameters().Length == argc && !m.IsGenericMethodDefinition);
            return s_Methods[(type, message)] = found;
        }

        internal static void Broadcast(string message, params object[] args)
        {
            foreach (var c in LiveObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.m_Components).OfType<MonoBehaviour>().ToList())
                if (c && c.m_Awoken) Send(c, message, args);
        }

        // ---- frame phases ----
        internal static void RunStarts()
        {
            for (bool any = true; any;)
            {
                any = false;
                foreach (var c in Behaviours().Where(c => !c.m_Started && c.m_Awoken).ToList())
                {
                    if (!c || !c.isActiveAndEnabled || c.m_Started) continue;
                    c.m_Started = any = true;
                    if (Send(c, "Start") is IEnumerator routine) c.StartCoroutine(routine);
                }
            }
        }

        internal static void RunUpdates()
        {
            foreach (var c in Behaviours().Where(c => c.m_Started).ToList())
                if (c && c.isActiveAndEnabled) Send(c, "Update");
        }

        static IEnumerable<MonoBehaviour> Behaviours() =>
            LiveObjects().SelectMany(g => g.m_Components).OfType<MonoBehaviour>();

        internal static void EndOfFrame()
        {
            var doomed = s_PendingDestroy.ToList();
            s_PendingDestroy.Clear();
            foreach (var obj in doomed) DestroyNow(obj);
            // The load finishes in the same frame that first sees allowSceneActivation true, and
            // until then progress is set straight to 0.9. Unity instead raises progress step by
            // step while it loads in the background.
            if (s_PendingScene is var (name, op) && op.allowSceneActivation)
            {
                s_PendingScene = null;
                LoadSceneNow(name);
                op.Finish();
            }
            else if (s_PendingScene is var (_, pending)) pending.progress = 0.9f;
        }

        // ---- destruction ----
        internal static void Destroy(Object obj)
        {
            if (obj is null || obj.m_Destroyed || s_PendingDestroy.Contains(obj)) return;
            s_PendingDestroy.Add(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.m_Destroyed) return;
            if (obj is Transform) { Debug.LogError("Destroying the transform component is not permitted; destroy the GameObject instead."); return; }
            if (obj is Component comp)
            {
                if (comp is MonoBehaviour mb) Retire(mb);
                comp.gameObject?.m_Components.Remove(comp);
                comp.m_Destroyed = true;
                return;
            }
            if (!(obj is GameObject go)) { obj.m_Destroyed = true; return; }
            DestroyTrees(new[] { go });
        }

        // Quit: every live object goes, each still there while the others' OnDisable and OnDestroy run.
        internal static void DestroyAll() => DestroyTrees(LiveObjects().Where(g => g.transform.parent == null).ToList());

        static void DestroyTrees(IList<GameObject> roots)
        {
            var tree = roots.SelectMany(r => r.Hierarchy()).ToList();
            foreach (var c in tree.SelectMany(g => g.m_Components).OfType<MonoBehaviour>().ToList()) Retire(c);
            foreach (var go in roots)
            {
                go.transform.m_Parent?.m_Children.Remove(go.transform);
                go.transform.m_Parent = null;
            }
            foreach (var g in tree)
            {
                foreach (var c in g.m_Components) c.m_Destroyed = true;
                g.m_Destroyed = true;
                s_Objects.Remove(g);
            }
        }

        static void Retire(MonoBehaviour c)
        {
            Disable(c);
            Scheduler.StopAll(c);
            if (c.m_Awoken) Send(c, "OnDestroy");
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            if (go.transform.parent != null) { Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects."); return; }
            go.m_DontDestroy = true;
        }

        // ---- scenes ----
        internal static AsyncOperation LoadSceneAsync(string name)
        {
            var op = new AsyncOperation();
            s_PendingScene = (name, op);
            return op;
        }

        static void LoadSceneNow(string name)
        {
            // The old scene's roots are destroyed before the builder is asked for the name, so an
            // unknown scene leaves an empty scene and an error log. Unity reports such a name as
            // soon as LoadSceneAsync is called and keeps the current scene loaded.
            foreach (var root in LiveObjects().Where(g => g.transform.parent == null && !g.m_DontDestroy).ToList()) DestroyNow(root);
            bool ok;
            using (Engine.BuildScene()) ok = Engine.SceneBuilder?.Invoke(name) ?? false;
            if (!ok) Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been added to the build settings.");
        }

        internal static void Reset()
        {
            foreach (var root in s_Objects.Where(g => g.transform.parent == null).ToList()) DestroyNow(root);
            s_Objects.Clear();
            s_PendingDestroy.Clear();
            s_Deferred.Clear();
            s_BuildDepth = 0;
            s_PendingScene = null;
        }
    }

}
