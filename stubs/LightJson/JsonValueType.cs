// Stand-in for the missing core of the LightJson library (src/LightJson holds the rest), compiled into the app.
/*
 * The kinds of value a JsonValue can hold. Null is the zero value, so default(JsonValue) is JSON null.
 */
namespace LightJson
{
    /// <summary>
    /// Enumerates the types of Json values.
    /// </summary>
    public enum JsonValueType : byte
    {
        Null = 0,
        Boolean,
        Number,
        String,
        Object,
        Array,
    }
}
