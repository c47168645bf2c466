// Stand-in for the SimpleJSON library, which no package registry serves: own code, written from
// what the game's scripts call. Parsing is handed to System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string aJSON) => JSONNode.Parse(aJSON);
    }

    public abstract class JSONNode : IEnumerable<KeyValuePair<string, JSONNode>>
    {
        public virtual JSONNode this[int aIndex] { get => null; set { } }
        public virtual JSONNode this[string aKey] { get => new JSONNull(); set { } }
        public virtual string Value { get => ""; set { } }
        public virtual int Count => 0;
        public virtual bool IsBoolean => false;
        public virtual bool IsNull => false;

        public virtual int AsInt => (int)AsDouble;
        public virtual float AsFloat => (float)AsDouble;
        /// <summary>
        /// A value that is neither true nor false is read through AsDouble here, so a 0 or a
        /// non-numeric string gives false; SimpleJSON returns true for any non-empty value that is
        /// not a boolean.
        /// </summary>
        public virtual bool AsBool => bool.TryParse(Value, out var b) ? b : AsDouble != 0;
        protected virtual double AsDouble =>
            double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d
            : bool.TryParse(Value, out var b) && b ? 1 : 0;
        public JSONObject AsObject => this as JSONObject;
        public JSONArray AsArray => this as JSONArray;

        public virtual bool HasKey(string aKey) => false;
        public virtual JSONNode GetValueOrDefault(string aKey, JSONNode aDefault) => aDefault;
        public virtual JSONNode Remove(string aKey) => null;
        public virtual void Add(string aKey, JSONNode aItem) { }
        public virtual void Add(JSONNode aItem) => Add("", aItem);
        public abstract JSONNode Clone();
        internal abstract void Write(StringBuilder sb);

        public virtual IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator() =>
            Enumerable.Empty<KeyValuePair<string, JSONNode>>().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public override string ToString()
        {
            var sb = new StringBuilder();
            Write(sb);
            return sb.ToString();
        }

        public static JSONNode Parse(string aJSON)
        {
            using var document = JsonDocument.Parse(aJSON);
            return FromElement(document.RootElement);
        }

        private static JSONNode FromElement(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var o = new JSONObject();
                    foreach (var p in e.EnumerateObject()) o[p.Name] = FromElement(p.Value);
                    return o;
                case JsonValueKind.Array:
                    var a = new JSONArray();
                    foreach (var item in e.EnumerateArray()) a.Add(FromElement(item));
                    return a;
                case JsonValueKind.String: return new JSONString(e.GetString());
                case JsonValueKind.Number: return new JSONNumber(e.GetDouble());
                case JsonValueKind.True: return new JSONBool(true);
                case JsonValueKind.False: return new JSONBool(false);
                default: return new JSONNull();
            }
        }

        private static bool IsNullNode(object o) => o is null || o is JSONNull;

        public static bool operator ==(JSONNode a, object b)
        {
            if (IsNullNode(a) || IsNullNode(b)) return IsNullNode(a) && IsNullNode(b);
            if (b is string s) return a is not JSONObject && a is not JSONArray && a.Value == s;
            return b is JSONNode n && a.ToString() == n.ToString();
        }
        public static bool operator !=(JSONNode a, object b) => !(a == b);
        public override bool Equals(object obj) => this == obj;
        public override int GetHashCode() => ToString().GetHashCode();

        public static implicit operator JSONNode(string s) => s == null ? new JSONNull() : new JSONString(s);
        public static implicit operator string(JSONNode d) => IsNullNode(d) ? null : d.Value;
        public static implicit operator JSONNode(int n) => new JSONNumber(n);
        public static implicit operator int(JSONNode d) => IsNullNode(d) ? 0 : d.AsInt;
        public static implicit operator JSONNode(float n) => new JSONNumber(n);
        public static implicit operator float(JSONNode d) => IsNullNode(d) ? 0 : d.AsFloat;
        public static implicit operator JSONNode(bool b) => new JSONBool(b);
        public static implicit operator bool(JSONNode d) => !IsNullNode(d) && d.AsBool;
        public static implicit operator JSONNode(KeyValuePair<string, JSONNode> aKeyValue) => aKeyValue.Value;

        internal static void WriteString(StringBuilder sb, string s) => sb.Append(JsonSerializer.Serialize(s));
    }

    public class JSONObject : JSONNode
    {
        private readonly OrderedDictionary<string, JSONNode> dict = new OrderedDictionary<string, JSONNode>();

        public override JSONNode this[string aKey]
        {
            // A missing key gives a new JSONNull in this stub, where SimpleJSON's JSONObject gives
            // a lazy-creator node that adds the key once something is assigned to it; both compare
            // equal to null.
            get => dict.TryGetValue(aKey, out var v) ? v : new JSONNull();
            set => dict[aKey] = value ?? new JSONNull();
        }
        public override JSONNode this[int aIndex]
        {
            get => aIndex >= 0 && aIndex < dict.Count ? dict.GetAt(aIndex).Value : null;
            set => dict.SetAt(aIndex, value ?? new JSONNull());
        }
        public override int Count => dict.Count;
        public override bool HasKey(string aKey) => dict.ContainsKey(aKey);
        public override JSONNode GetValueOrDefault(string aKey, JSONNode aDefault) =>
            dict.TryGetValue(aKey, out var v) ? v : aDefault;
        public override JSONNode Remove(string aKey) => dict.Remove(aKey, out var v) ? v : null;
        public override void Add(string aKey, JSONNode aItem) => this[aKey ?? Guid.NewGuid().ToString()] = aItem;

        public override JSONNode Clone()
        {
            var o = new JSONObject();
            foreach (var pair in dict) o[pair.Key] = pair.Value.Clone();
            return o;
        }
        /// <summary>
        /// Enumerates a copy of the pairs, so the object may be changed inside a foreach over it;
        /// SimpleJSON yields straight from its dictionary, whose enumerator throws when the
        /// dictionary changes.
        /// </summary>
        public override IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator() => dict.ToList().GetEnumerator();

        internal override void Write(StringBuilder sb)
        {
            sb.Append('{');
            bool first = true;
            foreach (var pair in dict)
            {
                if (!first) sb.Append(',');
                first = false;
                WriteString(sb, pair.Key);
                sb.Append(':');
                pair.Value.Write(sb);
            }
            sb.Append('}');
        }
    }

    public class JSONArray : JSONNode
    {
        private readonly List<JSONNode> list = new List<JSONNode>();

        public override JSONNode this[int aIndex]
        {
            get => aIndex >= 0 && aIndex < list.Count ? list[aIndex] : null;
            set => list[aIndex] = value ?? new JSONNull();
        }
        public override int Count => list.Count;
        public override void Add(string aKey, JSONNode aItem) => list.Add(aItem ?? new JSONNull());

        public override JSONNode Clone()
        {
            var a = new JSONArray();
            foreach (var item in list) a.Add(item.Clone());
            return a;
        }
        public override IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator() =>
            list.Select(item => new KeyValuePair<string, JSONNode>("", item)).ToList().GetEnumerator();

        internal override void Write(StringBuilder sb)
        {
            sb.Append('[');
            for (int i = 0; i < list.Count; i++)
            {
                if (i > 0) sb.Append(',');
                list[i].Write(sb);
            }
            sb.Append(']');
        }
    }

    public class JSONString : JSONNode
    {
        private string data;
        public JSONString(string aData) { data = aData; }
        public override string Value { get => data; set => data = value; }
        public override JSONNode Clone() => new JSONString(data);
        internal override void Write(StringBuilder sb) => WriteString(sb, data);
    }

    public class JSONNumber : JSONNode
    {
        private double data;
        public JSONNumber(double aData) { data = aData; }
        public override string Value
        {
            get => data.ToString("R", CultureInfo.InvariantCulture);
            set => data = double.Parse(value, CultureInfo.InvariantCulture);
        }
        protected override double AsDouble => data;
        public override JSONNode Clone() => new JSONNumber(data);
        internal override void Write(StringBuilder sb) => sb.Append(Value);
    }

    public class JSONBool : JSONNode
    {
        private bool data;
        public JSONBool(bool aData) { data = aData; }
        public override string Value { get => data ? "true" : "false"; set => data = bool.Parse(value); }
        public override bool IsBoolean => true;
        public override bool AsBool => data;
        public override JSONNode Clone() => new JSONBool(data);
        internal override void Write(StringBuilder sb) => sb.Append(Value);
    }

    public class JSONNull : JSONNode
    {
        public override bool IsNull => true;
        public override JSONNode Clone() => new JSONNull();
        internal override void Write(StringBuilder sb) => sb.Append("null");
    }
}
