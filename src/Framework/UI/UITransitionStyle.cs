/*
 * How a view controller comes and goes: the window's own setting, at once, or fading.
 */
namespace Framework.UI
{
    public enum UITransitionStyle
    {
        UseEditorValue = 0,
        None,
        DoNotAnimate,
        Fade
    }
}
