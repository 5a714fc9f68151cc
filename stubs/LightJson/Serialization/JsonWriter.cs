// Stand-in for the missing core of the LightJson library (src/LightJson holds the rest), compiled into the app.
/*
 * Turns a JsonValue into JSON text, compact or indented with two spaces. Strings escape quote,
 * backslash and every control character. Numbers use the shortest round-trip invariant form, and
 * NaN or infinity (which JSON cannot express) is written as null. An object or array that contains
 * itself throws InvalidOperationException instead of recursing forever.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace LightJson.Serialization
{
    /// <summary>
    /// Writes JsonValues as JSON text.
    /// </summary>
    public sealed class JsonWriter
    {
        private readonly StringBuilder builder = new StringBuilder();
        private readonly bool pretty;
        private readonly HashSet<object> open = new HashSet<object>(ReferenceEqualityComparer.Instance);
        private int indent;

        private JsonWriter(bool pretty)
        {
            this.pretty = pretty;
        }

        /// <summary>
        /// Serializes the given value into JSON text.
        /// </summary>
        public static string Serialize(JsonValue value, bool pretty = false)
        {
            var writer = new JsonWriter(pretty);
            writer.Write(value);
            return writer.builder.ToString();
        }

        private void Write(JsonValue value)
        {
            switch (value.Type)
            {
                case JsonValueType.Boolean:
                    builder.Append(value.AsBoolean ? "true" : "false");
                    break;
                case JsonValueType.Number:
                    WriteNumber(value.AsNumber);
                    break;
                case JsonValueType.String:
                    WriteString(value.AsString);
                    break;
                case JsonValueType.Object:
                    WriteObject(value.AsJsonObject);
                    break;
                case JsonValueType.Array:
                    WriteArray(value.AsJsonArray);
                    break;
                default:
                    builder.Append("null");
                    break;
            }
        }

        private void WriteNumber(double number)
        {
            if (double.IsNaN(number) || double.IsInfinity(number))
            {
                builder.Append("null");
            }
            else
            {
                builder.Append(number.ToString("R", CultureInfo.InvariantCulture));
            }
        }

        private void WriteString(string text)
        {
            builder.Append('"');
            foreach (char c in text)
            {
                switch (c)
                {
                    case '"': builder.Append("\\\""); break;
                    case '\\': builder.Append("\\\\"); break;
                    case '\b': builder.Append("\\b"); break;
                    case '\f': builder.Append("\\f"); break;
                    case '\n': builder.Append("\\n"); break;
                    case '\r': builder.Append("\\r"); break;
                    case '\t': builder.Append("\\t"); break;
                    default:
                        if (c < ' ')
                        {
                            builder.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                        }
                        else
                        {
                            builder.Append(c);
                        }
                        break;
                }
            }
            builder.Append('"');
        }

        private void WriteObject(JsonObject obj)
        {
            Open(obj, '{');
            bool first = true;
            foreach (var property in obj)
            {
                NextItem(ref first);
                WriteString(property.Key);
                builder.Append(pretty ? ": " : ":");
                Write(property.Value);
            }
            Close(obj, '}', first);
        }

        private void WriteArray(JsonArray array)
        {
            Open(array, '[');
            bool first = true;
            foreach (var item in array)
            {
                NextItem(ref first);
                Write(item);
            }
            Close(array, ']', first);
        }

        private void Open(object container, char bracket)
        {
            if (!open.Add(container))
            {
                throw new InvalidOperationException("Cannot serialize a JsonObject or JsonArray that contains itself.");
            }

            builder.Append(bracket);
            indent++;
        }

        private void NextItem(ref bool first)
        {
            if (!first) builder.Append(',');
            first = false;
            NewLine();
        }

        private void Close(object container, char bracket, bool empty)
        {
            open.Remove(container);
            indent--;
            // An empty container stays on one line: {} or [].
            if (!empty) NewLine();
            builder.Append(bracket);
        }

        private void NewLine()
        {
            if (pretty)
            {
                builder.Append('\n').Append(' ', indent * 2);
            }
        }
    }
}
