/*
 * Test component. On Start it initializes Facebook and logs in with fixed test credentials once
 * NetworkConnection reports ready. Context-menu items exercise single calls: reading a nested clip
 * name from the data field, password login, user creation, Facebook login, and fetching supported
 * countries into the countries list.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using LightJson;
public class NetworkTest : MonoBehaviour {

    public string data;

    void Start()
    {
        Debug.Log("Facebook initialize");
        Singleton<FacebookManager>.Instance.Init();

        // The handler is attached in Start, so the login runs only if OnReady fires after this
        // point.
        Singleton<NetworkConnection>.Instance.OnReady += (AppCfg appConfig) => {
            LoginManager.Instance.Login("TEST_USERNAME", "TEST_PASSWORD", null);
        };
    }
    [ContextMenu("Start test")]
    void StartTest() {
        // Expects the path data.mood_clips.default[0].clip in the JSON, with each step indexing
        // the value from the step before.
        JsonValue json = JsonValue.Parse( data);
        json = json.AsJsonObject["data"];
        json = json["mood_clips"];
        json = json["default"];
        json = json[0];
        json = json["clip"];
        Debug.Log(json.AsString);
    }

    [ContextMenu("Login")]
    void Login()
    {
        LoginService.Login("testuser", "test123", null);
    }

    [ContextMenu("CreateUser")]
    void CreateUser()
    {
        Dictionary<string, object> dic = new Dictionary<string, object>();
        dic.Add("username", "test");
        dic.Add("email", "test.user@mail.example");
        dic.Add("birthYear", "1991");
        dic.Add("gender", "male");
        dic.Add("genderMore", "malemore");
        dic.Add("firstName", "testFirstName");
        dic.Add("lastName", "testLastName");
        dic.Add("avatar", "");
        dic.Add("birthDay", "2");
        dic.Add("birthMonth", "2");
        // Passing null for the anonymous ID makes CreateUser fall back to UserManager's primary
        // user ID.
        LoginService.CreateUser(dic, null);
    }


    [ContextMenu("LoginInWithFacebook")]
    void LoginInWithFacebook()
    {
        Singleton<FacebookManager>.Instance.LogInWithFacebook();
    }

    [ContextMenu("GetSupportedCountries")]
    void CommServiceTest() {
        CommService.GetSupportedCountries((string[] countryCodes, Error error) => {
            countries = countryCodes.ToList<string>();
        });
    }
    public List<string> countries = new List<string>();
}
