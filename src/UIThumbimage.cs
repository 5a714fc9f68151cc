/*
 * Loads a clip's thumbnail URL into the image, cached under "thumbs/" plus the clip id.
 */
using Norvanor.UI;

public class UIThumbimage : UIURLImage
{
    public void Set(Clip c)
    {
        LoadImage(c.thumbnailURL, "thumbs/" + c.id, false);
    }
}
