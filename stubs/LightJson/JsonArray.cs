// Stand-in for the missing core of the LightJson library (src/LightJson holds the rest), compiled into the app.
/*
 * A JSON array backed by a list of JsonValue. Reading through the indexer outside the bounds returns
 * JsonValue.Null, like a missing key on JsonObject; writing outside the bounds throws. Add returns
 * the same array so calls can be chained. ToString hands the array to JsonWriter.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using LightJson.Serialization;

namespace LightJson
{
    /// <summary>
    /// Represents an ordered collection of JsonValues.
    /// </summary>
    [DebuggerDisplay("Count = {Count}")]
    public sealed class JsonArray : IEnumerable<JsonValue>
    {
        private List<JsonValue> items;

        /// <summary>
        /// Gets the number of values in this collection.
        /// </summary>
        public int Count
        {
            get { return this.items.Count; }
        }

        /// <summary>
        /// Gets or sets the value at the given index; an index out of range reads as JsonValue.Null.
        /// </summary>
        public JsonValue this[int index]
        {
            get
            {
                if (index >= 0 && index < this.items.Count)
                {
                    return this.items[index];
                }

                return JsonValue.Null;
            }

            set
            {
                this.items[index] = value;
            }
        }

        /// <summary>
        /// Initializes a new empty JsonArray.
        /// </summary>
        public JsonArray()
        {
            this.items = new List<JsonValue>();
        }

        /// <summary>
        /// Adds the given value to the end of this collection.
        /// </summary>
        public JsonArray Add(JsonValue value)
        {
            this.items.Add(value);
            return this;
        }

        /// <summary>
        /// Gets the enumerator for this collection.
        /// </summary>
        public IEnumerator<JsonValue> GetEnumerator()
        {
            return this.items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Serializes the JsonArray into its JSON text representation.
        /// </summary>
        public override string ToString()
        {
            return ToString(false);
        }

        /// <summary>
        /// Serializes the JsonArray into its JSON text representation.
        /// </summary>
        public string ToString(bool pretty)
        {
            return JsonWriter.Serialize(this, pretty);
        }
    }
}
