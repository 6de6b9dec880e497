// Stand-in for the Unity engine (Instantiate and the serialized-field rule shared with JsonUtility and the
// asset loader), written from the game's callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class SerializedFields
    {
        static readonly Dictionary<Type, FieldInfo[]> cache = new Dictionary<Type, FieldInfo[]>();
        static readonly Assembly engine = typeof(Object).Assembly;

        // The stand-ins of built-in components keep their state in private fields: all of them count.
        internal static bool IsEngineType(Type t) => t.Assembly == engine;

        // Unity's rule: public or [SerializeField] instance fields, not [NonSerialized], not readonly, declared in
        // the type or its bases (private fields of bases included), down to the engine's own base classes.
        internal static FieldInfo[] Of(Type type)
        {
            lock (cache)
            {
                if (cache.TryGetValue(type, out FieldInfo[] found)) return found;
                var list = new List<FieldInfo>();
                var chain = new List<Type>();
                for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component)
                     && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
                    chain.Insert(0, t);
                foreach (Type t in chain)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsNotSerialized || f.IsInitOnly && !IsEngineType(t)) continue;
                        if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                        if (IsEngineType(t) || f.IsPublic || f.IsDefined(typeof(SerializeField), true)) list.Add(f);
                    }
                }
                return cache[type] = list.ToArray();
            }
        }

        internal static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        // Types the game's serialization carries: primitives, strings, enums, engine objects, values and classes
        // (a UnityEvent is copied, its runtime listeners are not), arrays and lists of them, and [Serializable]
        // classes/structs of the game.
        internal static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
            // Lists and arrays of lists or arrays pass this check, so they are copied. Unity's
            // serializer does not serialize such nested collections.
            if (IsList(t)) return IsSerializable(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface) return false;
            if (IsEngineType(t)) return true;
            if (t.Assembly == typeof(object).Assembly || t.IsGenericType && !IsEngineType(t)) return false;
            return t.IsSerializable;
        }
    }

    internal static class Cloner
    {
        internal static Object Instantiate(Object original, Transform parent)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject sourceRoot = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceRoot == null)
            {
                Object copy = original.ShallowCopy();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            var pairs = new List<KeyValuePair<Component, Component>>();
            GameObject root = CloneObject(sourceRoot, map, pairs);
            root.name = sourceRoot.name + "(Clone)";
            foreach (var pair in pairs) CopyFields(pair.Key, pair.Value, map);
            bool active = root.activeSelfFlag;
            root.activeSelfFlag = false;
            if (parent != null) root.transform.SetParent(parent, false);
            foreach (var pair in pairs) Engine.Adopt(pair.Value);
            root.SetActive(active);
            return map[original];
        }

        static GameObject CloneObject(GameObject source, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var clone = new GameObject(source.name, false, source.transform is RectTransform);
            map[source] = clone;
            clone.activeSelfFlag = source.activeSelfFlag;
            clone.tag = source.tag;
            map[source.transform] = clone.transform;
            pairs.Add(new KeyValuePair<Component, Component>(source.transform, clone.transform));
            foreach (Component c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.go = clone;
                clone.components.Add(copy);
                map[c] = copy;
                pairs.Add(new KeyValuePair<Component, Component>(c, copy));
            }
            foreach (Transform child in source.transform.children)
            {
                if (child.go.destroyed) continue;
                GameObject childClone = CloneObject(child.go, map, pairs);
                childClone.transform.parentRef = clone.transform;
                clone.transform.children.Add(childClone.transform);
            }
            return clone;
        }

        static void CopyFields(Component source, Component target, Dictionary<Object, Object> map)
        {
            if (source is Behaviour b) ((Behaviour)target).enabledFlag = b.enabledFlag;
            if (source is Transform t)
            {
                Transform tt = (Transform)target;
                tt.localPositionValue = t.localPositionValue;
                tt.localRotation = t.localRotation;
                tt.localScale = t.localScale;
            }
            foreach (FieldInfo f in SerializedFields.Of(source.GetType()))
            {
                if (f.DeclaringType == typeof(Transform)) continue;
                object value = f.GetValue(source);
                if (SerializedFields.IsEngineType(f.DeclaringType) && !SerializedFields.IsSerializable(f.FieldType))
                    f.SetValue(target, value is Object o && map.TryGetValue(o, out Object mapped) ? mapped : value);
                else if (SerializedFields.IsSerializable(f.FieldType))
                    f.SetValue(target, CopyValue(value, map, 0));
            }
        }

        static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            // A null reference to a game [Serializable] class stays null in the clone. Unity's
            // serializer does not keep null for such plain class fields and gives the clone a new
            // default instance.
            if (value == null) return null;
            Type t = value.GetType();
            if (value is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
            if (t.IsValueType || value is string) return value;
            if (depth > 10) return null;
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (SerializedFields.IsList(t))
            {
                var copy = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)value) copy.Add(CopyValue(item, map, depth + 1));
                return copy;
            }
            if (!SerializedFields.IsSerializable(t)) return value;
            // The copy takes the value's runtime type, so a derived instance stays derived. Unity
            // serializes by the field's declared type, so the clone would hold an instance of the
            // declared type.
            object result = Activator.CreateInstance(t, true);
            foreach (FieldInfo f in SerializedFields.Of(t))
                if (SerializedFields.IsSerializable(f.FieldType))
                    f.SetValue(result, CopyValue(f.GetValue(value), map, depth + 1));
            return result;
        }
    }
}
