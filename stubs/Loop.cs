// Stand-in for UnityEngine's player loop, lifecycle messages, coroutines, Time and Input (no engine on this machine).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        public static float frameTime = 0.02f;

        public static bool hasQuit { get; private set; }

        internal static readonly List<GameObject> liveObjects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<GameObject> held = new List<GameObject>();
        internal static int holdDepth;
        internal static bool inFrame;
        internal static int frameCount;
        private static readonly List<KeyValuePair<Object, double>> pendingDestroys = new List<KeyValuePair<Object, double>>();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        private static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        public static void Frame()
        {
            if (hasQuit) return;
            inFrame = true;
            try
            {
                frameCount++;
                // Each frame advances by the fixed frameTime scaled by timeScale, not by measured
                // wall time as in Unity, and Unity's cap of deltaTime at Time.maximumDeltaTime is
                // not applied.
                Time.deltaTime = frameTime * Time.timeScale;
                Time.now += Time.deltaTime;
                RunStarts();
                float delta = Time.deltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                // Every fixed step the scaled time calls for runs in this frame; Unity caps the
                // catch-up at Time.maximumDeltaTime, so after a long frame it runs fewer
                // FixedUpdate calls than this loop.
                while (Time.fixedDeltaTime > 0f && Time.fixedNow + Time.fixedDeltaTime <= Time.now + 1e-6)
                {
                    Time.fixedNow += Time.fixedDeltaTime;
                    CallAll("FixedUpdate");
                }
                Time.deltaTime = delta;
                RunStarts();
                CallAll("Update");
                RunCoroutines();
                CallAll("LateUpdate");
                ProcessDestroys();
                SceneManager.EndOfFrame();
                behaviours.RemoveAll(b => b.destroyed);
                liveObjects.RemoveAll(g => g.destroyed);
                coroutines.RemoveAll(c => c.done);
                Input.EndFrame();
            }
            finally
            {
                inFrame = false;
            }
        }

        public static void Run(float seconds)
        {
            int frames = (int)Math.Ceiling(seconds / (double)frameTime - 1e-4);
            for (int i = 0; i < frames; i++) Frame();
        }

        public static void Reset()
        {
            foreach (GameObject g in liveObjects.ToArray())
            {
                if (!g.destroyed && g.tr.parentTr is null) DestroyNow(g);
            }
            liveObjects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            held.Clear();
            pendingDestroys.Clear();
            holdDepth = 0;
            inFrame = false;
            hasQuit = false;
            frameCount = 0;
            Time.Clear();
            Input.Clear();
            SceneManager.Clear();
            Resources.ClearCache();
        }

        // At Application.Quit the engine runs no more frames, tells the live behaviours, and tears the scene down:
        // the live objects are disabled one by one in hierarchy order, those not reached yet still active.
        internal static void Quit()
        {
            hasQuit = true;
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (Runs(b)) Send(b, "OnApplicationQuit");
            }
            // Only OnDisable is sent while tearing down here; Unity also sends OnDestroy to the
            // scene's objects when the application quits.
            foreach (GameObject g in liveObjects.Where(r => r.tr.parentTr is null).SelectMany(r => r.Tree()).ToList())
            {
                if (g.destroyed || !g.hierActive || !CanRun(g)) continue;
                g.hierActive = false;
                foreach (Component c in g.components.ToArray()) Deactivate(c, true);
            }
        }

        internal static void Register(GameObject go)
        {
            if (go.isAsset) return;
            liveObjects.Add(go);
            if (holdDepth > 0)
            {
                go.isHeld = true;
                held.Add(go);
            }
        }

        internal static bool CanRun(GameObject go)
        {
            return !(go is null) && !go.destroyed && !go.isAsset && !go.isHeld;
        }

        // Lifecycle held back while a scene builds or a copy is made; Release runs it afterwards.
        internal static int Hold()
        {
            holdDepth++;
            return held.Count;
        }

        internal static void Release(int from, IEnumerable<GameObject> first)
        {
            holdDepth--;
            if (holdDepth > 0) return;
            from = Math.Min(from, held.Count);
            List<GameObject> list = held.GetRange(from, held.Count - from);
            held.RemoveRange(from, held.Count - from);
            foreach (GameObject g in list) g.isHeld = false;
            foreach (GameObject root in first)
            {
                if (root is null || root.destroyed) continue;
                foreach (GameObject g in root.Tree()) ActivateObject(g);
            }
            foreach (GameObject g in list) ActivateObject(g);
        }

        private static void ActivateObject(GameObject g)
        {
            if (g.destroyed || !g.hierActive) return;
            foreach (Component c in g.components.ToArray()) Activate(c);
        }

        internal static void Activate(Component c)
        {
            GameObject go = c.go;
            if (c.destroyed || !CanRun(go) || !go.hierActive || !(c is Behaviour b)) return;
            if (!b.awoken)
            {
                b.awoken = true;
                Send(b, "Awake");
            }
            if (b.enabled && !b.enabledCalled && !b.destroyed && go.hierActive && !go.destroyed)
            {
                b.enabledCalled = true;
                Send(b, "OnEnable");
            }
        }

        private static void Deactivate(Component c, bool objectGoingInactive)
        {
            if (!(c is Behaviour b)) return;
            if (objectGoingInactive && b is MonoBehaviour mb) mb.StopAllCoroutines();
            if (b.enabledCalled)
            {
                b.enabledCalled = false;
                Send(b, "OnDisable");
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b.destroyed || !CanRun(b.go) || !b.go.hierActive) return;
            if (b.enabled) Activate(b);
            else Deactivate(b, false);
        }

        internal static void UpdateActive(GameObject go)
        {
            var changed = new List<GameObject>();
            CollectChanges(go, changed);
            foreach (GameObject g in changed)
            {
                bool now = g.hierActive;
                foreach (Component c in g.components.ToArray())
                {
                    if (g.hierActive != now) break;
                    if (now) Activate(c);
                    else if (CanRun(g)) Deactivate(c, true);
                }
            }
        }

        private static void CollectChanges(GameObject go, List<GameObject> changed)
        {
            Transform p = go.tr.parentTr;
            bool now = go.activeState && (p is null || p.go.hierActive);
            if (now == go.hierActive) return;
            go.hierActive = now;
            changed.Add(go);
            foreach (Transform child in go.tr.children.ToArray()) CollectChanges(child.go, changed);
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (obj is null || obj.destroyed) return;
            pendingDestroys.Add(new KeyValuePair<Object, double>(obj, Time.now + Math.Max(0f, t)));
        }

        private static void ProcessDestroys()
        {
            while (true)
            {
                var due = pendingDestroys.Where(p => p.Value <= Time.now + 1e-6).ToList();
                if (due.Count == 0) return;
                pendingDestroys.RemoveAll(p => p.Value <= Time.now + 1e-6);
                foreach (var p in due) DestroyNow(p.Key);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            if (obj is GameObject go)
            {
                List<GameObject> tree = go.Tree().ToList();
                var wasActive = tree.Where(g => g.hierActive && CanRun(g)).ToList();
                foreach (GameObject g in tree) g.hierActive = false;
                foreach (GameObject g in wasActive)
                {
                    foreach (Component c in g.components.ToArray()) Deactivate(c, true);
                }
                foreach (GameObject g in tree)
                {
                    foreach (Component c in g.components.ToArray())
                    {
                        if (c is MonoBehaviour mb) mb.StopAllCoroutines();
                        if (c is Behaviour b && b.awoken && CanRun(g)) Send(b, "OnDestroy");
                    }
                }
                foreach (GameObject g in tree)
                {
                    g.destroyed = true;
                    foreach (Component c in g.components) c.destroyed = true;
                }
                Transform parent = go.tr.parentTr;
                if (!(parent is null)) parent.children.Remove(go.tr);
            }
            else if (obj is Component c)
            {
                if (c is Transform)
                {
                    Debug.LogError("Destroying the Transform component is not allowed; destroy the GameObject instead.");
                    return;
                }
                if (CanRun(c.go))
                {
                    if (c.go.hierActive) Deactivate(c, true);
                    if (c is Behaviour b && b.awoken) Send(b, "OnDestroy");
                }
                if (c is MonoBehaviour mb) mb.StopAllCoroutines();
                c.destroyed = true;
                c.go?.components.Remove(c);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        private static void RunStarts()
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (!b.started && Runs(b))
                {
                    b.started = true;
                    Send(b, "Start");
                }
            }
        }

        private static void CallAll(string message)
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (!b.started || !Runs(b)) continue;
                MethodInfo m = FindMessage(b.GetType(), message);
                if (m != null) Invoke(b, m);
            }
        }

        private static bool Runs(Behaviour b)
        {
            return !b.destroyed && b.enabledCalled && b.enabled && b.go.hierActive && CanRun(b.go);
        }

        internal static MethodInfo FindMessage(Type type, string name)
        {
            MethodInfo found;
            if (methods.TryGetValue((type, name), out found)) return found;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
            {
                found = t.GetMethod(name, flags, null, Type.EmptyTypes, null);
                if (found != null) break;
            }
            methods[(type, name)] = found;
            return found;
        }

        internal static void Send(Object target, string message)
        {
            if (target is Component && !(target is MonoBehaviour)) return;
            MethodInfo m = FindMessage(target.GetType(), message);
            if (m != null) Invoke(target, m);
        }

        private static void Invoke(Object target, MethodInfo m)
        {
            try
            {
                object result = m.Invoke(target, null);
                if (result is IEnumerator routine && target is MonoBehaviour mb) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                LogException(e.InnerException ?? e);
            }
        }

        internal static void LogException(Exception e)
        {
            Debug.LogError(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null)
            {
                Debug.LogError("StartCoroutine: routine is null");
                return null;
            }
            if (owner.destroyed || !CanRun(owner.go) || !owner.go.hierActive)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, root = routine };
            c.stack.Push(routine);
            owner.routines.Add(c);
            coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void FinishCoroutine(Coroutine c)
        {
            c.done = true;
            c.owner.routines.Remove(c);
        }

        private static void Step(Coroutine c)
        {
            c.lastStep = frameCount;
            c.wait = null;
            while (!c.done)
            {
                IEnumerator top = c.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    LogException(e);
                    FinishCoroutine(c);
                    return;
                }
                if (c.done) return;
                if (!more)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) FinishCoroutine(c);
                    continue;
                }
                object yielded = top.Current;
                if (yielded is IEnumerator nested && !(yielded is CustomYieldInstruction))
                {
                    c.stack.Push(nested);
                    continue;
                }
                if (yielded is WaitForSeconds w) c.wakeTime = Time.now + w.seconds;
                c.wait = yielded;
                return;
            }
        }

        private static void RunCoroutines()
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.done || c.lastStep == frameCount) continue;
                if (c.owner.destroyed || !c.owner.go.hierActive)
                {
                    FinishCoroutine(c);
                    continue;
                }
                bool ready;
                switch (c.wait)
                {
                    case WaitForSeconds _: ready = Time.now >= c.wakeTime - 1e-6; break;
                    case Coroutine other: ready = other.done; break;
                    case CustomYieldInstruction custom: ready = !custom.keepWaiting; break;
                    case AsyncOperation op: ready = op.isDone; break;
                    default: ready = true; break;
                }
                if (ready) Step(c);
            }
        }

        // Instantiate: deep copy of a GameObject tree, references inside the tree pointing at the copies.
        internal static Object Clone(Object original, Transform parent, bool worldPositionStays)
        {
            if (original is null) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject srcRoot = original as GameObject ?? (original as Component)?.go;
            if (srcRoot is null)
            {
                Object copy = original.CloneRaw();
                copy.name = original.name + "(Clone)";
                RemapFields(copy, map);
                if (copy is ScriptableObject)
                {
                    Send(copy, "Awake");
                    Send(copy, "OnEnable");
                }
                return copy;
            }
            int from = Hold();
            GameObject root = null;
            try
            {
                root = CopyTree(srcRoot, map);
                root.name = srcRoot.name + "(Clone)";
                foreach (object copy in map.Values.ToArray())
                {
                    if (copy is Component c && !(c is Transform)) RemapFields(c, map);
                }
                if (parent is null || parent.destroyed)
                {
                    root.tr.localPosition = worldPositionStays ? srcRoot.tr.position : srcRoot.tr.localPosition;
                    root.tr.localEulerAngles = worldPositionStays ? srcRoot.tr.eulerAngles : srcRoot.tr.localEulerAngles;
                }
                else
                {
                    root.tr.parentTr = parent;
                    parent.children.Add(root.tr);
                    if (worldPositionStays)
                    {
                        root.tr.position = srcRoot.tr.position;
                        root.tr.eulerAngles = srcRoot.tr.eulerAngles;
                    }
                }
                root.RecomputeActive();
                if (srcRoot.isAsset) SlotFiller.FillObject(root);
            }
            finally
            {
                Release(from, root is null ? Array.Empty<GameObject>() : new[] { root });
            }
            return (Object)map[original];
        }

        private static GameObject CopyTree(GameObject src, Dictionary<object, object> map)
        {
            var copy = new GameObject(src.name);
            map[src] = copy;
            copy.components.Clear();
            foreach (Component c in src.components)
            {
                var cc = (Component)c.CloneRaw();
                cc.go = copy;
                copy.components.Add(cc);
                map[c] = cc;
                if (cc is Transform t) copy.tr = t;
                if (cc is MonoBehaviour mb) behaviours.Add(mb);
            }
            copy.activeState = src.activeState;
            foreach (Transform child in src.tr.children)
            {
                GameObject childCopy = CopyTree(child.go, map);
                childCopy.tr.parentTr = copy.tr;
                copy.tr.children.Add(childCopy.tr);
            }
            return copy;
        }

        private static void RemapFields(object target, Dictionary<object, object> map)
        {
            foreach (FieldInfo f in InstanceFields(target.GetType()))
            {
                object value = f.GetValue(target);
                object copy = CopyValue(value, IsSerialized(f), map);
                if (!ReferenceEquals(copy, value)) f.SetValue(target, copy);
            }
        }

        private static object CopyValue(object value, bool deep, Dictionary<object, object> map)
        {
            if (value == null) return null;
            object mapped;
            if (map.TryGetValue(value, out mapped)) return mapped;
            if (value is Object) return value;
            Type type = value.GetType();
            if (value is Array array)
            {
                var copy = (Array)array.Clone();
                map[value] = copy;
                if (type.GetElementType().IsValueType) return copy;
                for (int i = 0; i < copy.Length; i++) copy.SetValue(CopyValue(copy.GetValue(i), deep, map), i);
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(type, value);
                map[value] = copy;
                if (type.GetGenericArguments()[0].IsValueType) return copy;
                for (int i = 0; i < copy.Count; i++) copy[i] = CopyValue(copy[i], deep, map);
                return copy;
            }
            if (value is UnityEventBase)
            {
                // Runtime listeners are not copied, as in the engine.
                object fresh = type.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(type) : value;
                map[value] = fresh;
                return fresh;
            }
            if (!deep || !IsPlainSerializable(type)) return value;
            object clone = MemberwiseCloneMethod.Invoke(value, null);
            map[value] = clone;
            RemapFields(clone, map);
            return clone;
        }

        private static readonly MethodInfo MemberwiseCloneMethod =
            typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

#pragma warning disable SYSLIB0050
        internal static bool IsPlainSerializable(Type type)
        {
            return type.IsClass && !type.IsAbstract && (type.Attributes & TypeAttributes.Serializable) != 0
                && type != typeof(string) && !typeof(Delegate).IsAssignableFrom(type) && !typeof(Object).IsAssignableFrom(type)
                && !(type.Namespace ?? "").StartsWith("System");
        }

        internal static bool IsSerialized(FieldInfo f)
        {
            return (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsNotSerialized && !f.IsInitOnly && !f.IsLiteral && !f.IsStatic;
        }
#pragma warning restore SYSLIB0050

        // Instance fields of a type and its bases, leaving out the bookkeeping of this stand-in's core classes.
        internal static FieldInfo[] InstanceFields(Type type)
        {
            FieldInfo[] fields;
            if (fieldCache.TryGetValue(type, out fields)) return fields;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component)
                && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Transform); t = t.BaseType)
            {
                list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
            }
            fields = list.ToArray();
            fieldCache[type] = fields;
            return fields;
        }
    }

    public class Time
    {
        internal static double now;
        internal static double fixedNow;

        public static float time
        {
            // This always gives the frame clock, even inside FixedUpdate; Unity returns
            // Time.fixedTime when Time.time is read from FixedUpdate.
            get { return (float)now; }
        }

        public static float deltaTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;

        internal static void Clear()
        {
            now = 0;
            fixedNow = 0;
            deltaTime = 0f;
            fixedDeltaTime = 0.02f;
            timeScale = 1f;
        }
    }

    public class Input
    {
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        private static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        /// <summary>
        /// Settable so input can be fed in; Unity's Input.mousePosition is read-only.
        /// </summary>
        public static Vector3 mousePosition { get; set; }

        public static bool GetKey(KeyCode key)
        {
            return held.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return down.Contains(key);
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return up.Contains(key);
        }

        public static bool GetMouseButton(int button)
        {
            return GetKey(KeyCode.Mouse0 + button);
        }

        public static bool GetMouseButtonDown(int button)
        {
            return GetKeyDown(KeyCode.Mouse0 + button);
        }

        public static bool GetMouseButtonUp(int button)
        {
            return GetKeyUp(KeyCode.Mouse0 + button);
        }

        public static float GetAxis(string axisName)
        {
            float value;
            // An axis never set gives 0 and a set value comes back unsmoothed; Unity reads axes
            // from its input settings, smooths them, and throws an ArgumentException for an axis
            // name that is not set up.
            return axes.TryGetValue(axisName, out value) ? value : 0f;
        }

        public static void PressKey(KeyCode key, bool hold = false)
        {
            down.Add(key);
            held.Add(key);
            if (!hold) pressed.Add(key);
        }

        public static void ReleaseKey(KeyCode key)
        {
            if (held.Remove(key)) up.Add(key);
        }

        public static void SetAxis(string name, float value)
        {
            axes[name] = value;
        }

        internal static void EndFrame()
        {
            down.Clear();
            up.Clear();
            foreach (KeyCode key in pressed)
            {
                held.Remove(key);
                up.Add(key);
            }
            pressed.Clear();
        }

        internal static void Clear()
        {
            held.Clear();
            down.Clear();
            up.Clear();
            pressed.Clear();
            axes.Clear();
            mousePosition = Vector3.zero;
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal double wakeTime;
        internal int lastStep;
        internal bool done;

        internal Coroutine()
        {
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public virtual void Reset()
        {
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting
        {
            get { return !predicate(); }
        }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;

        public WaitWhile(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting
        {
            get { return predicate(); }
        }
    }
}
