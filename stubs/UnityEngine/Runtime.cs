// Stand-in for the Unity engine: the player loop. It keeps every GameObject, calls the scripts'
// messages by name, runs one frame at a time and applies destroys and scene loads at its end.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class Runtime
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<(string name, Action build)> scenes = new List<(string, Action)>();
        internal static readonly Dictionary<string, List<Object>> resources = new Dictionary<string, List<Object>>();
        internal static Scene activeScene;
        internal static bool quit;
        private static int loadedScenes;
        private static int? pendingScene;
        private static List<Component> deferredAwake;
        private static readonly List<(Object target, float time)> destroyQueue = new List<(Object, float)>();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        internal static bool IsLive(GameObject go) => !go.destroyed && !go.isAsset && go.activeInHierarchy;

        internal static bool IsLive(Component c) =>
            c.IsAlive && c.awoken && IsLive(c.gameObject) && (!(c is Behaviour b) || b.enabled);

        internal static IEnumerable<T> Live<T>() =>
            objects.ToList().SelectMany(o => o.components.ToList()).Where(IsLive).OfType<T>();

        internal static IEnumerable<T> FindAll<T>() where T : Object =>
            objects.Where(IsLive).SelectMany(o => o.components).Where(c => c.IsAlive).OfType<T>();

        internal static void Guard(Action action)
        {
            try { action(); }
            catch (Exception e) { Debug.LogException(e is TargetInvocationException t && t.InnerException != null ? t.InnerException : e); }
        }

        private static MethodInfo Find(Type type, string name, int argCount)
        {
            if (methods.TryGetValue((type, name), out MethodInfo cached)) return cached;
            MethodInfo found = null;
            for (Type t = type; t != null && found == null; t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == argCount);
            return methods[(type, name)] = found;
        }

        internal static object Call(Component c, string name, params object[] args)
        {
            MethodInfo method = c is MonoBehaviour ? Find(c.GetType(), name, args.Length) : null;
            object result = null;
            if (method != null) Guard(() => result = method.Invoke(c, args));
            return result;
        }

        internal static void Send(GameObject go, string name, params object[] args)
        {
            // This stub skips disabled scripts for every message, trigger events included, while
            // Unity also sends trigger and collision events to disabled MonoBehaviours.
            foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToList())
                if (mb.IsAlive && mb.awoken && mb.enabled) Call(mb, name, args);
        }

        internal static void Activate(Component c)
        {
            if (c.gameObject.isAsset) return;
            if (deferredAwake != null) deferredAwake.Add(c);
            else if (c.gameObject.activeInHierarchy) Awake(c);
        }

        private static void Awake(Component c)
        {
            if (c.awoken || !c.IsAlive) return;
            c.awoken = true;
            Call(c, "Awake");
            if (c is Behaviour b && b.enabled && c.IsAlive) Call(c, "OnEnable");
        }

        internal static void ActivationChanged(GameObject go, bool active)
        {
            if (go.isAsset || deferredAwake != null) return;
            foreach (Component c in go.GetComponentsInChildren<Component>(true).Where(c => c.gameObject.activeInHierarchy == active))
            {
                if (active && !c.awoken) Awake(c);
                else if (c.awoken && c is Behaviour b && b.enabled) Call(c, active ? "OnEnable" : "OnDisable");
            }
        }

        internal static void MarkAsset(GameObject go)
        {
            go.isAsset = true;
            foreach (Transform child in go.transform) MarkAsset(child.gameObject);
        }

        internal static void QueueDestroy(Object target, float delay)
        {
            if (target != null) destroyQueue.Add((target, Time.time + delay));
        }

        private static void DestroyNow(Object target)
        {
            if (target == null) return;
            if (target is GameObject go)
            {
                foreach (Transform child in go.transform) DestroyNow(child.gameObject);
                foreach (Component c in go.components.ToList()) DestroyNow(c);
                go.destroyed = true;
                go.transform.parent?.children.Remove(go.transform);
                objects.Remove(go);
                return;
            }
            if (!(target is Component component))
            {
                target.destroyed = true;
                return;
            }
            if (component.awoken && component.gameObject.activeInHierarchy && component is Behaviour b && b.enabled) Call(component, "OnDisable");
            if (component.awoken) Call(component, "OnDestroy");
            component.destroyed = true;
        }

        internal static void LoadScene(int index)
        {
            foreach (GameObject go in objects.Where(o => !o.kept && !o.isAsset && o.transform.parent == null).ToList()) DestroyNow(go);
            destroyQueue.Clear();
            activeScene = new Scene(scenes[index].name, index, ++loadedScenes);
            deferredAwake = new List<Component>();
            try { Guard(scenes[index].build); }
            finally
            {
                List<Component> toWake = deferredAwake;
                deferredAwake = null;
                foreach (Component c in toWake.Where(c => c.gameObject.activeInHierarchy)) Awake(c);
            }
        }

        internal static void RequestLoad(int index) => pendingScene = index;

        internal static void Frame()
        {
            Time.Advance();
            foreach (Component c in objects.ToList().SelectMany(o => o.components.ToList()).Where(c => !c.started && IsLive(c)))
            {
                c.started = true;
                c.OnEngineStart();
                Call(c, "Start");
            }
            foreach (Component c in Live<Component>()) Guard(c.OnEngineTick);
            // Physics runs once per frame here at the fixed delta, and no FixedUpdate is sent,
            // while Unity steps physics in a fixed-timestep loop that can run zero or several
            // times a frame, with FixedUpdate before each step.
            Guard(Physics2DSystem.Step);
            foreach (Component c in Live<MonoBehaviour>()) if (c.started && IsLive(c)) Call(c, "Update");
            Coroutines.Advance();
            foreach (Component c in Live<MonoBehaviour>()) if (c.started && IsLive(c)) Call(c, "LateUpdate");
            Guard(RenderSystem.RenderFrame);
            // Queued destroys take effect after rendering here, while Unity carries out a due
            // Destroy after the current Update loop but before rendering.
            foreach (var entry in destroyQueue.Where(e => e.time <= Time.time + 1e-4f).ToList())
            {
                destroyQueue.Remove(entry);
                DestroyNow(entry.target);
            }
            if (pendingScene is int next)
            {
                pendingScene = null;
                LoadScene(next);
            }
            Input.EndFrame();
        }

        internal static void Reset()
        {
            foreach (GameObject go in objects.ToList()) DestroyNow(go);
            objects.Clear();
            scenes.Clear();
            resources.Clear();
            destroyQueue.Clear();
            Coroutines.StopAll(null);
            pendingScene = null;
            quit = false;
            activeScene = default;
            Time.Reset();
            Input.Reset();
        }
    }
}
