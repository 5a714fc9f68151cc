// Stand-in for the missing core of the LightJson library (src/LightJson holds the rest), compiled into the app.
/*
 * The error thrown for malformed JSON text: the kind of error and the scanner position where it was
 * found. Without an explicit message, the message is chosen from the kind.
 */
using System;

namespace LightJson.Serialization
{
    /// <summary>
    /// The exception that is thrown when a JSON message cannot be parsed.
    /// </summary>
    public sealed class JsonParseException : Exception
    {
        /// <summary>
        /// Gets the position in the text where the error was found.
        /// </summary>
        public TextPosition Position { get; }

        /// <summary>
        /// Gets the kind of error.
        /// </summary>
        public ErrorType Type { get; }

        /// <summary>
        /// Initializes a new JsonParseException with a message chosen from the error type.
        /// </summary>
        public JsonParseException(ErrorType type, TextPosition position)
            : this(GetDefaultMessage(type), type, position)
        {
        }

        /// <summary>
        /// Initializes a new JsonParseException with the given message.
        /// </summary>
        public JsonParseException(string message, ErrorType type, TextPosition position)
            : base(message)
        {
            this.Type = type;
            this.Position = position;
        }

        private static string GetDefaultMessage(ErrorType type)
        {
            switch (type)
            {
                case ErrorType.IncompleteMessage:
                    return "The string ended before a value could be parsed.";
                case ErrorType.DuplicateObjectKeys:
                    return "The parser found a duplicate key in an object.";
                case ErrorType.InvalidOrUnexpectedCharacter:
                    return "The parser encountered an invalid or unexpected character.";
                default:
                    return "An error occurred while parsing the JSON message.";
            }
        }

        /// <summary>
        /// Enumerates the kinds of parse error.
        /// </summary>
        public enum ErrorType : int
        {
            Unknown = 0,
            IncompleteMessage,
            DuplicateObjectKeys,
            InvalidOrUnexpectedCharacter,
        }
    }
}
