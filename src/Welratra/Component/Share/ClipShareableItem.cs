/*
 * Builds share data from a clip: its title, its thumbnail, and a link taken from the first remark
 * when the clip has remarks, otherwise the clip's own share link.
 */
using UnityEngine;

namespace Welratra.Component.Share
{
    public class ClipShareableItem : ShareableItem
    {
        public ClipShareableItem(Clip clip)
        {
            this.title = clip.title;
            if (clip.remarks != null && clip.remarks.Length != 0)
            {
                this.url = clip.remarks[0].shareURL;
            }
            else
            {
                this.url = clip.shareURL;
            }
            this.thumnailUrl = clip.thumbnailURL;
        }
    }
}
