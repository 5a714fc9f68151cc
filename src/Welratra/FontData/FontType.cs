/*
 * The three weights of the build's font set.
 */
namespace Welratra.FontData
{
    public enum FontType
    {
        Light = 0,
        Regular = 1,
        Bold = 2
    }
}
