// Stand-in for the missing core of the LightJson library (src/LightJson holds the rest), compiled into the app.
/*
 * A line and column in parsed text, both counted from 0. The fields are public and mutable because
 * TextScanner advances them in place.
 */
namespace LightJson.Serialization
{
    /// <summary>
    /// Represents a position within a plain text resource.
    /// </summary>
    public struct TextPosition
    {
        /// <summary>
        /// The line number, counted from 0.
        /// </summary>
        public long line;

        /// <summary>
        /// The number of characters already read on the current line.
        /// </summary>
        public long column;

        public override string ToString()
        {
            return $"line {line + 1}, column {column + 1}";
        }
    }
}
