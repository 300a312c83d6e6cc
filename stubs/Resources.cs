// Stand-in for UnityEngine's Resources: assets are JSON and text files under the program's Resources folder (no engine on this machine).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        private static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (string.IsNullOrEmpty(path)) return null;
            path = path.Replace('\\', '/').Trim('/');
            Type type = systemTypeInstance ?? typeof(Object);
            string file = FindFile(path);
            if (file == null) return null;

            string text = File.ReadAllText(file);
            JObject json = null;
            if (type != typeof(TextAsset))
            {
                try
                {
                    json = JToken.Parse(text) as JObject;
                }
                catch (JsonException)
                {
                }
            }

            bool prefab = json != null && json["components"] != null;
            bool asset = json != null && !prefab && (json["$type"] != null
                || (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract && type != typeof(ScriptableObject)));
            string key = prefab || asset ? path : path + "#text";

            Object loaded;
            if (!cache.TryGetValue(key, out loaded) || loaded == null)
            {
                if (prefab) loaded = LoadPrefab(json, path);
                else if (asset) loaded = LoadAsset(json, path, type);
                else
                {
                    loaded = new TextAsset(text) { name = Path.GetFileName(path) };
                    cache[key] = loaded;
                }
            }

            if (loaded is GameObject go && typeof(Component).IsAssignableFrom(type))
                return go.GetComponent(type);
            return type.IsInstanceOfType(loaded) ? loaded : null;
        }

        public static void ClearCache()
        {
            cache.Clear();
        }

        internal static Object LoadReference(string path, Type type)
        {
            if (string.IsNullOrEmpty(path)) return null;
            Object found = Load(path, type);
            if (found != null) return found;
            string key = path.Replace('\\', '/').Trim('/') + "#blank";
            bool blankable = !type.IsAbstract && type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type)
                && !typeof(ScriptableObject).IsAssignableFrom(type);
            if (!blankable || FindFile(path) != null)
            {
                Debug.LogWarning("Resources: no " + type.Name + " at '" + path + "'");
                return null;
            }
            if (!cache.TryGetValue(key, out found) || found == null)
            {
                found = (Object)Activator.CreateInstance(type, true);
                found.name = Path.GetFileName(path);
                cache[key] = found;
            }
            return found;
        }

        private static string FindFile(string path)
        {
            string root = Path.Combine(AppContext.BaseDirectory, "Resources");
            foreach (string candidate in new[] { path + ".json", path + ".txt", path })
            {
                string full = Path.Combine(root, candidate);
                if (File.Exists(full)) return full;
            }
            return null;
        }

        private static Object LoadAsset(JObject json, string path, Type type)
        {
            string typeName = (string)json["$type"];
            if (typeName != null) type = FindType(typeName);
            if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogWarning("Resources: no ScriptableObject type '" + typeName + "' for '" + path + "'");
                return null;
            }
            ScriptableObject asset = ScriptableObject.CreateInstance(type);
            asset.name = Path.GetFileName(path);
            cache[path] = asset;
            EngineJson.Populate(json, asset);
            SlotFiller.FillObject(asset);
            return asset;
        }

        private static Object LoadPrefab(JObject json, string path)
        {
            GameObject root = GameObject.CreateAsset((string)json["name"] ?? Path.GetFileName(path));
            cache[path] = root;
            BuildPrefab(root, json);
            SlotFiller.FillObject(root);
            return root;
        }

        private static void BuildPrefab(GameObject go, JObject json)
        {
            foreach (JObject entry in (json["components"] as JArray ?? new JArray()).OfType<JObject>())
            {
                string typeName = (string)entry["type"];
                Type type = typeName == null ? null : FindType(typeName);
                if (type == null || !typeof(Component).IsAssignableFrom(type))
                {
                    Debug.LogWarning("Resources: no component type '" + typeName + "' in prefab '" + go.name + "'");
                    continue;
                }
                Component component = go.GetComponent(type);
                if (component == null) component = go.AddComponent(type);
                if (entry["fields"] is JObject fields) EngineJson.Populate(fields, component);
            }
            foreach (JObject child in (json["children"] as JArray ?? new JArray()).OfType<JObject>())
            {
                GameObject childObject = GameObject.CreateAsset((string)child["name"] ?? "GameObject");
                childObject.transform.SetParent(go.transform, false);
                BuildPrefab(childObject, child);
            }
            if (json["active"] != null && json["active"].Type == JTokenType.Boolean && !(bool)json["active"])
                go.SetActive(false);
        }

        private static Type FindType(string name)
        {
            if (types.TryGetValue(name, out Type found)) return found;
            var all = new List<Type>();
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                try
                {
                    all.AddRange(assembly.GetTypes());
                }
                catch (System.Reflection.ReflectionTypeLoadException e)
                {
                    all.AddRange(e.Types.Where(t => t != null));
                }
            }
            found = all.FirstOrDefault(t => t.FullName == name && t.Namespace == null)
                ?? all.FirstOrDefault(t => t.FullName == name)
                ?? all.FirstOrDefault(t => t.Name == name && t.IsPublic);
            if (found != null) types[name] = found;
            return found;
        }
    }
}
