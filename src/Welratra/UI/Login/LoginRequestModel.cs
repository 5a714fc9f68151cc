/*
 * Routes login requests to LoginManager and relays each result through onResponseReceived, where a
 * null Error means success. The password, anonymous and Facebook paths all report through
 * OnResponse.
 */
using Framework.EventSystems;
using System;
using UnityEngine.Events;

namespace Welratra.UI.Login
{
    public class LoginRequestModel : SimpleSingleton<LoginRequestModel>
    {
        public Action<Error> onResponseReceived;

        public void SendLoginRequest(string userID, string password)
        {
            LoginManager.Instance.Login(userID, password, OnResponse);
        }

        public void SendAnonymousRequest()
        {
            // An already anonymous user is answered at once with success, without another request.
            if (LoginManager.Instance.isAnonymousUser) OnResponse(null);
            else LoginManager.Instance.RequestAnonymousUser(OnResponse);
        }

        public void SendFacebookLoginRequest(string userID, string token, string appID)
        {
            LoginManager.Instance.Login(false, userID, token, appID, OnResponse);
        }

        private void OnResponse(Error error)
        {
            // With no subscriber the response is simply dropped.
            if(onResponseReceived != null)
                onResponseReceived(error);
        }
    }
}
