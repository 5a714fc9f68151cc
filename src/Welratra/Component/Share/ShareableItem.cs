/*
 * Base share record of a title, a link and a thumbnail. Subclasses fill the fields, the static
 * methods pick the subclass for a clip or a user, and SetURL lets callers replace the link
 * afterwards.
 */
using UnityEngine;

namespace Welratra.Component.Share
{
    public class ShareableItem
    {
        public string title { get; protected set; }
        public string url { get; protected set; }
        public string thumnailUrl { get; protected set; }

        public static ShareableItem GetShareableClipItem(Clip c)
        {
            return new ClipShareableItem(c);
        }

        public static ShareableItem GetShareableUserItem(User u)
        {
            return new UserShareableItem(u);
        }

        public void SetURL(string url)
        {
            this.url = url;
        }
    }
}
