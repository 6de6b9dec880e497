// Stand-in for the Unity engine (the asset loader behind AssetBundle and Resources prefabs), written from the
// game's callers. It reads the plain asset format: a UTF-8 JSON file { "assets": [ <object>, ... ] } where
// <object> = { "name", "active", "tag", "components": [ { "type": "...", "<field>": <value> } ], "children": [...] }.
// Every object gets a RectTransform. Fields are set as the inspector would (public and [SerializeField] fields;
// public properties of the engine's own components); { "ref": "Root/Child" } points at an object of the same
// asset (optionally "component": "TypeName"), { "blank": true } makes a new blank instance of the field's type.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    internal static class PlainAsset
    {
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
        static bool referencesLoaded;

        internal static List<Object> LoadBundle(string json)
        {
            JObject file = JObject.Parse(json);
            var result = new List<Object>();
            foreach (JObject asset in (file["assets"] as JArray ?? new JArray()).OfType<JObject>())
                result.Add(Build(asset));
            return result;
        }

        // A prefab file: the asset named like the file, else the first one.
        internal static Object LoadPrefab(string json, Type type, string name)
        {
            // Only GameObject and component types load here, and any other asset type gives null.
            // Unity's Resources.Load also returns textures, audio clips and other assets.
            if (!typeof(GameObject).IsAssignableFrom(type) && !typeof(Component).IsAssignableFrom(type)) return null;
            List<Object> assets = LoadBundle(json);
            GameObject go = (assets.FirstOrDefault(a => a.name == name) ?? assets.FirstOrDefault()) as GameObject;
            if (go == null) return null;
            return type == typeof(GameObject) || type == typeof(Object) ? go : (Object)go.GetComponent(type);
        }

        static GameObject Build(JObject asset)
        {
            var pending = new List<KeyValuePair<Component, JObject>>();
            GameObject root = Create(asset, null, pending);
            foreach (var pair in pending) SetFields(pair.Key, pair.Value, root);
            return root;
        }

        static GameObject Create(JObject data, Transform parent, List<KeyValuePair<Component, JObject>> pending)
        {
            var go = new GameObject((string)data["name"] ?? "GameObject", true, true);
            go.activeSelfFlag = data["active"]?.Value<bool>() ?? true;
            go.tag = (string)data["tag"] ?? "Untagged";
            if (parent != null)
            {
                go.transform.parentRef = parent;
                parent.children.Add(go.transform);
            }
            foreach (JObject c in (data["components"] as JArray ?? new JArray()).OfType<JObject>())
            {
                string typeName = (string)c["type"];
                Type type = FindType(typeName);
                if (type == null || !typeof(Component).IsAssignableFrom(type))
                {
                    Debug.LogWarning("Asset object '" + go.name + "': component type '" + typeName + "' not found");
                    continue;
                }
                Component component = go.GetComponent(type) is Transform t && typeof(Transform).IsAssignableFrom(type) ? t : go.AddComponent(type);
                pending.Add(new KeyValuePair<Component, JObject>(component, c));
            }
            foreach (JObject child in (data["children"] as JArray ?? new JArray()).OfType<JObject>())
                Create(child, go.transform, pending);
            return go;
        }

        internal static Type FindType(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            lock (types)
            {
                if (types.TryGetValue(name, out Type found)) return found;
                found = Search(name);
                if (found == null && !referencesLoaded)
                {
                    referencesLoaded = true;
                    foreach (AssemblyName reference in Assembly.GetEntryAssembly()?.GetReferencedAssemblies() ?? new AssemblyName[0])
                    {
                        try { Assembly.Load(reference); }
                        catch (Exception) { }
                    }
                    found = Search(name);
                }
                if (found != null) types[name] = found;
                return found;
            }
        }

        static Type Search(string name)
        {
            Assembly engine = typeof(Object).Assembly;
            IEnumerable<Assembly> assemblies = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic)
                .OrderBy(a => a == engine ? 1 : IsFramework(a) ? 2 : 0);
            foreach (Assembly a in assemblies)
            {
                Type[] all;
                try { all = a.GetTypes(); }
                catch (ReflectionTypeLoadException e) { all = e.Types.Where(t => t != null).ToArray(); }
                // Only this engine's components count: a second copy of the game loaded beside it (a test's own load
                // context) has types of the same names that this engine cannot hold.
                all = all.Where(x => typeof(Object).IsAssignableFrom(x)).ToArray();
                Type t = all.FirstOrDefault(x => x.FullName == name) ?? all.FirstOrDefault(x => x.Name == name && !x.IsNested);
                if (t != null) return t;
            }
            return null;
        }

        static bool IsFramework(Assembly a)
        {
            string n = a.GetName().Name;
            return n.StartsWith("System") || n.StartsWith("Microsoft") || n == "mscorlib" || n == "netstandard" || n.StartsWith("xunit");
        }

        static void SetFields(Component component, JObject data, GameObject root)
        {
            Type type = component.GetType();
            FieldInfo[] fields = SerializedFields.Of(type);
            foreach (JProperty p in data.Properties())
            {
                if (p.Name == "type") continue;
                try
                {
                    FieldInfo field = fields.LastOrDefault(f => f.Name == p.Name);
                    if (field != null)
                    {
                        field.SetValue(component, Convert(p.Value, field.FieldType, root, component.gameObject.name + "." + p.Name));
                        continue;
                    }
                    PropertyInfo property = type.GetProperty(p.Name, BindingFlags.Instance | BindingFlags.Public);
                    if (property != null && property.CanWrite && SerializedFields.IsEngineType(property.DeclaringType))
                        property.SetValue(component, Convert(p.Value, property.PropertyType, root, component.gameObject.name + "." + p.Name));
                    else
                        Debug.LogWarning("Asset object '" + component.gameObject.name + "': " + type.Name + " has no serialized field '" + p.Name + "'");
                }
                catch (Exception e)
                {
                    Debug.LogWarning("Asset object '" + component.gameObject.name + "': cannot set " + type.Name + "." + p.Name + ": " + e.Message);
                }
            }
        }

        static object Convert(JToken token, Type type, GameObject root, string where)
        {
            if (token.Type == JTokenType.Null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (token is JObject obj && obj["ref"] != null) return Reference(obj, type, root, where);
            if (token is JObject blank && blank["blank"] != null) return Blank(type);
            if (type.IsEnum)
                return token.Type == JTokenType.String ? Enum.Parse(type, (string)token, true) : Enum.ToObject(type, token.Value<long>());
            if (type.IsArray && token is JArray items)
            {
                Type element = type.GetElementType();
                Array array = Array.CreateInstance(element, items.Count);
                for (int i = 0; i < items.Count; i++) array.SetValue(Convert(items[i], element, root, where), i);
                return array;
            }
            if (SerializedFields.IsList(type) && token is JArray list)
            {
                Type element = type.GetGenericArguments()[0];
                var result = (IList)Activator.CreateInstance(type);
                foreach (JToken item in list) result.Add(Convert(item, element, root, where));
                return result;
            }
            if (token is JObject nested && !SerializedFields.IsEngineType(type) && SerializedFields.IsSerializable(type) && !typeof(Object).IsAssignableFrom(type))
            {
                object value = Activator.CreateInstance(type, true);
                FieldInfo[] fields = SerializedFields.Of(type);
                foreach (JProperty p in nested.Properties())
                {
                    FieldInfo f = fields.LastOrDefault(x => x.Name == p.Name);
                    if (f != null) f.SetValue(value, Convert(p.Value, f.FieldType, root, where + "." + p.Name));
                }
                return value;
            }
            return token.ToObject(type, JsonSerializer.Create(JsonUtility.Settings));
        }

        static object Reference(JObject obj, Type type, GameObject root, string where)
        {
            string path = (string)obj["ref"];
            string[] parts = path.Split(new[] { '/' }, 2);
            Transform target = parts[0] == root.name ? (parts.Length > 1 ? root.transform.Find(parts[1]) : root.transform) : null;
            if (target == null)
            {
                Debug.LogWarning("Asset reference '" + path + "' (" + where + ") not found in '" + root.name + "'");
                return null;
            }
            string componentName = (string)obj["component"];
            Type wanted = componentName != null ? FindType(componentName) : type;
            if (wanted == null) return null;
            if (wanted == typeof(GameObject)) return target.gameObject;
            if (typeof(Transform).IsAssignableFrom(wanted)) return target;
            Component found = target.gameObject.GetComponent(wanted);
            if (found == null) Debug.LogWarning("Asset reference '" + path + "' (" + where + ") has no " + wanted.Name);
            return found;
        }

        static object Blank(Type type)
        {
            if (type == typeof(Texture2D) || type == typeof(Texture)) return new Texture2D(2, 2);
            if (type == typeof(Sprite)) return Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), new Vector2(0.5f, 0.5f));
            if (type == typeof(AudioClip)) return AudioClip.Create("", 1, 1, 44100, false);
            if (type == typeof(GameObject)) return new GameObject("", true, true);
            return Activator.CreateInstance(type, true);
        }
    }
}
