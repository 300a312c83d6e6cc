// Stand-in for the engine's filling of empty serialized slots when it loads a scene or prefab: blank placeholders (no engine on this machine).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    /// <summary>
    /// Fills null serialized fields with blanks, either for the new roots of a loaded scene or for
    /// one object. It walks each root's components and children and recurses into plain
    /// serializable values up to a depth limit, visiting each object once per fill. Both entry
    /// points hold the player loop while filling and release it with the roots. Unity leaves an
    /// unassigned object reference null. Here a component slot may first take a matching component
    /// of its owner or of a root before a new one is made, and a ScriptableObject slot takes the
    /// host's named asset or one blank per type.
    /// </summary>
    public static class SlotFiller
    {
        private const int MaxDepth = 8;

        // Components that a blank of a type carries beside it, as the scene's own objects do; set by the host.
        public static readonly Dictionary<Type, Type[]> companions = new Dictionary<Type, Type[]>();

        // The type a blank of an abstract slot type is made of; the host may add the game's own.
        public static readonly Dictionary<Type, Type> concrete = new Dictionary<Type, Type>
        {
            { typeof(Graphic), typeof(Image) },
            { typeof(MaskableGraphic), typeof(Image) }
        };

        // The asset an empty slot of a type takes, where the host names one.
        public static readonly Dictionary<Type, ScriptableObject> assets = new Dictionary<Type, ScriptableObject>();

        private class Fill
        {
            public List<GameObject> roots = new List<GameObject>();
            public Dictionary<Type, ScriptableObject> blanks = new Dictionary<Type, ScriptableObject>();
            public Dictionary<Type, Component> shared = new Dictionary<Type, Component>();
            public HashSet<object> seen = new HashSet<object>(ReferenceEqualityComparer.Instance);
        }

        public static void FillScene(IEnumerable<GameObject> roots)
        {
            var fill = new Fill { roots = roots.Where(r => !(r is null)).ToList() };
            int from = PlayerLoop.Hold();
            try
            {
                foreach (GameObject root in fill.roots) FillTree(root, fill);
            }
            finally
            {
                PlayerLoop.Release(from, fill.roots);
            }
        }

        public static void FillObject(object target)
        {
            if (target == null) return;
            var fill = new Fill();
            int from = PlayerLoop.Hold();
            try
            {
                if (target is GameObject go) FillTree(go, fill);
                else if (target is Component c) FillFields(c, c.go, fill, 0);
                else FillFields(target, null, fill, 0);
            }
            finally
            {
                PlayerLoop.Release(from, target is GameObject g ? new[] { g } : Array.Empty<GameObject>());
            }
        }

        private static void FillTree(GameObject go, Fill fill)
        {
            foreach (Component c in go.components.ToArray()) FillFields(c, go, fill, 0);
            foreach (Transform child in go.tr.children.ToArray()) FillTree(child.go, fill);
        }

        private static void FillFields(object target, GameObject owner, Fill fill, int depth)
        {
            if (target == null || depth > MaxDepth || !fill.seen.Add(target)) return;
            foreach (FieldInfo f in PlayerLoop.InstanceFields(target.GetType()))
            {
                if (f.DeclaringType.Assembly == typeof(Object).Assembly || !PlayerLoop.IsSerialized(f)) continue;
                object value = f.GetValue(target);
                if (value == null)
                {
                    value = Blank(f.FieldType, f.Name, owner, fill, depth);
                    if (value != null) f.SetValue(target, value);
                }
                else if (PlayerLoop.IsPlainSerializable(value.GetType()) && !(value is UnityEventBase))
                {
                    FillFields(value, owner, fill, depth + 1);
                }
                else if (value is IList list && !(value is Object))
                {
                    foreach (object item in list)
                    {
                        if (item != null && PlayerLoop.IsPlainSerializable(item.GetType()) && !(item is UnityEventBase)) FillFields(item, owner, fill, depth + 1);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike Unity, which leaves an empty GameObject, component, ScriptableObject or other
        /// asset slot null, this stub hands back a found or newly made object and gives null only
        /// for types it cannot make.
        /// </summary>
        private static object Blank(Type type, string name, GameObject owner, Fill fill, int depth)
        {
            if (type == typeof(string)) return "";
            bool isList = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
            if (type.IsArray || isList)
            {
                // Missing art (a sprite animation, say) gets one blank frame; other lists start empty.
                Type item = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                bool art = item == typeof(Sprite) || item == typeof(AudioClip) || item == typeof(Material);
                IList blank = type.IsArray ? Array.CreateInstance(item, art ? 1 : 0) : (IList)Activator.CreateInstance(type);
                if (art && isList) blank.Add(null);
                if (art) blank[0] = Blank(item, name, owner, fill, depth);
                return blank;
            }
            if (typeof(UnityEventBase).IsAssignableFrom(type))
            {
                return type.IsAbstract || type.ContainsGenericParameters || type.GetConstructor(Type.EmptyTypes) == null ? null : Activator.CreateInstance(type);
            }
            string lower = name.ToLowerInvariant();
            bool prefab = lower.Contains("prefab") || lower.Contains("prfab");
            if (type == typeof(GameObject)) return NewObject(name, owner, prefab);
            if (typeof(Component).IsAssignableFrom(type))
            {
                bool isTransform = typeof(Transform).IsAssignableFrom(type);
                if (!prefab && !isTransform)
                {
                    Component own = owner is null ? null : owner.GetComponent(type);
                    if (own != null) return own;
                    foreach (GameObject root in fill.roots)
                    {
                        Component found = root.GetComponent(type);
                        if (found != null) return found;
                    }
                }
                Type made = Concrete(type);
                if (made.IsAbstract || made == typeof(Component) || made == typeof(Behaviour)
                    || made == typeof(MonoBehaviour) || made == typeof(UIBehaviour))
                {
                    return null;
                }
                // Below the first two levels, one blank per type stands in for all, so the fill stays small;
                // it stands at the top of the scene, where no owner's hiding hides it.
                Component c;
                bool shared = depth >= 2 && !prefab && !isTransform;
                if (shared && fill.shared.TryGetValue(made, out c)) return c;
                GameObject go = shared && !(owner is null) && !owner.isAsset ? new GameObject(name) : NewObject(name, owner, prefab);
                c = isTransform ? go.tr : go.GetComponent(made) ?? go.AddComponent(made);
                Type[] more;
                if (companions.TryGetValue(made, out more))
                {
                    foreach (Type t in more) if (go.GetComponent(t) == null) go.AddComponent(t);
                }
                if (shared) fill.shared[made] = c;
                foreach (Component each in go.components.ToArray()) FillFields(each, go, fill, depth + 1);
                return c;
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                type = Concrete(type);
                if (type.IsAbstract) return null;
                ScriptableObject so;
                if (assets.TryGetValue(type, out so)) return so;
                if (!fill.blanks.TryGetValue(type, out so))
                {
                    so = ScriptableObject.CreateInstance(type);
                    so.name = name;
                    fill.blanks[type] = so;
                    FillFields(so, null, fill, depth + 1);
                }
                return so;
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                if (type.IsAbstract || type == typeof(Object)) return null;
                try
                {
                    var asset = (Object)Activator.CreateInstance(type, true);
                    asset.name = name;
                    return asset;
                }
                catch (Exception)
                {
                    return null;
                }
            }
            if (PlayerLoop.IsPlainSerializable(type) && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                object instance = Activator.CreateInstance(type, true);
                FillFields(instance, owner, fill, depth + 1);
                return instance;
            }
            return null;
        }

        private static Type Concrete(Type type)
        {
            Type made;
            return concrete.TryGetValue(type, out made) ? made : type;
        }

        private static GameObject NewObject(string name, GameObject owner, bool prefab)
        {
            if (prefab || owner is null) return GameObject.CreateAsset(name);
            GameObject go = owner.isAsset ? GameObject.CreateAsset(name) : new GameObject(name);
            go.tr.SetParent(owner.tr, false);
            return go;
        }
    }
}
