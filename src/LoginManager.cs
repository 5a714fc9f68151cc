/*
 * The app's signed-in user: a guest of this device or an account. Every sign-in and account call goes through
 * LoginService from here; the credentials and the user token are kept across restarts (PlayerPrefs USER_ID and
 * USER_TOKEN, UserCredentials' file) and every change is told to the listeners as (old, new).
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using LoginError = LoginService.LoginError;
using LoginResponse = LoginService.LoginResponse;
using WelratraErrors = Welratra.Errors;

public class LoginManager : Singleton<LoginManager>
{
    /// <summary>
    /// PlayerPrefs keys that keep the signed-in user's id and token between launches.
    /// </summary>
    const string USER_ID = "USER_ID";
    const string USER_TOKEN = "USER_TOKEN";

    /// <summary>
    /// Listeners get (old, new). old is null when the saved user is announced at start.
    /// </summary>
    public UnityAction<UserCredentials, UserCredentials> onCredentialsDidChange;

    public UserCredentials currentCredentials { get; private set; }
    public string UserToken { get; private set; }

    public bool isAnonymousUser
    {
        // A guest has an id but is not logged in. No credentials, or credentials with a null id,
        // count as no guest.
        get { return currentCredentials?.id != null && !currentCredentials.isLoggedIn; }
    }

    long? GuestID
    {
        // Sent with each sign-in and with CreateUser. It is null once a user is logged in or when
        // there is no user.
        get { return isAnonymousUser ? currentCredentials.id : null; }
    }

    public void AddCredentialsChangedListner(UnityAction<UserCredentials, UserCredentials> listener)
    {
        onCredentialsDidChange += listener;
        // A listener added while a user is known hears about that user at once, as (current,
        // current). With no user it waits for the first change.
        if (currentCredentials != null)
        {
            listener(currentCredentials, currentCredentials);
        }
    }

    public void RemoveCredentialsChangedListner(UnityAction<UserCredentials, UserCredentials> listener)
    {
        onCredentialsDidChange -= listener;
    }

    void Awake()
    {
        // With no saved id nothing is loaded and Start returns early, so no guest is requested
        // until some caller asks for one.
        if (PlayerPrefs.HasKey(USER_ID))
        {
            currentCredentials = new UserCredentials { id = PlayerPrefs.GetInt(USER_ID) };
            currentCredentials.Load();
            UserToken = PlayerPrefs.GetString(USER_TOKEN);
        }
    }

    // After every Awake, so that the listeners hear the saved user; then the token is checked (the backend may
    // have forgotten it) and a guest of this device takes its place if it is no longer good.
    void Start()
    {
        if (currentCredentials == null)
        {
            return;
        }
        onCredentialsDidChange?.Invoke(null, currentCredentials);
        LoginService.VerifyUserToken(UserToken, (response, error) =>
        {
            // A good token brings back the user's current record, which replaces the saved one.
            if (error == null && response?.user != null)
            {
                SetCredentials(response);
            }
            else if (error != null && error.type != LoginError.Type.none)
            {
                RequestAnonymousUser(null);
            }
        });
    }

    #region Sign in and out

    public void RequestAnonymousUser(Action<Error> onComplete)
    {
        // The guest is asked for with the device's unique identifier.
        LoginService.GetAnonymousUser(SystemInfo.deviceUniqueIdentifier, (response, error) => SignedIn(response, error, onComplete));
    }

    public void Login(string userID, string password, Action<Error> onComplete)
    {
        LoginService.Login(userID, password, GuestID, (response, error) => SignedIn(response, error, onComplete));
    }

    public void Login(bool google, string userID, string token, string appID, Action<Error> onComplete)
    {
        UnityAction<LoginResponse, LoginError> done = (response, error) => SignedIn(response, error, onComplete);
        // The flag picks the provider. Both providers share the same completion.
        if (google)
        {
            LoginService.LoginWithGoogle(userID, token, appID, GuestID, done);
        }
        else
        {
            LoginService.LoginWithFacebook(userID, token, appID, GuestID, done);
        }
    }

    public void CreateUser(Dictionary<string, object> userInfo, string facebookAppID, Action<Error> onComplete)
    {
        // The Facebook app id is sent only when the user info holds a facebookUserId; otherwise an
        // empty string is sent.
        string facebook = userInfo.ContainsKey("facebookUserId") ? facebookAppID : "";
        LoginService.CreateUser(userInfo, GuestID, facebook, (response, error) => SignedIn(response, error, onComplete));
    }

    public void Logout(Action<WelratraErrors.Error> onComplete)
    {
        // Logging out means signing in as the device's guest. SetCredentials then clears the old
        // user's saved data when the ids differ.
        RequestAnonymousUser(error => onComplete?.Invoke(Wrap(error)));
    }

    void SignedIn(LoginResponse response, LoginError error, Action<Error> onComplete)
    {
        if (error == null && response?.user != null)
        {
            SetCredentials(response);
        }
        // onComplete gets the service error if there is one. Without an error but also without a
        // user it gets a new LoginError, and on success it gets null.
        onComplete?.Invoke(error ?? (response?.user == null ? new LoginError() : null));
    }

    #endregion

    #region Sign-up checks

    public void CheckEmail(string email, Action<bool> onComplete)
    {
        // Only the absence of an error counts; the response itself is not read.
        LoginService.CheckEmail(email, (response, error) => onComplete?.Invoke(error == null));
    }

    public void UsernameAvailable(string username, Action<bool> onComplete)
    {
        // True needs both an available name and no error.
        LoginService.UsernameAvailable(username, (available, error) => onComplete?.Invoke(available && error == null));
    }

    public void SendSMSCodeToUser(PhoneNumber number, Action<Error> onComplete)
    {
        LoginService.SendSMSCodeToUser(number, error => onComplete?.Invoke(error));
    }

    public void VerifyCodeForUser(string code, PhoneNumber number, Action<Error> onComplete)
    {
        // Sent with the current user token. A returned user record replaces the credentials
        // through Updated.
        LoginService.VerifyCodeForUser(UserToken, code, number, (response, error) => Updated(response, error, onComplete));
    }

    public void SendVerificationEmail(string email, Action<Error> onComplete)
    {
        LoginService.SendVerificationEmail(UserToken, email, (response, error) => Updated(response, error, onComplete));
    }

    #endregion

    #region Account

    public void VerifyCurrentPassword(string password, Action<bool, WelratraErrors.Error> onComplete)
    {
        // With no user, or a user with no id, the check is sent for id 0.
        LoginService.VerifyCurrentPassword(currentCredentials?.id ?? 0, password, (correct, error) => onComplete?.Invoke(correct, Wrap(error)));
    }

    public void ChangePassword(string oldPassword, string newPassword, Action<WelratraErrors.Error> onComplete)
    {
        // The login error is wrapped into the profile screens' error type before it is passed on.
        LoginService.ChangePassword(UserToken, oldPassword, newPassword, (response, error) => Updated(response, error, e => onComplete?.Invoke(Wrap(e))));
    }

    public void UpdateName(string name)
    {
        UpdateProfile(new Dictionary<string, object> { { "name", name } });
    }

    public void UpdateDescription(string description)
    {
        UpdateProfile(new Dictionary<string, object> { { "description", description } });
    }

    public void SetUserGender(Gender gender, string customGender)
    {
        UpdateProfile(new Dictionary<string, object> { { "genderId", (int)gender }, { "genderMore", customGender } });
    }

    public void SetUserBirthday(DateTime birthday)
    {
        UpdateProfile(new Dictionary<string, object> { { "birthYear", birthday.Year }, { "birthMonth", birthday.Month }, { "birthDay", birthday.Day } });
    }

    public void UpdateProfileImage(string url, string compressedUrl)
    {
        UpdateProfile(new Dictionary<string, object> { { "avatar", url } });
    }

    public void ConnectToFacebook(string facebookAppID, Dictionary<string, object> user, Dictionary<string, object> authData)
    {
        UpdateProfile(user, authData);
    }

    void UpdateProfile(Dictionary<string, object> fields, Dictionary<string, object> thirdParty = null)
    {
        // No callback reaches the caller. A successful update is seen only through the
        // credentials-changed listeners.
        LoginService.UpdateProfile(UserToken, fields, thirdParty, (response, error) => Updated(response, error, null));
    }

    #endregion

    // A call that answers with the user's record: the credentials take it.
    void Updated(LoginResponse response, LoginError error, Action<Error> onComplete)
    {
        if (error == null && response?.user != null)
        {
            SetCredentials(response);
        }
        onComplete?.Invoke(error);
    }

    void SetCredentials(LoginResponse response)
    {
        UserCredentials old = currentCredentials;
        currentCredentials = response.user;
        // A response without a token keeps the current one.
        UserToken = response.userToken ?? UserToken;
        // The old user's saved data is cleared only when the user changes. The same id is just
        // saved again with the new record.
        if (old != null && old.id != currentCredentials.id)
        {
            old.Clear();
        }
        currentCredentials.Save();
        // A user with a null id is saved as id 0.
        PlayerPrefs.SetInt(USER_ID, currentCredentials.id ?? 0);
        PlayerPrefs.SetString(USER_TOKEN, UserToken);
        PlayerPrefs.Save();
        // Listeners hear about the change only after the id, token and credentials are saved.
        onCredentialsDidChange?.Invoke(old, currentCredentials);
    }

    static WelratraErrors.Error Wrap(Error error)
    {
        // A null error stays null. Otherwise a new LoginError is built from the raw error, and its
        // fields are the ones copied into the Welratra error.
        return error == null ? null : new WelratraErrors.Error(new LoginError(error.RawError));
    }
}
