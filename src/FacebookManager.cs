/*
 * Wraps the Facebook SDK for sign-in. Init starts the SDK, or re-logs app activation if it is
 * already running, on Awake and on each resume. LogInWithFacebook asks for the public_profile and
 * email read permissions. AuthCallback keeps the access token and requests id, name and email
 * through the Graph API, and GetFacebookInfo stores name and email before reporting through
 * onLogin. A cancelled login or a failed Graph call reports false. The stored token backs the user
 * ID and token string properties.
 */
using System.Collections.Generic;
using UnityEngine;
using Facebook.Unity;
using UnityEngine.Events;
using System;

public class FacebookManager : Singleton<FacebookManager>
{
    public UnityAction<bool> onLogin;
    public string facebookAppID
    {
        get
        {
            return FB.AppId;
        }
    }

    public string facebookClientToken
    {
        get
        {
            return FB.ClientToken;
        }
    }

    public string facebookUserID
    {
        get {
            // Null until a login succeeds, because the token field is only set in AuthCallback.
            return _facebookAccessToken?.UserId;
        }
    }

    public string accessTokenString
    {
        get {
            return _facebookAccessToken?.TokenString;
        }
    }

    public string emailID { get; protected set; }

    public string name { get; protected set; }

    public bool isLoggedIn {
        get {
            return FB.IsLoggedIn;
        }
    }

    private AccessToken _facebookAccessToken;

    private string[] _defaultReadPermissions = new string[] { "public_profile", "email"};

    private void Awake()
    {
        Init();
    }

    void OnApplicationPause(bool pauseStatus)
    {
        // Runs only on resume (pauseStatus false), so activation is logged each time the app
        // returns to the foreground.
        if (!pauseStatus)
        {
            Init();
        }
    }

    public void Init(Action<bool> callback = null)
    {
        if (!FB.IsInitialized)
        {
            // Initialization is asynchronous, and the callback reports true only after the SDK
            // confirms it is initialized.
            FB.Init(() => {
                if (FB.IsInitialized)
                {
                    FB.ActivateApp();
                    callback?.Invoke(true);
                }
                else
                {
                    Debug.Log("Failed to Initialize the Facebook SDK");
                    callback?.Invoke(false);
                }
            }, OnHideUnity);
        }
        else
        {
            // The SDK is already up, so only activation is logged again and success is reported at
            // once.
            FB.ActivateApp();
            callback?.Invoke(true);
        }
    }

    private void OnHideUnity(bool isAppShown)
    {
    }

    private void ClearData() {
        emailID = "";
        name = "";
    }

    public void LogInWithFacebook()
    {
        // Cleared first so a failed attempt cannot leave name and email from an earlier login.
        ClearData();
        FB.LogInWithReadPermissions(_defaultReadPermissions, AuthCallback);
    }

    private void AuthCallback(ILoginResult result)
    {
        if (FB.IsLoggedIn)
        {
            // AccessToken class will have session details
            _facebookAccessToken = AccessToken.CurrentAccessToken;
            // Print current access token's User ID
            Debug.Log(_facebookAccessToken.UserId);
            // Print current access token's granted permissions
            foreach (string perm in _facebookAccessToken.Permissions)
            {
                Debug.Log(perm);
            }
            //send request to get user graph info
            FB.API("/me?fields=id,name,email", HttpMethod.GET, GetFacebookInfo, new Dictionary<string, string>());
        }
        else
        {
            Debug.Log("User cancelled login: "+ result.Error);
            onLogin?.Invoke(false);
        }
    }

    private void GetFacebookInfo(IResult result)
    {
        // Reads the id, name and email keys, which are the fields requested in AuthCallback.
        if (result.Error == null)
        {
            Debug.Log(result.ResultDictionary["id"].ToString());
            Debug.Log(result.ResultDictionary["name"].ToString());
            Debug.Log(result.ResultDictionary["email"].ToString());

            emailID = result.ResultDictionary["email"].ToString();
            name = result.ResultDictionary["name"].ToString();

            onLogin?.Invoke(true);
        }
        else
        {
            Debug.Log(result.Error);
            onLogin?.Invoke(false);
        }
    }

}
