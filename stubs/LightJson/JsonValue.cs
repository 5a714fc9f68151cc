// Stand-in for the missing core of the LightJson library (src/LightJson holds the rest), compiled into the app.
/*
 * A JSON value of any type: null, boolean, number, string, object or array. default(JsonValue) is
 * JSON null, and null strings, objects and arrays convert to it. The As properties return the value
 * when the type matches and the type's default (false, 0, null) otherwise. The indexers reach into a
 * held object or array and throw InvalidOperationException on any other type. Equality compares
 * type and value, with objects and arrays compared by reference. ToString hands the value to
 * JsonWriter, and Parse reads text through JsonReader.
 */
using System;
using System.Diagnostics;
using LightJson.Serialization;

namespace LightJson
{
    /// <summary>
    /// A wrapper object that contains a valid JSON value.
    /// </summary>
    [DebuggerDisplay("{ToString(),nq}", Type = "JsonValue({Type})")]
    public struct JsonValue : IEquatable<JsonValue>
    {
        private readonly JsonValueType type;
        private readonly double number;
        /// <summary>
        /// A bool is stored as the number 0 or 1; strings, objects and arrays are kept here.
        /// </summary>
        private readonly object reference;

        /// <summary>
        /// Represents a null JsonValue.
        /// </summary>
        public static readonly JsonValue Null = default(JsonValue);

        private JsonValue(JsonValueType type, double number, object reference)
        {
            // A null reference for a reference type collapses to JSON null.
            if (reference == null && type >= JsonValueType.String)
            {
                type = JsonValueType.Null;
            }

            this.type = type;
            this.number = number;
            this.reference = reference;
        }

        /// <summary>
        /// Gets the type of this JsonValue.
        /// </summary>
        public JsonValueType Type
        {
            get { return this.type; }
        }

        public bool IsNull => this.type == JsonValueType.Null;

        public bool IsBoolean => this.type == JsonValueType.Boolean;

        public bool IsNumber => this.type == JsonValueType.Number;


        public bool IsJsonObject => this.type == JsonValueType.Object;

        public bool IsJsonArray => this.type == JsonValueType.Array;

        public bool AsBoolean => this.IsBoolean && this.number != 0;

        public double AsNumber => this.IsNumber ? this.number : 0;

        /// <summary>
        /// Gets the number truncated toward zero (0 when this is not a number).
        /// </summary>

        public string AsString => this.reference as string;

        public JsonObject AsJsonObject => this.reference as JsonObject;

        public JsonArray AsJsonArray => this.reference as JsonArray;

        /// <summary>
        /// Gets or sets a property of the held JsonObject.
        /// </summary>
        /// <exception cref="InvalidOperationException">This value is not a JsonObject.</exception>
        public JsonValue this[string key]
        {
            get { return this.RequireObject()[key]; }
            set { this.RequireObject()[key] = value; }
        }

        /// <summary>
        /// Gets or sets an item of the held JsonArray.
        /// </summary>
        /// <exception cref="InvalidOperationException">This value is not a JsonArray.</exception>
        public JsonValue this[int index]
        {
            get { return this.RequireArray()[index]; }
            set { this.RequireArray()[index] = value; }
        }

        private JsonObject RequireObject()
        {
            return this.AsJsonObject
                ?? throw new InvalidOperationException($"This JsonValue is {this.type}, not a JsonObject.");
        }

        private JsonArray RequireArray()
        {
            return this.AsJsonArray
                ?? throw new InvalidOperationException($"This JsonValue is {this.type}, not a JsonArray.");
        }

        public static implicit operator JsonValue(bool value)
        {
            return new JsonValue(JsonValueType.Boolean, value ? 1 : 0, null);
        }

        public static implicit operator JsonValue(double value)
        {
            return new JsonValue(JsonValueType.Number, value, null);
        }

        public static implicit operator JsonValue(string value)
        {
            return new JsonValue(JsonValueType.String, 0, value);
        }

        public static implicit operator JsonValue(JsonObject value)
        {
            return new JsonValue(JsonValueType.Object, 0, value);
        }

        public static implicit operator JsonValue(JsonArray value)
        {
            return new JsonValue(JsonValueType.Array, 0, value);
        }

        /// <exception cref="InvalidCastException">The value is neither a JsonObject nor null.</exception>
        public static explicit operator JsonObject(JsonValue value)
        {
            if (value.IsNull) return null;
            return value.AsJsonObject ?? throw new InvalidCastException($"A {value.type} JsonValue is not a JsonObject.");
        }

        /// <exception cref="InvalidCastException">The value is neither a JsonArray nor null.</exception>
        public static explicit operator JsonArray(JsonValue value)
        {
            if (value.IsNull) return null;
            return value.AsJsonArray ?? throw new InvalidCastException($"A {value.type} JsonValue is not a JsonArray.");
        }

        public static bool operator ==(JsonValue a, JsonValue b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(JsonValue a, JsonValue b)
        {
            return !a.Equals(b);
        }

        public bool Equals(JsonValue other)
        {
            if (this.type != other.type) return false;

            switch (this.type)
            {
                case JsonValueType.Null:
                    return true;
                case JsonValueType.Boolean:
                case JsonValueType.Number:
                    return this.number == other.number;
                case JsonValueType.String:
                    return string.Equals((string)this.reference, (string)other.reference, StringComparison.Ordinal);
                default:
                    return ReferenceEquals(this.reference, other.reference);
            }
        }

        public override bool Equals(object obj)
        {
            return obj is JsonValue other && this.Equals(other);
        }

        public override int GetHashCode()
        {
            switch (this.type)
            {
                case JsonValueType.Null:
                    return 0;
                case JsonValueType.Boolean:
                case JsonValueType.Number:
                    return HashCode.Combine(this.type, this.number);
                case JsonValueType.String:
                    return HashCode.Combine(this.type, StringComparer.Ordinal.GetHashCode((string)this.reference));
                default:
                    return HashCode.Combine(this.type, System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this.reference));
            }
        }

        /// <summary>
        /// Serializes the JsonValue into its JSON text representation.
        /// </summary>
        public override string ToString()
        {
            return ToString(false);
        }

        /// <summary>
        /// Serializes the JsonValue into its JSON text representation.
        /// </summary>
        public string ToString(bool pretty)
        {
            return JsonWriter.Serialize(this, pretty);
        }

        /// <summary>
        /// Parses the given JSON text.
        /// </summary>
        /// <exception cref="JsonParseException">The text is not valid JSON.</exception>
        public static JsonValue Parse(string text)
        {
            return JsonReader.Parse(text);
        }
    }
}
