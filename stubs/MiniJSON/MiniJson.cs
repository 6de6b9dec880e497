// Stands in for the MiniJSON helpers the game calls: Facebook.MiniJSON.Json (Facebook SDK) and MiniJSON.Json
// (root namespace, push plugin). Deserialize/Serialize over Newtonsoft: objects become Dictionary<string, object>,
// arrays List<object>, integers long, other numbers double, plus bool, string and null; bad JSON gives null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MiniJSON
{
    public static class Json
    {
        public static object Deserialize(string json)
        {
            if (json == null) return null;
            try
            {
                using (var reader = new JsonTextReader(new System.IO.StringReader(json)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double })
                    return FromToken(JToken.ReadFrom(reader));
            }
            catch (JsonException) { return null; }
        }

        public static string Serialize(object obj) => ToToken(obj).ToString(Formatting.None);

        static object FromToken(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    var dict = new Dictionary<string, object>();
                    foreach (var p in (JObject)token) dict[p.Key] = FromToken(p.Value);
                    return dict;
                case JTokenType.Array:
                    var list = new List<object>();
                    foreach (var item in (JArray)token) list.Add(FromToken(item));
                    return list;
                case JTokenType.Integer:
                    var v = ((JValue)token).Value;
                    return v is System.Numerics.BigInteger ? (object)(double)(System.Numerics.BigInteger)v : Convert.ToInt64(v, CultureInfo.InvariantCulture);
                case JTokenType.Float: return Convert.ToDouble(((JValue)token).Value, CultureInfo.InvariantCulture);
                case JTokenType.Boolean: return (bool)token;
                case JTokenType.Null:
                case JTokenType.Undefined: return null;
                default: return token.ToString();
            }
        }

        static JToken ToToken(object obj)
        {
            switch (obj)
            {
                case null: return JValue.CreateNull();
                case string s: return new JValue(s);
                case bool b: return new JValue(b);
                case char c: return new JValue(c.ToString());
                case IDictionary d:
                    var o = new JObject();
                    foreach (DictionaryEntry e in d) o[e.Key.ToString()] = ToToken(e.Value);
                    return o;
                // Any other IEnumerable, such as a HashSet, becomes a JSON array here, whereas
                // MiniJSON itself writes only IList values as arrays and turns other objects into
                // their ToString text.
                case IEnumerable items:
                    var a = new JArray();
                    foreach (var item in items) a.Add(ToToken(item));
                    return a;
                case float f: return new JValue((double)f);
                case double _: case decimal _: case sbyte _: case byte _: case short _: case ushort _:
                case int _: case uint _: case long _: case ulong _: return new JValue(obj);
                default: return new JValue(obj.ToString());
            }
        }
    }
}

namespace Facebook.MiniJSON
{
    public static class Json
    {
        public static object Deserialize(string json) => global::MiniJSON.Json.Deserialize(json);
        public static string Serialize(object obj) => global::MiniJSON.Json.Serialize(obj);
    }
}
