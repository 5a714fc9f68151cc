/*
 * Reads characters from a TextReader one at a time while keeping a line and column count, so a
 * JSON parser can look ahead, consume characters and check for expected text. Peek looks ahead
 * without moving, and Read consumes one character and updates the position. SkipWhitespace and
 * both Assert overloads are built from those two. Any attempt to look past the end throws
 * JsonParseException of type IncompleteMessage carrying the current position, so callers that need
 * a clean end check use CanRead first.
 */
using System;
using System.IO;

namespace LightJson.Serialization
{
    /// <summary>
    /// A class which can parse and navigate a sequence of text.
    /// </summary>
    public sealed class TextScanner
    {
        private TextReader reader;
        /// <summary>
        /// Only Read advances the line and column; column counts the characters consumed on the
        /// current line and resets to 0 after a newline.
        /// </summary>
        private TextPosition position;

        /// <summary>
        /// Gets the current position in the text.
        /// </summary>
        public TextPosition Position => position;

        /// <summary>
        /// Gets a value indicating whether there is still text left to read.
        /// </summary>
        public bool CanRead => reader.Peek() != -1;

        /// <summary>
        /// Initializes a new instance of the TextScanner class using the
        /// given TextReader as an input source.
        /// </summary>
        public TextScanner(TextReader reader)
        {
            this.reader = reader;
        }

        /// <summary>
        /// Peeks the next character in the text.
        /// </summary>
        /// <exception cref="JsonParseException">
        /// Thrown if there are no more characters in the text.
        /// </exception>
        public char Peek()
        {
            var next = reader.Peek();
            if (next == -1)
            {
                throw new JsonParseException(JsonParseException.ErrorType.IncompleteMessage, this.position);
            }
            else
            {
                return (char)next;
            }
        }

        /// <summary>
        /// Reads the next character in the text and advances the read
        /// position.
        /// </summary>
        /// <exception cref="JsonParseException">
        /// Thrown if there are no more characters in the text.
        /// </exception>
        public char Read()
        {
            var read = reader.Read();
            if (read == -1)
            {
                throw new JsonParseException(JsonParseException.ErrorType.IncompleteMessage, this.position);
            }

            switch (read)
            {
                // Carriage return characters are the jerks of text parsing,
                // because there are three different ways to decode them:
                // - Ignore '\r', and simply read the next character.
                // - Ignore '\r', and only increment the line counter if the
                //   following character is not '\n'.
                // - Treat any of the individual character as a newline
                //   character, and skip the next character if it's '\n'.
                //
                // We use this last approach since it has the benefit of getting
                // the correct line count for text files of all platforms
                // (especially textfiles on older-gen Mac which uses only '\r').

                case '\r':
                    // With "a\r\nb", 'a' leaves column 1, the '\r' also swallows the '\n' so the
                    // pair counts as one line break, and 'b' starts the new line at column 1. A
                    // lone '\r', including one at the end of input, takes the same newline path.
                    if (reader.Peek() == '\n') reader.Read();
                    goto case '\n';

                case '\n':
                    this.position.line++;
                    this.position.column = 0;
                    // Every form of line break is returned as '\n', so callers only ever see one
                    // newline character.
                    return '\n';

                default:
                    this.position.column++;
                    return (char)read;
            }
        }

        /// <summary>
        /// Skips any whitespace characters until the next significant
        /// character is encountered.
        /// </summary>
        /// <exception cref="JsonParseException">
        /// Thrown if there are no more characters in the text.
        ///
        /// Note that for normal-thrown, this exception is actually normal.
        /// It indicates correct behaviour: there are no more significant
        /// characters remaining, as expected.
        /// </exception>
        public void SkipWhitespace()
        {
            while (Char.IsWhiteSpace(this.Peek())) this.Read();
        }

        /// <summary>
        /// Asserts that the next character is the same as the given character,
        /// and advances the read position.
        /// </summary>
        /// <exception cref="JsonParseException">
        /// Thrown if the next character does not match the expected character,
        /// or if there are no more characters in the text.
        /// </exception>
        public void Assert(char next)
        {
            // Peeking first leaves a mismatched character unconsumed, so the error position points
            // just before it and the scanner stays on it.
            if (this.Peek() == next)
            {
                this.Read();
            }
            else
            {
                throw new JsonParseException(
                    $"Parser expected '{next}'",
                    JsonParseException.ErrorType.InvalidOrUnexpectedCharacter,
                    this.position
                );
            }
        }

        /// <summary>
        /// Asserts that the next series of characters are the same as the given
        /// series of characters, and advances the read position.
        /// </summary>
        /// <exception cref="JsonParseException">
        /// Thrown if there are an insufficient number of characters in the text
        /// for the assertion, or if any of the characters does not match the
        /// expected characters.
        /// </exception>
        public void Assert(string next)
        {
            try
            {
                // Each character is checked and consumed in turn, so on a mismatch the matching
                // prefix has already been read; an empty string consumes nothing and never throws.
                for (int i = 0; i < next.Length; i++)
                {
                    this.Assert(next[i]);
                }
            }
            catch (JsonParseException exception) when (exception.Type == JsonParseException.ErrorType.InvalidOrUnexpectedCharacter)
            {
                // Only mismatches are rewrapped, naming the whole expected string; running out of
                // text passes through as IncompleteMessage. For example, Assert("true") on "trux"
                // starting at column 0 consumes "tru" and throws at column 3.
                throw new JsonParseException(
                    $"Parser expected '{next}'",
                    JsonParseException.ErrorType.InvalidOrUnexpectedCharacter,
                    this.position
                );
            }
        }
    }
}
