// Stand-in for Windows.Data.Json (JsonObject, JsonArray, JsonValue, IJsonValue) over System.Text.Json.Nodes. As in
// WinRT, reading a missing key or a value of another type throws.
using global::System;
using global::System.Collections;
using global::System.Collections.Generic;
using global::System.Linq;
using Nodes = global::System.Text.Json.Nodes;

namespace Windows.Data.Json
{
    public interface IJsonValue
    {
        string Stringify();

        string GetString();

        JsonArray GetArray();

        JsonObject GetObject();
    }

    public sealed class JsonValue : IJsonValue
    {
        private readonly Nodes.JsonNode node;

        private JsonValue(Nodes.JsonNode node)
        {
            this.node = node;
        }

        public static JsonValue CreateStringValue(string input)
        {
            // A null input gives a JSON null, whose GetString throws; WinRT has no null strings
            // and passes null as an empty string, so it makes an empty string value.
            return new JsonValue(Nodes.JsonValue.Create(input));
        }

        public string Stringify()
        {
            return node == null ? "null" : node.ToJsonString();
        }

        public string GetString()
        {
            if (node is Nodes.JsonValue value && value.TryGetValue(out string text))
            {
                return text;
            }
            throw new InvalidOperationException("The JSON value is not a string.");
        }

        public JsonArray GetArray()
        {
            throw new InvalidOperationException("The JSON value is not an array.");
        }

        public JsonObject GetObject()
        {
            throw new InvalidOperationException("The JSON value is not an object.");
        }

        internal static IJsonValue Wrap(Nodes.JsonNode node)
        {
            switch (node)
            {
                case Nodes.JsonObject o:
                    return new JsonObject(o);
                case Nodes.JsonArray a:
                    return new JsonArray(a);
                default:
                    return new JsonValue(node);
            }
        }

        internal static Nodes.JsonNode Unwrap(IJsonValue value)
        {
            switch (value)
            {
                case JsonObject o:
                    return o.Node;
                case JsonArray a:
                    return a.Node;
                default:
                    return ((JsonValue)value).node;
            }
        }
    }

    public sealed class JsonObject : IJsonValue, IEnumerable<KeyValuePair<string, IJsonValue>>
    {
        public JsonObject() : this(new Nodes.JsonObject())
        {
        }

        internal JsonObject(Nodes.JsonObject node)
        {
            Node = node;
        }

        internal Nodes.JsonObject Node { get; }

        public IJsonValue this[string key]
        {
            get
            {
                if (!Node.TryGetPropertyValue(key, out Nodes.JsonNode value))
                {
                    throw new KeyNotFoundException("The JSON object has no key '" + key + "'.");
                }
                return JsonValue.Wrap(value);
            }
        }

        public static JsonObject Parse(string input)
        {
            if (Nodes.JsonNode.Parse(input) is Nodes.JsonObject o)
            {
                return new JsonObject(o);
            }
            throw new FormatException("The JSON text is not an object.");
        }

        public static bool TryParse(string input, out JsonObject result)
        {
            try
            {
                result = Parse(input);
                return true;
            }
            catch (Exception)
            {
                result = null;
                return false;
            }
        }

        public void Add(string key, IJsonValue value)
        {
            Node.Add(key, JsonValue.Unwrap(value));
        }

        public string GetNamedString(string name)
        {
            return this[name].GetString();
        }

        public JsonObject GetNamedObject(string name)
        {
            return this[name].GetObject();
        }

        public JsonArray GetNamedArray(string name)
        {
            return this[name].GetArray();
        }

        public string Stringify()
        {
            return Node.ToJsonString();
        }

        public string GetString()
        {
            throw new InvalidOperationException("The JSON value is not a string.");
        }

        public JsonArray GetArray()
        {
            throw new InvalidOperationException("The JSON value is not an array.");
        }

        public JsonObject GetObject()
        {
            return this;
        }

        public IEnumerator<KeyValuePair<string, IJsonValue>> GetEnumerator()
        {
            return Node.Select(p => new KeyValuePair<string, IJsonValue>(p.Key, JsonValue.Wrap(p.Value))).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public sealed class JsonArray : IJsonValue, IEnumerable<IJsonValue>
    {
        public JsonArray() : this(new Nodes.JsonArray())
        {
        }

        internal JsonArray(Nodes.JsonArray node)
        {
            Node = node;
        }

        internal Nodes.JsonArray Node { get; }

        public int Count => Node.Count;

        public IJsonValue this[int index] => JsonValue.Wrap(Node[index]);

        public void Add(IJsonValue value)
        {
            Node.Add(JsonValue.Unwrap(value));
        }

        public string Stringify()
        {
            return Node.ToJsonString();
        }

        public string GetString()
        {
            throw new InvalidOperationException("The JSON value is not a string.");
        }

        public JsonArray GetArray()
        {
            return this;
        }

        public JsonObject GetObject()
        {
            throw new InvalidOperationException("The JSON value is not an object.");
        }

        public IEnumerator<IJsonValue> GetEnumerator()
        {
            return Node.Select(JsonValue.Wrap).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
