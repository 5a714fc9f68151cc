// Stand-in for the missing core of the LightJson library (src/LightJson holds the rest), compiled into the app.
/*
 * A recursive-descent JSON parser over TextScanner. Accepts one value (object, array, string,
 * number, true, false or null) surrounded by optional whitespace, and nothing after it. Errors are
 * JsonParseException: IncompleteMessage when the text ends early, DuplicateObjectKeys at the start
 * of a repeated key, and InvalidOrUnexpectedCharacter at the offending character, which is peeked
 * but not consumed so the position points just before it.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace LightJson.Serialization
{
    /// <summary>
    /// Reads JSON text into JsonValues.
    /// </summary>
    public sealed class JsonReader
    {
        private TextScanner scanner;

        private JsonReader(TextReader reader)
        {
            this.scanner = new TextScanner(reader);
        }

        /// <summary>
        /// Parses the JSON text read from the given TextReader.
        /// </summary>
        /// <exception cref="JsonParseException">The text is not valid JSON.</exception>
        public static JsonValue Parse(TextReader reader)
        {
            if (reader == null) throw new ArgumentNullException(nameof(reader));
            return new JsonReader(reader).ParseDocument();
        }

        /// <summary>
        /// Parses the given JSON text.
        /// </summary>
        /// <exception cref="JsonParseException">The text is not valid JSON.</exception>
        public static JsonValue Parse(string source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            using (var reader = new StringReader(source))
            {
                return Parse(reader);
            }
        }

        private JsonValue ParseDocument()
        {
            JsonValue value = ReadValue();

            // SkipWhitespace throws at the end of text, so trailing whitespace is skipped by hand.
            while (scanner.CanRead && char.IsWhiteSpace(scanner.Peek())) scanner.Read();
            if (scanner.CanRead) throw Unexpected("Unexpected text after the JSON value");

            return value;
        }

        private JsonValue ReadValue()
        {
            scanner.SkipWhitespace();
            char next = scanner.Peek();
            switch (next)
            {
                case '{':
                    return ReadObject();
                case '[':
                    return ReadArray();
                case '"':
                    return ReadString();
                case 't':
                    scanner.Assert("true");
                    return true;
                case 'f':
                    scanner.Assert("false");
                    return false;
                case 'n':
                    scanner.Assert("null");
                    return JsonValue.Null;
                default:
                    if (next == '-' || IsDigit(next)) return ReadNumber();
                    throw Unexpected($"Unexpected character '{next}'");
            }
        }

        private JsonObject ReadObject()
        {
            var obj = new JsonObject();
            scanner.Assert('{');
            scanner.SkipWhitespace();
            if (scanner.Peek() == '}')
            {
                scanner.Read();
                return obj;
            }

            while (true)
            {
                scanner.SkipWhitespace();
                TextPosition keyPosition = scanner.Position;
                if (scanner.Peek() != '"') throw Unexpected("Expected a property name");
                string key = ReadString();
                if (obj.ContainsKey(key))
                {
                    throw new JsonParseException($"Duplicate key \"{key}\"", JsonParseException.ErrorType.DuplicateObjectKeys, keyPosition);
                }

                scanner.SkipWhitespace();
                scanner.Assert(':');
                obj.Add(key, ReadValue());

                scanner.SkipWhitespace();
                char next = scanner.Peek();
                if (next == '}')
                {
                    scanner.Read();
                    return obj;
                }
                if (next != ',') throw Unexpected("Expected ',' or '}'");
                scanner.Read();
            }
        }

        private JsonArray ReadArray()
        {
            var array = new JsonArray();
            scanner.Assert('[');
            scanner.SkipWhitespace();
            if (scanner.Peek() == ']')
            {
                scanner.Read();
                return array;
            }

            while (true)
            {
                array.Add(ReadValue());

                scanner.SkipWhitespace();
                char next = scanner.Peek();
                if (next == ']')
                {
                    scanner.Read();
                    return array;
                }
                if (next != ',') throw Unexpected("Expected ',' or ']'");
                scanner.Read();
            }
        }

        private string ReadString()
        {
            var builder = new StringBuilder();
            scanner.Assert('"');

            while (true)
            {
                char c = scanner.Peek();
                if (c < ' ') throw Unexpected("Control characters must be escaped in a string");
                scanner.Read();

                if (c == '"') return builder.ToString();
                if (c != '\\')
                {
                    builder.Append(c);
                    continue;
                }

                char escape = scanner.Peek();
                switch (escape)
                {
                    case '"': case '\\': case '/': builder.Append(escape); break;
                    case 'b': builder.Append('\b'); break;
                    case 'f': builder.Append('\f'); break;
                    case 'n': builder.Append('\n'); break;
                    case 'r': builder.Append('\r'); break;
                    case 't': builder.Append('\t'); break;
                    case 'u': break;
                    default: throw Unexpected($"Invalid escape sequence '\\{escape}'");
                }
                scanner.Read();

                if (escape == 'u')
                {
                    int code = 0;
                    for (int i = 0; i < 4; i++)
                    {
                        int digit = HexValue(scanner.Peek());
                        if (digit < 0) throw Unexpected("Expected a hexadecimal digit");
                        scanner.Read();
                        code = code * 16 + digit;
                    }
                    // Surrogate pairs arrive as two escapes and join up in the builder.
                    builder.Append((char)code);
                }
            }
        }

        private JsonValue ReadNumber()
        {
            // Grammar: -? (0 | [1-9][0-9]*) (. [0-9]+)? ([eE] [+-]? [0-9]+)?
            var builder = new StringBuilder();
            if (scanner.Peek() == '-') builder.Append(scanner.Read());

            if (scanner.Peek() == '0')
            {
                builder.Append(scanner.Read());
            }
            else
            {
                ReadDigits(builder);
            }

            if (scanner.CanRead && scanner.Peek() == '.')
            {
                builder.Append(scanner.Read());
                ReadDigits(builder);
            }

            if (scanner.CanRead && (scanner.Peek() == 'e' || scanner.Peek() == 'E'))
            {
                builder.Append(scanner.Read());
                if (scanner.Peek() == '+' || scanner.Peek() == '-') builder.Append(scanner.Read());
                ReadDigits(builder);
            }

            return double.Parse(builder.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads one or more digits; the first is required.
        /// </summary>
        private void ReadDigits(StringBuilder builder)
        {
            if (!IsDigit(scanner.Peek())) throw Unexpected("Expected a digit");
            do
            {
                builder.Append(scanner.Read());
            }
            while (scanner.CanRead && IsDigit(scanner.Peek()));
        }

        private static bool IsDigit(char c)
        {
            return c >= '0' && c <= '9';
        }

        private static int HexValue(char c)
        {
            if (c >= '0' && c <= '9') return c - '0';
            if (c >= 'a' && c <= 'f') return c - 'a' + 10;
            if (c >= 'A' && c <= 'F') return c - 'A' + 10;
            return -1;
        }

        private JsonParseException Unexpected(string message)
        {
            return new JsonParseException(message, JsonParseException.ErrorType.InvalidOrUnexpectedCharacter, scanner.Position);
        }
    }
}
