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
    public static class SlotFiller
    {
        private const int MaxDepth = 8;

        private class Fill
        {
            public List<GameObject> roots = new List<GameObject>();
            public Dictionary<Type, ScriptableObject> blanks = new Dictionary<Type, ScriptableObject>();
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

        private static object Blank(Type type, string name, GameObject owner, Fill fill, int depth)
        {
            if (type == typeof(string)) return "";
            if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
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
                    foreach (GameObject root in fill.roots)
                    {
                        Component found = root.GetComponent(type);
                        if (found != null) return found;
                    }
                }
                Type concrete = type == typeof(Graphic) || type == typeof(MaskableGraphic) ? typeof(Image) : type;
                if (concrete.IsAbstract || concrete == typeof(Component) || concrete == typeof(Behaviour)
                    || concrete == typeof(MonoBehaviour) || concrete == typeof(UIBehaviour))
                {
                    return null;
                }
                GameObject go = NewObject(name, owner, prefab);
                Component c = isTransform ? go.tr : go.GetComponent(concrete) ?? go.AddComponent(concrete);
                foreach (Component each in go.components.ToArray()) FillFields(each, go, fill, depth + 1);
                return c;
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                if (type.IsAbstract) return null;
                ScriptableObject so;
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

        private static GameObject NewObject(string name, GameObject owner, bool prefab)
        {
            if (prefab || owner is null) return GameObject.CreateAsset(name);
            GameObject go = owner.isAsset ? GameObject.CreateAsset(name) : new GameObject(name);
            go.tr.SetParent(owner.tr, false);
            return go;
        }
    }
}
