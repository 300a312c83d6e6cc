// Stand-in for UnityEngine's JsonUtility, handed on to Newtonsoft.Json with the engine's field rules (no engine on this machine).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj)
        {
            return ToJson(obj, false);
        }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            // Primitives, strings, arrays and lists keep Newtonsoft's own contracts, so a bare
            // number or array serializes here as the top-level value; Unity's JsonUtility supports
            // only a plain class or struct there.
            return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, EngineJson.Save);
        }

        public static T FromJson<T>(string json)
        {
            return (T)FromJson(json, typeof(T));
        }

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (typeof(Object).IsAssignableFrom(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            try
            {
                return JsonConvert.DeserializeObject(json, type, EngineJson.Save);
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
        }
    }

    internal static class EngineJson
    {
        public static readonly JsonSerializerSettings Save = Make(false);
        public static readonly JsonSerializerSettings Asset = Make(true);

        private static JsonSerializerSettings Make(bool assetReferences)
        {
            return new JsonSerializerSettings
            {
                ContractResolver = new FieldResolver(assetReferences),
                ObjectCreationHandling = ObjectCreationHandling.Replace,
                ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                MetadataPropertyHandling = MetadataPropertyHandling.Ignore
            };
        }

        public static void Populate(JObject fields, object target)
        {
            JsonSerializer.Create(Asset).Populate(fields.CreateReader(), target);
        }

        public static Type ElementType(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 ? t.GetElementType() : null;
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return t.GetGenericArguments()[0];
            return null;
        }

        public static bool IsEngineObject(Type t)
        {
            return typeof(Object).IsAssignableFrom(t);
        }

        public static bool IsSerializable(Type t, bool assetReferences, bool inCollection = false)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            // Engine object fields are left out of JsonUtility output here, since Save passes
            // false; Unity's JsonUtility writes such a field as an object holding its instance ID.
            if (IsEngineObject(t)) return assetReferences;
            Type element = ElementType(t);
            if (element != null) return !inCollection && IsSerializable(element, assetReferences, true);
            if (t.IsAbstract || t.IsInterface || t.IsPointer || t == typeof(object)) return false;
            if (typeof(Delegate).IsAssignableFrom(t) || typeof(IEnumerable).IsAssignableFrom(t)) return false;
            if (Nullable.GetUnderlyingType(t) != null || t.Assembly == typeof(object).Assembly) return false;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        private class FieldResolver : DefaultContractResolver
        {
            private readonly bool assetReferences;

            public FieldResolver(bool assetReferences)
            {
                this.assetReferences = assetReferences;
            }

            protected override JsonContract CreateContract(Type t)
            {
                if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(object) || t == typeof(decimal)
                    || ElementType(t) != null || Nullable.GetUnderlyingType(t) != null || typeof(JToken).IsAssignableFrom(t))
                    return base.CreateContract(t);
                JsonObjectContract contract = CreateObjectContract(t);
                if (!t.IsValueType && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
                    contract.DefaultCreator = () => RuntimeHelpers.GetUninitializedObject(t);
                return contract;
            }

            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                var chain = new List<Type>();
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType) chain.Insert(0, t);
                var result = new List<JsonProperty>();
                var names = new HashSet<string>();
                foreach (Type t in chain)
                {
                    if (IsEngineObject(t) && t.Assembly == typeof(Object).Assembly) continue;
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                        if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
                        if (!IsSerializable(f.FieldType, assetReferences) || !names.Add(f.Name)) continue;
                        JsonProperty p = CreateProperty(f, memberSerialization);
                        p.PropertyName = f.Name;
                        p.Readable = true;
                        p.Writable = true;
                        p.Ignored = false;
                        p.ValueProvider = new FieldValue(f);
                        p.NullValueHandling = NullValueHandling.Ignore;
                        Type element = ElementType(f.FieldType);
                        if (assetReferences && (IsEngineObject(f.FieldType) || (element != null && IsEngineObject(element))))
                            p.Converter = new AssetReference();
                        result.Add(p);
                    }
                }
                return result;
            }
        }

        private class FieldValue : IValueProvider
        {
            private readonly FieldInfo field;

            public FieldValue(FieldInfo field)
            {
                this.field = field;
            }

            public object GetValue(object target)
            {
                object value = field.GetValue(target);
                if (value != null || IsEngineObject(field.FieldType)) return value;
                Type t = field.FieldType;
                if (t == typeof(string)) return "";
                if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
                if (ElementType(t) != null) return Activator.CreateInstance(t);
                // A null field of a serializable class type gives null, which
                // NullValueHandling.Ignore then drops from the output; Unity's serializer has no
                // null for such classes and writes a default instance in its place.
                return null;
            }

            public void SetValue(object target, object value)
            {
                field.SetValue(target, value);
            }
        }

        private class AssetReference : JsonConverter
        {
            public override bool CanConvert(Type objectType)
            {
                return true;
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                JToken token = JToken.Load(reader);
                Type element = ElementType(objectType);
                if (element == null) return Resources.LoadReference(token.Type == JTokenType.String ? (string)token : null, objectType);
                var items = new List<object>();
                if (token is JArray array)
                    foreach (JToken item in array)
                        items.Add(Resources.LoadReference(item.Type == JTokenType.String ? (string)item : null, element));
                IList result = objectType.IsArray ? Array.CreateInstance(element, items.Count) : (IList)Activator.CreateInstance(objectType);
                for (int i = 0; i < items.Count; i++)
                {
                    if (objectType.IsArray) result[i] = items[i];
                    else result.Add(items[i]);
                }
                return result;
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteNull();
            }
        }
    }
}
