/*
 * Builds share data from a user's name, share link and avatar.
 */
using UnityEngine;

namespace Welratra.Component.Share
{
    public class UserShareableItem : ShareableItem
    {
        public UserShareableItem(User user)
        {
            this.title = user.name;
            this.url = user.shareURL;
            this.thumnailUrl = user.avatar;
        }
    }
}
