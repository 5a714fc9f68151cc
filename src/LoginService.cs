/*
 * Builds requests to a remote login service and maps its error codes to typed, localized errors.
 * Each public method packs its arguments into a positional JArray in the order the server expects.
 * It then hands the array to one of two SendRequest overloads, which wrap it in a body naming
 * service, interface, signature, request name and params and post it. Calls are asynchronous, and
 * results arrive through the completion callback as a LoginResponse or a bool, plus a LoginError
 * that is null on success.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Events;

public class LoginService
{
    /// <summary>
    /// Error subtype that turns the raw server string into a Type and a user-facing message.
    /// Unrecognised strings become none with a default LocalizedString.
    /// </summary>
    public class LoginError : Error
    {
        public enum Type
        {
            phoneTaken,
            emailTaken,
            expiredUserToken,
            invalidVerificationCode,
            unknownUser,
            usernameTaken,
            invalidPassword,
            tooManyPasswordAttempts,
            banned,
            none
        }
        public Type type;

        /// <summary>
        /// Used when there is no server error text. It sets the type to none and no message.
        /// </summary>
        public LoginError()
        {
            type = Type.none;
        }

        /// <summary>
        /// TranslateError must run before GetMessage because the message is chosen from the
        /// translated type. For example, "banned" gives Type.banned and the account suspension
        /// message.
        /// </summary>
        public LoginError(string error) : base(error)
        {
            type = TranslateError(error);
            localizedString = GetMessage(type);
        }

        private LocalizedString GetMessage(Type error)
        {
            switch(error)
            {
                case Type.phoneTaken:
                    return new LocalizedString("PHONE NUMBER IS ALREADY IN USE", "Change phone number error message");
                case Type.emailTaken:
                    return new LocalizedString("EMAIL IS ALREADY IN USE", "Change email error message");
                case Type.expiredUserToken:
                    return new LocalizedString("SESSION EXPIRED, PLEASE LOG IN AGAIN", "Expired user token error message");
                case Type.invalidVerificationCode:
                    return new LocalizedString("CODE INVALID OR EXPIRED", "Change Phone confirmation error");
                case Type.unknownUser:
                    return new LocalizedString("UNKNOWN USERNAME", "Login failed error");
                case Type.usernameTaken:
                    return new LocalizedString("USERNAME IS ALREADY TAKEN", "Sign up Username error message");
                case Type.invalidPassword:
                    return new LocalizedString("INVALID PASSWORD", "Sign in invalid password");
                case Type.tooManyPasswordAttempts:
                    return new LocalizedString("Too many password attempts.", "Login Failed");
                case Type.banned:
                    return new LocalizedString("This account has been suspended.Please contact support @helpdesk.example for more information", "Login Failed");
                default:
                    return new LocalizedString();
            }
        }

        /// <summary>
        /// Exact, case-sensitive match on the server's hyphenated codes, so "Banned" or any
        /// unlisted code maps to none.
        /// </summary>
        private Type TranslateError(string error)
        {
            switch (error)
            {
                case "phone-taken":
                    return Type.phoneTaken;
                case "email-taken":
                    return Type.emailTaken;
                case "invalid-verification-code":
                    return Type.invalidVerificationCode;
                case "unknown-user":
                    return Type.unknownUser;
                case "username-taken":
                    return Type.usernameTaken;
                case "invalid-password":
                    return Type.invalidPassword;
                case "expired-user-token":
                    return Type.expiredUserToken;
                case "too-many-password-attempts":
                    return Type.tooManyPasswordAttempts;
                case "banned":
                    return Type.banned;
                default:
                    return Type.none;
            }
        }
    }

    /// <summary>
    /// Each member's name is sent verbatim as the request field via ToString, so it must match the
    /// server's method name exactly, and renaming a member changes the request sent.
    /// </summary>
    private enum Request
    {
        login, getAnonUser, loginByFacebook, loginByGoogle, verifyCurrentPassword, updateUserPassword,
        updateUserProfile, checkPhoneAvailable, verifyUserToken, verifyCode, verifyCodeForUser, sendSMSCodeToUser,
        sendVerificationEmail, checkEmail, createUser, suggestUsernames, usernameAvailable
    }

    /// <summary>
    /// Reply model for the LoginResponse overload. newUser is a nullable bool, so it can stay null
    /// when not set.
    /// </summary>
    public class LoginResponse
    {
        public string userToken;
        public UserCredentials user;
        public bool? newUser;
    }

    public static void GetAnonymousUser(string deviceID, UnityAction<LoginResponse, LoginError> onCompletion = null)
    {
        // The device ID is the only parameter.
        SendRequest(new JArray() { deviceID }, Request.getAnonUser, onCompletion);
    }

    public static void Login(string userID, string password, long? upgradeUserID, UnityAction<LoginResponse, LoginError> onCompletion = null)
    {
        JArray paramsArray = new JArray() { userID, password };
        // A missing upgrade ID is sent as 0, keeping three positions. For example, Login("a", "b",
        // null) sends ["a","b",0].
        paramsArray.Add(upgradeUserID ?? 0);
        SendRequest(paramsArray, Request.login, onCompletion);
    }

    public static void LoginWithFacebook(string facebookUserID, string facebookToken, string facebookAppID, long? upgradeUserID, UnityAction<LoginResponse, LoginError> onCompletion = null)
    {
        JArray paramsArray = new JArray() { facebookUserID, facebookToken, facebookAppID };
        paramsArray.Add(upgradeUserID ?? 0);
        SendRequest(paramsArray, Request.loginByFacebook, onCompletion);
    }

    public static void LoginWithGoogle(string googleUserID, string googleToken, string googleClietnId, long? previousAnonId, UnityAction<LoginResponse, LoginError> onCompletion = null)
    {
        JArray paramsArray = new JArray() { googleUserID, googleToken, googleClietnId };
        // As in Login, a null previous anonymous ID is sent as 0 in the fourth position.
        paramsArray.Add(previousAnonId ?? 0);
        SendRequest(paramsArray, Request.loginByGoogle, onCompletion);
    }
    public static void VerifyCurrentPassword(long userID, string password, UnityAction<bool, LoginError> onCompletion = null)
    {
        // The explicitly typed lambda selects the bool overload of SendRequest and forwards both
        // values unchanged.
        SendRequest(new JArray() { userID, password }, Request.verifyCurrentPassword, (bool response, LoginError error) => {
            onCompletion?.Invoke(response, error);
        });
    }

    public static void ChangePassword(string userToken, string oldPassword, string newPassword, UnityAction<LoginResponse, LoginError> onCompletion = null)
    {
        Dictionary<string, object> data = new Dictionary<string, object>();
        // With an old password the server gets newPw and oldPw, otherwise only password is sent.
        // For example, old "a" and new "b" yields {"newPw":"b","oldPw":"a"}.
        if (!string.IsNullOrEmpty(oldPassword))
        {
            data.Add("newPw", newPassword);
            data.Add("oldPw", oldPassword);
        }
        else
        {
            data.Add("password", newPassword);
        }

        JToken json = JToken.FromObject(data);
        // The password object is nested as the second element, after the token.
        SendRequest(new JArray() { userToken, json }, Request.updateUserPassword, onCompletion);
    }

    public static void UpdateProfile(string userToken, Dictionary<string, object> userData, Dictionary<string, object> thirdPartyData, UnityAction<LoginResponse, LoginError> onCompletion = null)
    {
        JArray paramsArray = new JArray();
        paramsArray.Add(userToken);
        paramsArray.Add(JToken.FromObject(userData));

        // The third-party object is appended only when it has entries, so the params array has two
        // or three elements.
        if (thirdPartyData != null && thirdPartyData.Count > 0)
            paramsArray.Add(JToken.FromObject(thirdPartyData));

        SendRequest(paramsArray, Request.updateUserProfile, onCompletion);
    }

    public static void CreateUser(Dictionary<string, object> userInfo, long? previousAnonID, string facebookID = "", UnityAction<LoginResponse, LoginError> onCompletion = null)
    {
        // A null anonymous ID falls back to UserManager's primary user ID before being sent as the
        // second parameter.
        previousAnonID = previousAnonID ?? Singleton<UserManager>.Instance.PrimaryUserID;
        JArray paramsArray = new JArray();
        paramsArray.Add(JToken.FromObject(userInfo));
        paramsArray.Add(previousAnonID);
        // A missing Facebook ID is sent as the string "0" instead of being left out, keeping three
        // parameters.
        paramsArray.Add(string.IsNullOrEmpty(facebookID) ? "0" : facebookID);

        SendRequest(paramsArray, Request.createUser, onCompletion);
    }

    public static void SuggestUsernames(Dictionary<string, object> userInfo, UnityAction<LoginResponse, LoginError> onCompletion = null)
    {
        // Unlike the other calls, the user info is sent as a serialized JSON string inside the
        // array, not as a nested object.
        SendRequest(new JArray() { JToken.FromObject(userInfo).ToString() }, Request.suggestUsernames, onCompletion);
    }

    public static void UsernameAvailable(string username, UnityAction<bool, LoginError> onCompletion = null)
    {
        SendRequest(new JArray() { username }, Request.usernameAvailable, (bool response, LoginError error) => {
            onCompletion?.Invoke(response, error);
        });
    }

    public static void VerifyUserToken(string userToken, UnityAction<LoginResponse, LoginError> onCompletion = null)
    {
        SendRequest(new JArray() { userToken }, Request.verifyUserToken, onCompletion);
    }

    public static void SendVerificationEmail(string userToken, string email, UnityAction<LoginResponse, LoginError> onCompletion = null)
    {
        SendRequest(new JArray() { userToken, email }, Request.sendVerificationEmail, onCompletion);
    }

    public static void CheckEmail(string email, UnityAction<LoginResponse, LoginError> onCompletion = null)
    {
        SendRequest(new JArray() { email }, Request.checkEmail, onCompletion);
    }

    public static void SendSMSCodeToUser(PhoneNumber number, UnityAction<LoginError> onCompletion = null)
    {
        JObject obj = new JObject();
        obj.Add("verifyPhone", true);

        // Sends the country code, the local number and a verifyPhone flag. The LoginResponse is
        // discarded and only the error reaches the caller.
        SendRequest(new JArray() { number.countryCode, number.localNumber, obj }, Request.sendSMSCodeToUser, (LoginResponse response, LoginError error) =>
         {
             onCompletion?.Invoke(error);
         });
    }

    public static void VerifyCode(string userToken, string code, PhoneNumber number, UnityAction<LoginResponse, LoginError> onCompletion = null)
    {
        SendRequest(new JArray() { code, JToken.FromObject(number.parameterDict) }, Request.verifyCode, onCompletion);
    }

    public static void VerifyCodeForUser(string userToken, string code, PhoneNumber number, UnityAction<LoginResponse, LoginError> onCompletion = null)
    {
        // Same parameters as VerifyCode with the user token added at the front.
        SendRequest(new JArray() { userToken, code, JToken.FromObject(number.parameterDict) }, Request.verifyCodeForUser, onCompletion);
    }

    /// <summary>
    /// The envelope fields from GetTreeBody come first, then request and params. The request name
    /// is the enum member's text, so Request.login becomes "login".
    /// </summary>
    private static void SendRequest(JArray paramsArray, Request requestType, UnityAction<LoginResponse, LoginError> onCompletion = null)
    {
        JObject body = GetTreeBody();
        body.Add("request", requestType.ToString());
        body.Add("params", paramsArray);
        Debug.LogFormat("LoginService {0}", requestType.ToString());
        WebRequest.RequestParams param = GetRequestParams();
        param.body = body.ToString();
        GatewayRequestGenerator.GenerateRequest().SendRequest<LoginResponse, LoginError>(param, (GateWayRequestStatus status, LoginResponse response, LoginError error) => {
            // An error with raw text is rebuilt as a new LoginError so its type and message come
            // from the translation. An error object without raw text is passed on as null, like
            // success.
            if (error != null && !string.IsNullOrEmpty(error.RawError))
            {
                onCompletion?.Invoke(response, new LoginError(error.RawError));
                return;
            }
            onCompletion?.Invoke(response, null);
        });

    }

    /// <summary>
    /// The bool variant posts through a new GatewayWebRequest instead of GatewayRequestGenerator,
    /// and any error forces the result to false.
    /// </summary>
    private static void SendRequest(JArray paramsArray, Request requestType, UnityAction<bool, LoginError> onCompletion = null)
    {
        JObject body = GetTreeBody();
        body.Add("request", requestType.ToString());
        body.Add("params", paramsArray);
        Debug.LogFormat("LoginService {0}", requestType.ToString());
        WebRequest.RequestParams param = GetRequestParams();
        param.body = body.ToString();
        GatewayWebRequest gateway = new GatewayWebRequest();
        gateway.SendRequest<LoginError>(param, (GateWayRequestStatus status, bool response, LoginError error) => {
            if (error == null)
            {
                onCompletion?.Invoke(response, null);
            }
            else
            {
                onCompletion?.Invoke(false, error);
            }

        });
    }

    /// <summary>
    /// Each call builds a new params object, so the body set on one request is not shared with
    /// another.
    /// </summary>
    private static WebRequest.RequestParams GetRequestParams()
    {
        return new WebRequest.RequestParams()
        {
            method = "POST",
            requestHeaders = NetworkConnection.DefaultRequestHeaders
        };
    }

    /// <summary>
    /// Common envelope for every call. The signature is read from NetworkConnection each time, so a
    /// changed signature applies to the next request.
    /// </summary>
    private static JObject GetTreeBody()
    {
        var obj = new JObject();
        obj.Add("service", "LoginService");
        obj.Add("interface", "LoginInterface");
        obj.Add("signature", NetworkConnection.Signature);
        return obj;
    }
}
