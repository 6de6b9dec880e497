// Stands in for the GameSparks client SDK (GSData, GSRequestData, GSRequest): a plain JSON-like
// dictionary with the typed getters and adders the game calls. Written from the game's callers,
// not from any vendor code. JSON goes through Newtonsoft.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameSparks.Core
{
    public class GSData
    {
        protected readonly IDictionary<string, object> _data;

        public GSData() : this(new Dictionary<string, object>()) { }
        public GSData(IDictionary<string, object> data) { _data = data ?? new Dictionary<string, object>(); }

        public IDictionary<string, object> BaseData => _data;
        public string JSON => JsonConvert.SerializeObject(_data);
        public override string ToString() => JSON;

        public bool ContainsKey(string key) => _data.ContainsKey(key);

        object Value(string key) => key != null && _data.TryGetValue(key, out var v) ? v : null;

        public string GetString(string key)
        {
            var v = Value(key);
            switch (v)
            {
                case null: return null;
                case string s: return s;
                case bool b: return b ? "true" : "false";
                case IDictionary _: case IList _: return JsonConvert.SerializeObject(v);
                case GSData d: return d.JSON;
                default: return Convert.ToString(v, CultureInfo.InvariantCulture);
            }
        }

        public long? GetNumber(string key)
        {
            var v = Value(key);
            if (v is bool || v is string || v == null || v is IDictionary || v is IList || v is GSData) return null;
            return Convert.ToInt64(v, CultureInfo.InvariantCulture);
        }

        public int? GetInt(string key) { var n = GetNumber(key); return n.HasValue ? (int?)(int)n.Value : null; }
        public bool? GetBoolean(string key) => Value(key) is bool b ? b : (bool?)null;

        public List<string> GetStringList(string key) =>
            Value(key) is IList l ? l.Cast<object>().Select(x => x == null ? null : Convert.ToString(x, CultureInfo.InvariantCulture)).ToList() : null;

        public GSData GetGSData(string key) => Wrap(Value(key));

        public List<GSData> GetGSDataList(string key) =>
            Value(key) is IList l ? l.Cast<object>().Select(Wrap).ToList() : null;

        static GSData Wrap(object v) =>
            v is GSData d ? d : v is IDictionary<string, object> m ? new GSData(m) : null;

        /// <summary>Turns JSON text into the plain values GSData holds (dictionaries, lists, long, double, bool, string).</summary>
        public static object Parse(string json) => Plain(JToken.Parse(json));

        public static GSData FromJson(string json) => new GSData((IDictionary<string, object>)Parse(json));

        public static object Plain(JToken t)
        {
            switch (t.Type)
            {
                case JTokenType.Object: return ((JObject)t).Properties().ToDictionary(p => p.Name, p => Plain(p.Value));
                case JTokenType.Array: return t.Select(Plain).ToList();
                case JTokenType.Integer: return t.Value<long>();
                case JTokenType.Float: return t.Value<double>();
                case JTokenType.Boolean: return t.Value<bool>();
                case JTokenType.Null: case JTokenType.Undefined: return null;
                default: return t.ToString();
            }
        }

        /// <summary>Plain copy of a value the game added (GSData, lists of it, numbers...), for storing and sending.</summary>
        public static object Plain(object v)
        {
            switch (v)
            {
                case null: return null;
                case GSData d: return d._data.ToDictionary(p => p.Key, p => Plain(p.Value));
                case string s: return s;
                case IDictionary<string, object> m: return m.ToDictionary(p => p.Key, p => Plain(p.Value));
                case IList l: return l.Cast<object>().Select(Plain).ToList();
                case bool b: return b;
                case float f: return (double)f;
                case double d2: return d2;
                case decimal m2: return (double)m2;
                case Enum e: return Convert.ToInt64(e);
                default: return v.GetType().IsPrimitive ? Convert.ToInt64(v, CultureInfo.InvariantCulture) : (object)v.ToString();
            }
        }
    }

    public class GSRequestData : GSData
    {
        public GSRequestData() { }
        public GSRequestData(IDictionary<string, object> data) : base(data) { }

        public GSRequestData Add(string key, object value) { _data[key] = Plain(value); return this; }
        public GSRequestData AddString(string key, string value) => Add(key, value);
        public GSRequestData AddNumber(string key, long value) => Add(key, value);
        public GSRequestData AddNumber(string key, double value) => Add(key, value);
        public GSRequestData AddBoolean(string key, bool value) => Add(key, value);
        public GSRequestData AddObject(string key, GSData value) => Add(key, value);
        public GSRequestData AddObjectList(string key, List<GSData> value) => Add(key, value);
        public GSRequestData AddStringList(string key, List<string> value) => Add(key, value);
        public GSRequestData AddNumberList(string key, List<int> value) => Add(key, value);
        public GSRequestData AddNumberList(string key, List<long> value) => Add(key, value);
    }

    /// <summary>A request as data: "@class", then its fields flat (for LogEventRequest: eventKey beside the attributes).</summary>
    public class GSRequest : GSRequestData
    {
        public GSRequest(string requestClass) { _data["@class"] = requestClass; }
        internal GSRequest(IDictionary<string, object> data) : base(data) { }
        internal bool Durable;
        internal Action<GSData> Callback;
        internal string RequestClass => GetString("@class");
    }
}
