/*
 * A JSON object backed by a dictionary from property name to JsonValue. Reading through the
 * indexer returns JsonValue.Null for a missing key instead of throwing, and writing inserts or
 * replaces. The Add methods and Clear return the same object so calls can be chained. The object
 * enumerates as name and value pairs, or as bare values through the second interface. ToString
 * hands the object to JsonWriter, and the nested debug view controls how the debugger shows each
 * property.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LightJson.Serialization;
using System.Diagnostics;

namespace LightJson
{
    /// <summary>
    /// Represents a JSON object.
    /// A JSON object is an unordered set of name/value pairs (key/JsonValue).
    /// </summary>
    [DebuggerDisplay("Count = {Count}")]
    [DebuggerTypeProxy(typeof(JsonObjectDebugView))]
    public sealed class JsonObject : IEnumerable<KeyValuePair<string, JsonValue>>, IEnumerable<JsonValue>
    {
        /// <summary>
        /// Keys use the default string comparer of Dictionary, so they are case-sensitive, and a
        /// null key throws.
        /// </summary>
        private IDictionary<string, JsonValue> properties;

        ///<summary>
        /// Get the number of key/value pair contained in the JsonObject.
        ///</summary>
        public int Count
        {
            get { return properties.Count; }
        }

        ///<summary>
        /// Access the JsonObject like a dictionary.
        ///</summary>
        public JsonValue this[string key]
        {
            get
            {
                JsonValue value;
                // A missing key and a key that holds JSON null both return JsonValue.Null here.
                // ContainsKey tells them apart.
                if (properties.TryGetValue(key, out value))
                {
                    return value;
                }

                return JsonValue.Null;
            }

            set
            {
                // Overwrites an existing key, unlike Add, which throws on a duplicate.
                properties[key] = value;
            }
        }

        /// <summary>
        /// Initializes a new empty JsonObject.
        /// </summary>
        public JsonObject()
        {
            this.properties = new Dictionary<string, JsonValue>();
        }

        /// <summary>
        /// Adds a new key to the JsonObject with a null value.
        /// </summary>
        public JsonObject Add(string key)
        {
            return this.Add(key, JsonValue.Null);
        }

        /// <summary>
        /// Adds a key/value pair to the JsonObject.
        /// </summary>
        public JsonObject Add(string key, JsonValue value)
        {
            // Dictionary.Add throws ArgumentException when the key already exists.
            this.properties.Add(key, value);
            return this;
        }

        /// <summary>
        /// Adds a key/value pair to the JsonObject if the specified value is not Json null.
        /// </summary>
        public JsonObject AddIfNotNull(string key, JsonValue value)
        {
            // Null values are dropped, but a non-null value for an existing key still throws
            // through Add.
            if (!value.IsNull)
            {
                this.Add(key, value);
            }

            return this;
        }

        /// <summary>
        /// Removes a key (and its associated value) from the JsonObject.
        /// </summary>
        public bool Remove(string key)
        {
            return this.properties.Remove(key);
        }

        /// <summary>
        /// Removes all key/value pairs from the JsonObject.
        /// </summary>
        public JsonObject Clear()
        {
            this.properties.Clear();
            return this;
        }

        /// <summary>
        /// Determines if the given key exist on the JsonObject.
        /// </summary>
        public bool ContainsKey(string key)
        {
            return this.properties.ContainsKey(key);
        }

        /// <summary>
        /// Determines if the given key exist on the JsonObject, while returning it's value.
        /// </summary>
        public bool ContainsKey(string key, out JsonValue value)
        {
            return this.properties.TryGetValue(key, out value);
        }

        /// <summary>
        /// Determines if the given value exist on the JsonObject.
        /// </summary>
        public bool Contains(JsonValue value)
        {
            // A linear scan of the values, compared with JsonValue's equality.
            return this.properties.Values.Contains(value);
        }

        /// <summary>
        /// Gets the enumerator for this object.
        /// </summary>
        public IEnumerator<KeyValuePair<string, JsonValue>> GetEnumerator()
        {
            return this.properties.GetEnumerator();
        }

        /// <summary>
        /// Gets the enumerator for this object.
        /// </summary>
        IEnumerator<JsonValue> IEnumerable<JsonValue>.GetEnumerator()
        {
            // The explicit implementation means a plain foreach yields pairs. Cast to IEnumerable
            // of JsonValue to get only the values.
            return this.properties.Values.GetEnumerator();
        }

        /// <summary>
        /// Gets the enumerator for this object.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            // The non-generic form also yields the pairs.
            return GetEnumerator();
        }

        /// <summary>
        /// Serializes the JsonObject into it's JSON text representation.
        /// </summary>
        public override string ToString()
        {
            return ToString(false);
        }

        /// <summary>
        /// Serializes the JsonObject into it's JSON text representation.
        /// </summary>
        public string ToString(bool pretty)
        {
            return JsonWriter.Serialize(this, pretty);
        }

        /// <summary>
        /// Provides visualization of the JsonObject's properties in the debugger.
        /// </summary>
        private class JsonObjectDebugView
        {
            private JsonObject jsonObject;

            public JsonObjectDebugView(JsonObject jsonObject)
            {
                this.jsonObject = jsonObject;
            }

            [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
            public KeyValuePair[] Keys
            {
                get
                {
                    // The array is sized to Count and filled in enumeration order, so each slot is
                    // written exactly once.
                    KeyValuePair[] items = new KeyValuePair[this.jsonObject.Count];

                    int index = 0;
                    foreach (var property in this.jsonObject)
                    {
                        items[index] = new KeyValuePair(property.Key, property.Value);
                        index++;
                    }

                    return items;
                }
            }

            [DebuggerDisplay("{value.ToString(),nq}", Name = "{key}", Type = "JsonValue({Type})")]
            public class KeyValuePair
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                private string key;

                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                private JsonValue value;

                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                private JsonValueType Type
                {
                    get { return this.value.Type; }
                }

                [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
                public object View
                {
                    get
                    {
                        // Nested objects and arrays are returned as their own types so the
                        // debugger can expand them through their own views.
                        if (this.value.IsJsonObject)
                        {
                            return (JsonObject)this.value;
                        }
                        else if (this.value.IsJsonArray)
                        {
                            return (JsonArray)this.value;
                        }

                        return this.value;
                    }
                }

                public KeyValuePair(string key, JsonValue value)
                {
                    this.key = key;
                    this.value = value;
                }
            }
        }
    }
}
