/*
 * Holds the sign-up form state shared by the sign-up screens and relays LoginManager and
 * CommService results to them through public Action fields. Screens write email, username,
 * password, code and phoneNumber, then call one of the request methods. Each response handler only
 * forwards its result to the matching Action. Three properties raise an Action when set: the
 * country code after storing, and password visibility and sign-up UI before storing. Country codes
 * are fetched once and cached; a failed fetch is retried every two seconds until one succeeds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Framework.Global;

namespace Welratra.UI.SignUp
{
    public class SignUpRequestModel : SimpleSingleton<SignUpRequestModel>
    {

        /// <summary>
        /// The subscribed screens treat a null Error as success.
        /// </summary>
        public Action<Error> onSignUpResponseReceived;
        
        public Action<bool> onCheckEmailResponseReceived;

        public Action<bool> onUsernameAvailableResponseReceived;

        public Action<Error> onPhoneNumberSMSSent;
        
        public Action<Error> onPhoneNumberCodeVerified;

        public Action<string[]> onCountryCodesFetched;

        public Action<string> onCountryCodeSet;
        
        public Action<bool> onPasswordFieldToggleVisibility;

        public Action<bool> onSignUpUI;
        
        public string email;
        
        public string username;

        public string password;
        
        public string code;

        private string _currentCountryCode;
        /// <summary>
        /// The value is stored before the event fires, so listeners reading the property see the
        /// new value.
        /// </summary>
        public string currentCountryCode
        {
            get => _currentCountryCode;
            set
            {
                _currentCountryCode = value;
                onCountryCodeSet?.Invoke(value);
            }
        }

        private bool _showPassword = true;
        public bool showPassword
        {
            get => _showPassword;
            set
            {
                // The event fires before the field changes, so a listener reading showPassword
                // still sees the old value. It also fires when the value is unchanged.
                onPasswordFieldToggleVisibility?.Invoke(value);
                _showPassword = value;
            }
        }

        private bool _showSignUpUI = true;
        public bool showSignUpUI
        {
            get => _showSignUpUI;
            set
            {
                // As with showPassword, listeners are told before the stored value changes.
                onSignUpUI?.Invoke(value);
                _showSignUpUI = value;
            }
        }

        /// <summary>
        /// Non-null by default, so the phone branch below is taken whenever neither email source is
        /// set.
        /// </summary>
        public PhoneNumber phoneNumber = new PhoneNumber();
        
        /// <summary>
        /// Sends one identity: the typed email first, then the Facebook email, and otherwise the
        /// phone number with its country data and SMS code. The keys come from separate branches,
        /// so Add never meets a duplicate.
        /// </summary>
        public void SendCreateUserRequest()
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("appId", SystemConfigHolder.config.buildConfig.appID);
            if (!string.IsNullOrEmpty(email))
                parameters.Add("email", email);
            else if (!string.IsNullOrEmpty(FacebookManager.Instance.emailID))
            {
                parameters.Add("email", FacebookManager.Instance.emailID);
            }
            else if (phoneNumber != null)
            {
                parameters.Add("phoneNumber", phoneNumber.localNumber);
                parameters.Add("country", phoneNumber.country);
                parameters.Add("countryCode", phoneNumber.countryCode);
                parameters.Add("code", code);
            }

            // Facebook fields are added only when logged in, and each one only if it is non-empty.
            if (FacebookManager.Instance.isLoggedIn)
            {
                if (!string.IsNullOrEmpty(FacebookManager.Instance.facebookAppID))
                    parameters.Add("facebookAppId", FacebookManager.Instance.facebookAppID);
                if (!string.IsNullOrEmpty(FacebookManager.Instance.accessTokenString))
                    parameters.Add("facebookToken", FacebookManager.Instance.accessTokenString);
                if (!string.IsNullOrEmpty(FacebookManager.Instance.facebookUserID))
                    parameters.Add("facebookUserId", FacebookManager.Instance.facebookUserID);
                
                if(!string.IsNullOrEmpty(FacebookManager.Instance.name))
                    parameters.Add("name", FacebookManager.Instance.name);
            }

            if (!string.IsNullOrEmpty(username))
                parameters.Add("username", username);
            
            if (!string.IsNullOrEmpty(password))
                parameters.Add("password", password);

            // The Facebook app id is passed here even when the user is not logged in.
            LoginManager.Instance.CreateUser(parameters, FacebookManager.Instance.facebookAppID, OnSignUpResponse);
        }

        public void CheckEmailAvailable()
        {
            LoginManager.Instance.CheckEmail(email, OnEmailCheckResonse);
        }

        public void CheckUsernameAvailable()
        {
            LoginManager.Instance.UsernameAvailable(username, OnUsernameAvailableResponse);
        }

        private void OnEmailCheckResonse(bool isAvailable)
        {
            onCheckEmailResponseReceived?.Invoke(isAvailable);
        }

        private void OnSignUpResponse(Error error)
        {
            onSignUpResponseReceived?.Invoke(error);
        }

        private void OnUsernameAvailableResponse(bool isAvailable)
        {
            onUsernameAvailableResponseReceived?.Invoke(isAvailable);
        }

        public void VerifyPhoneNumber()
        {
            LoginManager.Instance.SendSMSCodeToUser(phoneNumber, OnVerifyPhoneNumber);
        }

        public void EnterCode()
        {
            LoginManager.Instance.VerifyCodeForUser(code, phoneNumber, OnCodeEntered);
        }
        
        public void OnVerifyPhoneNumber(Error error)
        {
            onPhoneNumberSMSSent?.Invoke(error);
        }
        
        public void OnCodeEntered(Error error)
        {
            onPhoneNumberCodeVerified?.Invoke(error);
        }

        public string[] supportedCountryCodes;
        
        public void FetchSupportedCountryCodes()
        {
            // Null means not fetched yet; a successful empty array is cached and reused like any
            // other result.
            if(supportedCountryCodes == null)
            {
                CommService.GetSupportedCountries((string[] countryCodes, Error error) =>
                {
                    if(error == null)
                    {
                        supportedCountryCodes = countryCodes;
                        onCountryCodesFetched?.Invoke(supportedCountryCodes);
                    }
                    else
                    {
                        // The coroutine runs on UniversalMonoBehaviour.Instance. Retries have no
                        // limit, and listeners hear nothing until one succeeds.
                        UniversalMonoBehaviour.Instance.StartCoroutine(WaitAndDo(2, FetchSupportedCountryCodes));
                    }
                });
            }
            else
            {
                // With cached codes, listeners are invoked at once, within this call.
                onCountryCodesFetched?.Invoke(supportedCountryCodes);
            }
        }

        private IEnumerator WaitAndDo(float sec, Action callback)
        {
            yield return new WaitForSeconds(sec);
            callback?.Invoke();
        }
    }
}
