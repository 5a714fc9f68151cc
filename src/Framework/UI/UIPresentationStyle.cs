/*
 * Whether a presented view controller hides the one under it (None) or shows over it (Partial).
 */
namespace Framework.UI
{
    public enum UIPresentationStyle
    {
        None = 0,
        Partial
    }
}
