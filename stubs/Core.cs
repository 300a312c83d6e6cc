// Stand-in for UnityEngine's object model: Object, GameObject, components and Transform (no engine on this machine).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        private static int lastId;
        private int instanceId = ++lastId;
        private string objectName = "";
        internal bool destroyed;

        public string name
        {
            get { return this is Component c && !(c.go is null) ? c.go.name : objectName; }
            set
            {
                if (this is Component c && !(c.go is null)) c.go.name = value;
                else objectName = value;
            }
        }

        public int GetInstanceID()
        {
            return instanceId;
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        internal virtual void ResetClone()
        {
            instanceId = ++lastId;
            destroyed = false;
        }

        internal Object CloneRaw()
        {
            var copy = (Object)MemberwiseClone();
            copy.ResetClone();
            return copy;
        }

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = x is null;
            bool yNull = y is null;
            if (xNull && yNull) return true;
            if (yNull) return x.destroyed;
            if (xNull) return y.destroyed;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public static implicit operator bool(Object exists)
        {
            return !(exists is null) && !exists.destroyed;
        }

        public static void Destroy(Object obj, float t = 0f)
        {
            PlayerLoop.ScheduleDestroy(obj, t);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.go;
            if (go is null) return;
            if (!(go.tr.parentTr is null))
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            go.dontDestroy = true;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        public static Object FindObjectOfType(Type type)
        {
            foreach (GameObject go in PlayerLoop.liveObjects.ToArray())
            {
                if (go.destroyed || !go.hierActive) continue;
                if (type.IsInstanceOfType(go)) return go;
                foreach (Component c in go.components)
                {
                    if (type.IsInstanceOfType(c)) return c;
                }
            }
            return null;
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)PlayerLoop.Clone(original, null, true);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)PlayerLoop.Clone(original, parent, false);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)PlayerLoop.Clone(original, parent, worldPositionStays);
        }

        public static Object Instantiate(Object original)
        {
            return PlayerLoop.Clone(original, null, true);
        }

        public static Object Instantiate(Object original, Transform parent)
        {
            return PlayerLoop.Clone(original, parent, false);
        }

        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
        {
            return PlayerLoop.Clone(original, parent, instantiateInWorldSpace);
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform tr;
        internal bool isAsset;
        internal bool isHeld;
        internal bool dontDestroy;
        internal bool activeState = true;
        internal bool hierActive = true;

        public GameObject() : this("New Game Object", false)
        {
        }

        public GameObject(string name) : this(name, false)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (Type type in components) AddComponent(type);
        }

        private GameObject(string name, bool asset)
        {
            this.name = name;
            isAsset = asset;
            // Every object gets a RectTransform here, UI or not, where Unity gives a plain
            // Transform to objects outside a UI, so a cast of transform to RectTransform always
            // succeeds here but not in Unity.
            tr = new RectTransform();
            tr.go = this;
            components.Add(tr);
            PlayerLoop.Register(this);
        }

        public static GameObject CreateAsset(string name)
        {
            return new GameObject(name, true);
        }

        public static IEnumerable<GameObject> AllLive()
        {
            return PlayerLoop.liveObjects.Where(g => !g.destroyed).ToArray();
        }

        public Transform transform
        {
            get { return tr; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public bool activeSelf
        {
            get { return activeState; }
        }

        public bool activeInHierarchy
        {
            get { return hierActive; }
        }

        public void SetActive(bool value)
        {
            if (activeState == value) return;
            activeState = value;
            PlayerLoop.UpdateActive(this);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                Debug.LogError("AddComponent: cannot add '" + componentType + "' to " + name);
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(componentType)) return tr;
            Component c;
            try
            {
                c = (Component)Activator.CreateInstance(componentType, true);
            }
            catch (System.Reflection.TargetInvocationException e)
            {
                PlayerLoop.LogException(e.InnerException ?? e);
                return null;
            }
            c.go = this;
            components.Add(c);
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type needed in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (needed != null && !needed.IsAbstract && GetComponent(needed) == null) AddComponent(needed);
                }
            }
            if (c is MonoBehaviour mb && !isAsset) PlayerLoop.behaviours.Add(mb);
            PlayerLoop.Activate(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T found) return found;
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c)) return c;
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            return components.OfType<T>().ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            foreach (GameObject g in Tree(includeInactive))
            {
                T found = g.GetComponent<T>();
                if (found != null) return found;
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return Tree(includeInactive).SelectMany(g => g.components.OfType<T>()).ToArray();
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = tr; !(t is null); t = t.parentTr)
            {
                if (!t.go.hierActive) continue;
                T found = t.go.GetComponent<T>();
                if (found != null) return found;
            }
            return default(T);
        }

        internal IEnumerable<GameObject> Tree(bool includeInactive = true)
        {
            if (!includeInactive && !hierActive) yield break;
            yield return this;
            foreach (Transform child in tr.children.ToArray())
            {
                foreach (GameObject g in child.go.Tree(includeInactive)) yield return g;
            }
        }

        internal void RecomputeActive()
        {
            hierActive = activeState && (tr.parentTr is null || tr.parentTr.go.hierActive);
            foreach (Transform child in tr.children) child.go.RecomputeActive();
        }
    }

    public class Component : Object
    {
        internal GameObject go;

        public GameObject gameObject
        {
            get { return go; }
        }

        public Transform transform
        {
            get { return go?.tr; }
        }

        public T GetComponent<T>()
        {
            return go.GetComponent<T>();
        }

        public Component GetComponent(Type type)
        {
            return go.GetComponent(type);
        }

        public T[] GetComponents<T>()
        {
            return go.GetComponents<T>();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return go.GetComponentInChildren<T>(includeInactive);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return go.GetComponentsInChildren<T>(includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            return go.GetComponentInParent<T>();
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentTr;
        internal List<Transform> children = new List<Transform>();
        private Vector3 localPos;
        private Vector3 localEuler;
        private Vector3 scale = Vector3.one;

        internal Transform()
        {
        }

        internal override void ResetClone()
        {
            base.ResetClone();
            parentTr = null;
            children = new List<Transform>();
        }

        public Transform parent
        {
            get { return parentTr; }
            set { SetParent(value, true); }
        }

        public void SetParent(Transform parent)
        {
            SetParent(parent, true);
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent is null || parent.destroyed) parent = null;
            for (Transform t = parent; !(t is null); t = t.parentTr)
            {
                if (ReferenceEquals(t, this))
                {
                    Debug.LogError("SetParent: " + name + " cannot be its own ancestor");
                    return;
                }
            }
            Vector3 worldPos = position;
            Vector3 worldEuler = eulerAngles;
            if (!(parentTr is null)) parentTr.children.Remove(this);
            parentTr = parent;
            if (!(parent is null)) parent.children.Add(this);
            if (worldPositionStays)
            {
                position = worldPos;
                eulerAngles = worldEuler;
            }
            PlayerLoop.UpdateActive(go);
        }

        public int childCount
        {
            get { return children.Count; }
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public IEnumerator GetEnumerator()
        {
            return children.ToList().GetEnumerator();
        }

        public void SetAsFirstSibling()
        {
            if (parentTr is null) return;
            parentTr.children.Remove(this);
            parentTr.children.Insert(0, this);
        }

        public void SetAsLastSibling()
        {
            if (parentTr is null) return;
            parentTr.children.Remove(this);
            parentTr.children.Add(this);
        }

        public Vector3 localPosition
        {
            get { return localPos; }
            set { localPos = value; }
        }

        public Vector3 position
        {
            // World position is the parent's world position plus localPosition, ignoring the
            // parent's rotation and scale; Unity applies both, so results match only while every
            // ancestor is unrotated at scale one. For example a child at local (1,0,0) under a
            // parent at (5,0,0) scaled 2 is at (6,0,0) here but (7,0,0) in Unity.
            get { return parentTr is null ? localPos : parentTr.position + localPos; }
            set { localPos = parentTr is null ? value : value - parentTr.position; }
        }

        public Vector3 localScale
        {
            get { return scale; }
            set { scale = value; }
        }

        public Vector3 lossyScale
        {
            get
            {
                if (parentTr is null) return scale;
                Vector3 parent = parentTr.lossyScale;
                return new Vector3(parent.x * scale.x, parent.y * scale.y, parent.z * scale.z);
            }
        }

        public Vector3 localEulerAngles
        {
            get { return localEuler; }
            set { localEuler = WrapAngles(value); }
        }

        public Vector3 eulerAngles
        {
            // Angles are added axis by axis and wrapped to [0, 360); Unity composes the rotations
            // as quaternions, which agrees with this sum only when every turn is about the same
            // single axis, such as z alone.
            get { return parentTr is null ? localEuler : WrapAngles(parentTr.eulerAngles + localEuler); }
            set { localEuler = WrapAngles(parentTr is null ? value : value - parentTr.eulerAngles); }
        }

        public Vector3 up
        {
            get
            {
                // Only the z angle is read, as for a flat 2D rotation, and the setter leaves x and
                // y at 0; Unity's getter rotates Vector3.up by the full rotation, so any x or y
                // turn makes the two differ. With z at 90 both give (-1, 0, 0).
                double z = eulerAngles.z * Math.PI / 180.0;
                return new Vector3((float)-Math.Sin(z), (float)Math.Cos(z), 0f);
            }
            set
            {
                eulerAngles = new Vector3(0f, 0f, (float)(Math.Atan2(-value.x, value.y) * 180.0 / Math.PI));
            }
        }

        private static Vector3 WrapAngles(Vector3 v)
        {
            return new Vector3(Wrap(v.x), Wrap(v.y), Wrap(v.z));
        }

        private static float Wrap(float a)
        {
            a %= 360f;
            if (a < 0f) a += 360f;
            if (a >= 360f) a -= 360f;
            return a;
        }
    }

    public sealed class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal = 0,
            Vertical = 1
        }

        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        internal RectTransform()
        {
        }

        public Vector2 anchoredPosition
        {
            // anchoredPosition is just localPosition's x and y, and anchors are never read; in
            // Unity it is the pivot's offset from the anchor reference point, which matches
            // localPosition only for some anchor and pivot settings.
            get { return new Vector2(localPosition.x, localPosition.y); }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        public Vector2 offsetMin
        {
            get { return new Vector2(anchoredPosition.x - sizeDelta.x * pivot.x, anchoredPosition.y - sizeDelta.y * pivot.y); }
            set
            {
                Vector2 d = value - offsetMin;
                sizeDelta = new Vector2(sizeDelta.x - d.x, sizeDelta.y - d.y);
                anchoredPosition = new Vector2(anchoredPosition.x + d.x * (1f - pivot.x), anchoredPosition.y + d.y * (1f - pivot.y));
            }
        }

        public Vector2 offsetMax
        {
            get { return new Vector2(anchoredPosition.x + sizeDelta.x * (1f - pivot.x), anchoredPosition.y + sizeDelta.y * (1f - pivot.y)); }
            set
            {
                Vector2 d = value - offsetMax;
                sizeDelta = new Vector2(sizeDelta.x + d.x, sizeDelta.y + d.y);
                anchoredPosition = new Vector2(anchoredPosition.x + d.x * pivot.x, anchoredPosition.y + d.y * pivot.y);
            }
        }

        public Rect rect
        {
            // anchorMin and anchorMax are never used, so the rect is sizeDelta placed around the
            // pivot; in Unity stretched anchors also add the parent's size times (anchorMax -
            // anchorMin). With the defaults, pivot 0.5 and size 100, both give (-50, -50, 100,
            // 100).
            get { return new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y); }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            sizeDelta = axis == Axis.Horizontal ? new Vector2(size, sizeDelta.y) : new Vector2(sizeDelta.x, size);
        }
    }

    public class Behaviour : Component
    {
        private bool enabledState = true;
        internal bool awoken;
        internal bool enabledCalled;
        internal bool started;

        public bool enabled
        {
            get { return enabledState; }
            set
            {
                if (enabledState == value) return;
                enabledState = value;
                PlayerLoop.EnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled
        {
            get { return enabledState && !(go is null) && go.hierActive; }
        }

        internal override void ResetClone()
        {
            base.ResetClone();
            awoken = false;
            enabledCalled = false;
            started = false;
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal List<Coroutine> routines = new List<Coroutine>();

        internal override void ResetClone()
        {
            base.ResetClone();
            routines = new List<Coroutine>();
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return PlayerLoop.StartCoroutine(this, routine);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            Coroutine found = routines.FirstOrDefault(c => ReferenceEquals(c.root, routine));
            if (found != null) PlayerLoop.FinishCoroutine(found);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && ReferenceEquals(routine.owner, this)) PlayerLoop.FinishCoroutine(routine);
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in routines.ToArray()) PlayerLoop.FinishCoroutine(c);
        }

        public static void print(object message)
        {
            Debug.Log(message);
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError("ScriptableObject.CreateInstance: cannot create '" + type + "'");
                return null;
            }
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            PlayerLoop.Send(so, "Awake");
            PlayerLoop.Send(so, "OnEnable");
            return so;
        }
    }
}
