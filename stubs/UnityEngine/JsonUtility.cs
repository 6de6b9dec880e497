// Stand-in for the Unity engine (JsonUtility), written from the game's callers: Unity's field rules
// (public and [SerializeField] fields, no properties, no dictionaries, [NonSerialized] skipped, nested types
// need [Serializable], missing keys keep the initialisers) on top of Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        internal static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityFieldResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            // As in Unity, a value of the wrong kind for a field (a string where an object is declared) is skipped.
            Error = (sender, e) => { if (e.ErrorContext.Error is JsonSerializationException && e.ErrorContext.Member != null) e.ErrorContext.Handled = true; }
        };

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            object result = JsonConvert.DeserializeObject(json, type, Settings);
            FillNulls(result, 0);
            return result;
        }

        // Unity's serializer never leaves a serialized class, array or list field null: what the JSON lacks is a new
        // empty instance (down to Unity's depth limit of 10).
        static void FillNulls(object obj, int depth)
        {
            if (obj == null || depth > 10 || obj is string || obj.GetType().IsPrimitive || obj is Object) return;
            if (obj is System.Collections.IList list)
            {
                foreach (object item in list) FillNulls(item, depth + 1);
                return;
            }
            if (SerializedFields.IsEngineType(obj.GetType()) || obj.GetType().IsValueType) return;
            foreach (FieldInfo field in SerializedFields.Of(obj.GetType()))
            {
                Type t = field.FieldType;
                if (!SerializedFields.IsSerializable(t) || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) continue;
                object value = field.GetValue(obj);
                if (value == null && !t.IsValueType)
                {
                    value = t.IsArray ? Array.CreateInstance(t.GetElementType(), 0) : Activator.CreateInstance(t, true);
                    field.SetValue(obj, value);
                }
                FillNulls(value, depth + 1);
            }
        }

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, Settings);
        }
    }

    internal sealed class UnityFieldResolver : DefaultContractResolver
    {
        protected override List<MemberInfo> GetSerializableMembers(Type objectType)
        {
            if (SerializedFields.IsEngineType(objectType)) return base.GetSerializableMembers(objectType);
            return SerializedFields.Of(objectType)
                .Where(f => SerializedFields.IsSerializable(f.FieldType) && !typeof(Object).IsAssignableFrom(f.FieldType))
                .Cast<MemberInfo>().ToList();
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            JsonProperty property = base.CreateProperty(member, memberSerialization);
            if (member is FieldInfo && !SerializedFields.IsEngineType(member.DeclaringType))
            {
                property.PropertyName = member.Name;
                property.Readable = true;
                property.Writable = true;
            }
            return property;
        }
    }
}
