// Stand-in for the Unity engine's player loop (UnityEngine is not available here). It calls the scripts'
// Awake/OnEnable when a component is added to an active object, Start before its first Update, Update,
// coroutines, LateUpdate, OnDisable/OnDestroy, and destroys objects at the end of the frame.
// PlayerLoop.Step/RunUntil are the one non-Unity entry: the host's part and the tests run frames with them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Time
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();

        public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float timeScale = 1f;
        public static float fixedDeltaTime = 0.02f;
        public static float maximumDeltaTime = 0.3333333f;
    }

    public static class PlayerLoop
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly Dictionary<string, MethodInfo> magic = new Dictionary<string, MethodInfo>();
        static int deferDepth;
        static List<GameObject> deferred = new List<GameObject>();
        static bool inStep;
        static string pendingLevel;
        static float lastFrameStart = -1f;

        /// <summary>The last exception a script threw inside the loop (Unity logs it and goes on).</summary>
        public static Exception lastException;

        /// <summary>Runs one frame: Start, Update, coroutines, LateUpdate, then the end-of-frame destroys and level load.</summary>
        public static void Step()
        {
            if (Application.targetFrameRate > 0 && lastFrameStart >= 0)
            {
                float wait = lastFrameStart + 1f / Application.targetFrameRate - Time.realtimeSinceStartup;
                if (wait > 0)
                    Thread.Sleep((int)(wait * 1000));
            }
            float now = Time.realtimeSinceStartup;
            float dt = lastFrameStart < 0 ? 0.02f : Math.Min(now - lastFrameStart, Time.maximumDeltaTime);
            lastFrameStart = now;
            Time.deltaTime = dt * Time.timeScale;
            Time.time += Time.deltaTime;
            Time.frameCount++;

            inStep = true;
            try
            {
                // Unity also runs FixedUpdate at fixed time steps; this frame has no such pass.
                foreach (MonoBehaviour mb in behaviours.ToArray())
                {
                    if (Runs(mb) && !mb.started)
                    {
                        mb.started = true;
                        IEnumerator routine = CallMagic(mb, "Start") as IEnumerator;
                        if (routine != null)
                            StartCoroutine(mb, routine);
                    }
                }
                foreach (MonoBehaviour mb in behaviours.ToArray())
                    if (Runs(mb) && mb.started)
                        CallMagic(mb, "Update");
                foreach (Coroutine co in coroutines.ToArray())
                {
                    if (!co.done && (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy))
                        co.done = true;
                    if (!co.done && Ready(co))
                        Advance(co);
                }
                coroutines.RemoveAll(c => c.done);
                foreach (MonoBehaviour mb in behaviours.ToArray())
                    if (Runs(mb) && mb.started)
                        CallMagic(mb, "LateUpdate");
            }
            finally
            {
                inStep = false;
            }
            while (destroyQueue.Count > 0)
            {
                Object obj = destroyQueue[0];
                destroyQueue.RemoveAt(0);
                DestroyNow(obj);
            }
            if (pendingLevel != null)
            {
                string level = pendingLevel;
                pendingLevel = null;
                LoadLevel(level);
            }
        }

        /// <summary>Runs frames until done answers true; false when timeoutSec of real time pass first.</summary>
        public static bool RunUntil(Func<bool> done, float timeoutSec = 30f)
        {
            float end = Time.realtimeSinceStartup + timeoutSec;
            while (!done())
            {
                if (Time.realtimeSinceStartup > end)
                    return false;
                Step();
            }
            return true;
        }

        /// <summary>Destroys every object, kept ones included, and drops all coroutines (for tests).</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray())
                if (!go.destroyed && go.transform.parent == null)
                    DestroyNow(go);
            coroutines.Clear();
            destroyQueue.Clear();
            pendingLevel = null;
        }

        static bool Runs(MonoBehaviour mb)
        {
            return !mb.destroyed && mb.awoken && mb.enabled && mb.gameObject.activeInHierarchy;
        }

        internal static void Register(GameObject go)
        {
            objects.Add(go);
            if (deferDepth > 0)
                deferred.Add(go);
        }

        internal static void ComponentAdded(Component c)
        {
            if (c is MonoBehaviour)
                behaviours.Add((MonoBehaviour)c);
            if (deferDepth == 0 && c.gameObject.activeInHierarchy)
                Awaken(c);
        }

        static void Awaken(Component c)
        {
            if (!c.awoken)
            {
                c.awoken = true;
                if (c is MonoBehaviour)
                    CallMagic(c, "Awake");
            }
            if (!c.destroyed && (!(c is Behaviour) || ((Behaviour)c).enabled) && c.gameObject.activeInHierarchy)
                Enable(c);
        }

        internal static void Enable(Component c)
        {
            if (c is MonoBehaviour)
                CallMagic(c, "OnEnable");
            else
                c.EngineEnable();
        }

        internal static void Disable(Component c)
        {
            if (c is MonoBehaviour)
                CallMagic(c, "OnDisable");
            else
                c.EngineDisable();
        }

        static List<GameObject> Subtree(GameObject root)
        {
            List<GameObject> list = new List<GameObject>();
            Stack<Transform> stack = new Stack<Transform>();
            stack.Push(root.transform);
            while (stack.Count > 0)
            {
                Transform t = stack.Pop();
                list.Add(t.gameObject);
                for (int i = t.children.Count - 1; i >= 0; i--)
                    stack.Push(t.children[i]);
            }
            return list;
        }

        /// <summary>Applies a change that may activate or deactivate part of a hierarchy, with the callbacks Unity gives.</summary>
        internal static void ChangeActive(GameObject root, Action change)
        {
            List<GameObject> tree = Subtree(root);
            bool[] before = tree.Select(g => g.activeInHierarchy).ToArray();
            change();
            for (int i = 0; i < tree.Count; i++)
            {
                GameObject g = tree[i];
                bool now = g.activeInHierarchy;
                if (now == before[i] || deferDepth > 0)
                    continue;
                foreach (Component c in g.components.ToArray())
                {
                    if (now)
                        Awaken(c);
                    else if (c.awoken && (!(c is Behaviour) || ((Behaviour)c).enabled))
                        Disable(c);
                }
                if (!now)
                    foreach (Coroutine co in coroutines)
                        if (co.owner.gameObject == g)
                            co.done = true;
            }
        }

        static void BeginDefer()
        {
            if (deferDepth++ == 0)
                deferred = new List<GameObject>();
        }

        static void EndDefer()
        {
            if (--deferDepth > 0)
                return;
            foreach (GameObject g in deferred)
                if (g.activeInHierarchy)
                    foreach (Component c in g.components.ToArray())
                        Awaken(c);
        }

        internal static void QueueDestroy(Object obj)
        {
            if (obj != null && !destroyQueue.Contains(obj))
                destroyQueue.Add(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null)
                return;
            GameObject go = obj as GameObject;
            if (go != null)
            {
                if (go.transform.parent != null)
                    go.transform.parent.children.Remove(go.transform);
                List<GameObject> tree = Subtree(go);
                foreach (GameObject g in tree)
                {
                    bool active = g.activeInHierarchy;
                    foreach (Component c in g.components.ToArray())
                        DestroyComponent(c, active);
                    g.destroyed = true;
                    objects.Remove(g);
                }
                return;
            }
            Component comp = obj as Component;
            if (comp != null)
            {
                // Destroying a Transform is silently skipped here; Unity refuses it and logs an
                // error.
                if (!(comp is Transform))
                {
                    DestroyComponent(comp, comp.gameObject.activeInHierarchy);
                    comp.gameObject.components.Remove(comp);
                }
                return;
            }
            if (obj is ScriptableObject)
                CallMagic(obj, "OnDestroy");
            obj.destroyed = true;
        }

        static void DestroyComponent(Component c, bool active)
        {
            if (c.destroyed)
                return;
            if (active && c.awoken && (!(c is Behaviour) || ((Behaviour)c).enabled))
                Disable(c);
            if (c.awoken && c is MonoBehaviour)
                CallMagic(c, "OnDestroy");
            c.destroyed = true;
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
            {
                behaviours.Remove(mb);
                foreach (Coroutine co in coroutines)
                    if (co.owner == mb)
                        co.done = true;
            }
        }

        internal static Object[] FindObjects(Type type)
        {
            if (type == typeof(GameObject))
                return objects.Where(g => g.activeInHierarchy).ToArray();
            return objects.Where(g => g.activeInHierarchy)
                .SelectMany(g => g.components)
                .Where(c => !c.destroyed && type.IsInstanceOfType(c))
                .ToArray();
        }

        internal static Object Clone(Object original)
        {
            GameObject go = original as GameObject;
            Component comp = original as Component;
            if (go == null && comp == null)
                return original.Copy();
            GameObject source = go ?? comp.gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject clone;
            BeginDefer();
            try
            {
                clone = CloneTree(source, null, map);
                foreach (KeyValuePair<Object, Object> pair in map.ToArray())
                    if (pair.Key is Component)
                        CopyFields((Component)pair.Key, (Component)pair.Value, map);
                clone.name = source.name + "(Clone)";
            }
            finally
            {
                EndDefer();
            }
            return go != null ? (Object)clone : map[comp];
        }

        static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name);
            copy.activeField = source.activeField;
            copy.layer = source.layer;
            copy.tag = source.tag;
            map[source] = copy;
            map[source.transform] = copy.transform;
            if (parent != null)
                copy.transform.SetParent(parent, false);
            foreach (Component c in source.components)
                if (!(c is Transform) && !c.destroyed)
                    map[c] = copy.components.FirstOrDefault(x => x.GetType() == c.GetType() && !map.ContainsValue(x)) ?? copy.AddComponent(c.GetType());
            foreach (Transform child in source.transform.children)
                CloneTree(child.gameObject, copy.transform, map);
            return copy;
        }

        static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            if (src is Transform)
            {
                Transform s = (Transform)src, d = (Transform)dst;
                d.localPosition = s.localPosition;
                d.localRotation = s.localRotation;
                d.localScale = s.localScale;
                return;
            }
            // Every declared instance field is copied, public or private, serialized or not.
            // Reference values other than engine objects, arrays of them and generic lists of them
            // are shared with the source. Unity's Instantiate copies only serialized fields and
            // gives nested serializable objects copies of their own.
            for (Type t = src.GetType(); t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    f.SetValue(dst, Remap(f.GetValue(src), map));
            }
            if (dst is MonoBehaviour)
                ((MonoBehaviour)dst).started = false;
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            Object o = value as Object;
            if (o != null)
                return map.ContainsKey(o) ? map[o] : o;
            Array array = value as Array;
            if (array != null && typeof(Object).IsAssignableFrom(array.GetType().GetElementType()))
            {
                Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                    copy.SetValue(Remap(array.GetValue(i), map), i);
                return copy;
            }
            IList list = value as IList;
            if (list != null && value.GetType().IsGenericType && typeof(Object).IsAssignableFrom(value.GetType().GetGenericArguments()[0]))
            {
                IList copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list)
                    copy.Add(Remap(item, map));
                return copy;
            }
            return value;
        }

        internal static void RequestLoad(string name)
        {
            if (inStep)
                pendingLevel = name;
            else
                LoadLevel(name);
        }

        static void LoadLevel(string name)
        {
            Action build = Application.Scene(name);
            foreach (GameObject go in objects.ToArray())
                if (!go.destroyed && !go.isAsset && go.transform.parent == null && !go.keepOnLoad)
                    DestroyNow(go);
            Application.loadedLevelName = name;
            BeginDefer();
            try
            {
                build();
            }
            finally
            {
                EndDefer();
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine();
            co.owner = owner;
            co.routine = routine;
            co.stack.Push(routine);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, IEnumerator routine, Coroutine which)
        {
            foreach (Coroutine co in coroutines)
            {
                if (co.owner == owner && (which == null || co == which) && (routine == null || co.routine == routine))
                    co.done = true;
            }
        }

        static bool Ready(Coroutine co)
        {
            object w = co.waitFor;
            if (w is Coroutine)
                return ((Coroutine)w).done;
            if (w is WaitForSeconds)
                return Time.time >= co.resumeTime;
            if (w is WWW)
                return ((WWW)w).isDone;
            // Any other yielded value, null included, resumes in the next frame's coroutine pass.
            // In Unity some yield instructions, such as WaitForEndOfFrame, resume at other points
            // of the frame.
            return co.lastFrame < Time.frameCount;
        }

        static void Advance(Coroutine co)
        {
            co.lastFrame = Time.frameCount;
            while (!co.done)
            {
                if (co.stack.Count == 0)
                {
                    co.done = true;
                    return;
                }
                IEnumerator top = co.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    lastException = e;
                    Debug.LogException(e);
                    co.done = true;
                    return;
                }
                if (!moved)
                {
                    co.stack.Pop();
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator)
                {
                    co.stack.Push((IEnumerator)current);
                    continue;
                }
                co.waitFor = current;
                if (current is WaitForSeconds)
                    co.resumeTime = Time.time + ((WaitForSeconds)current).seconds;
                return;
            }
        }

        static MethodInfo FindMethod(Type type, string name, bool withArgument)
        {
            string key = type.AssemblyQualifiedName + ":" + name + ":" + withArgument;
            MethodInfo found;
            if (magic.TryGetValue(key, out found))
                return found;
            for (Type t = type; t != null && found == null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    int n = m.GetParameters().Length;
                    if (m.Name == name && (n == 0 || (withArgument && n == 1)) && !m.IsAbstract)
                    {
                        found = m;
                        break;
                    }
                }
            }
            magic[key] = found;
            return found;
        }

        static object Invoke(MethodInfo m, object target, object argument)
        {
            try
            {
                return m.Invoke(target, m.GetParameters().Length == 0 ? null : new object[] { argument });
            }
            catch (TargetInvocationException e)
            {
                lastException = e.InnerException;
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        /// <summary>Calls a Unity message (Awake, Update...) the object declares, public or not.</summary>
        internal static object CallMagic(object target, string name)
        {
            MethodInfo m = FindMethod(target.GetType(), name, false);
            return m == null ? null : Invoke(m, target, null);
        }

        internal static void CallMessage(MonoBehaviour target, string name, object value)
        {
            MethodInfo m = FindMethod(target.GetType(), name, true);
            if (m != null)
                Invoke(m, target, value);
        }
    }
}
