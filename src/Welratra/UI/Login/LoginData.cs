/*
 * Event payload that carries the user ID and password typed into the login form from the sending
 * GameObject to whichever handler submits them.
 */
using Framework.EventSystems;
using UnityEngine;
using Framework.UI;


namespace Welratra.UI.Login
{
    public class LoginData : WDBaseEventData
    {
        public string userID;
        public string password;

        public LoginData(GameObject sender, string userID, string password) : base(sender)
        {
            this.userID = userID;
            this.password = password;
        }
    }
}
