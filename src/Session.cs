/*
 * Holds one user session: its ID, expiry, user credentials and stream model, with the persistent
 * fields serialized through Json.NET attributes. Callers set the credentials and session ID, then
 * call Activate, which starts the user, stream and tunable loads. Tunable responses and stream
 * branch events both notify the registered session-change listeners. Values the server must learn,
 * such as the device token and the explicit-content setting, go through SetSessionValue, which
 * retries every two seconds until it succeeds. Session is not a MonoBehaviour, so these delays run
 * as coroutines on UniversalMonoBehaviour's instance.
 */
using System;
using System.Collections;
using Framework.Global;
using Newtonsoft.Json;
using Welratra.Analytics;
using Welratra.Model.Stream;
using UnityEngine;
using System.Linq;
using UnityEngine.Events;

public class Session
{

    #region Context Service Keys
    public const string CONTEXT_SERVICE_KEY_ALLOW_EXPLICIT_CONTENT = "allowexplicit";
    #endregion
    #region Constants
    public const string PPREF_KEY_ALLOW_EXPLICIT_CONTENT = "SETTINGS_ALLOW_EXPLICIT_CONTENT";
    #endregion

    #region Fields
    /// <summary>
    /// Json.NET reads and writes these private fields because of [JsonProperty]. m_IsActive has no
    /// attribute, so it is not persisted.
    /// </summary>
    [JsonProperty]
    private string m_session_id;
    [JsonProperty]
    private long m_session_expiry;

    [JsonProperty]
    private int m_UserID;
    [JsonProperty]
    private string m_UserToken;

    [JsonProperty]
    private StreamModel m_StreamModel;
    private bool m_IsActive;
    #endregion

    #region Events
    [JsonIgnore]
    private UnityAction<Session> sessionDidChange;
    #endregion

    #region Registrations
    public void AddListenerSessionDidChange(UnityAction<Session> didChange)
    {
        // The listener is added and then called once at once with this session, so it sees the
        // current state without waiting for the next change.
        this.sessionDidChange += didChange;
        if (didChange != null)
        {
            didChange.Invoke(this);
        }
    }

    public void RemoveListenerSessionDidChange(UnityAction<Session> didChange)
    {
        this.sessionDidChange -= didChange;
    }
    #endregion

    #region Properties
    [JsonIgnore]
    public StreamModel Stream
    {
        get { return m_StreamModel; }
    }

    [JsonIgnore]
    public string SessionID {
        get {
            return m_session_id;
        }
    }

   
    [JsonIgnore]
    public int UserID {
        get {
            return m_UserID;
        }
    }
    [JsonIgnore]
    public string UserToken {
        get {
            return m_UserToken;
        }
    }
    [JsonIgnore]
    public bool IsValid {
        get {
            // Any non-empty ID counts as valid; m_session_expiry is not checked here.
            return !string.IsNullOrEmpty(m_session_id);
        }
    }

    [JsonIgnore]
    public bool IsActive
    {
        get { return m_IsActive; }
    }


    #region PlayerPrefs overrideables
    /// <summary>
    /// Should user see explicit stuff or not
    /// </summary>
    [JsonIgnore]
    public bool AllowExplicitContent
    {
        // Defaults to allowed when the preference was never written; the value is stored as 1 or
        // 0.
        get { return PlayerPrefs.GetInt(PPREF_KEY_ALLOW_EXPLICIT_CONTENT, 1) == 1; }
        set
        {
            // Writes and syncs only on a real change, so setting the same value sends no request.
            if (AllowExplicitContent != value)
            {
                PlayerPrefs.SetInt(PPREF_KEY_ALLOW_EXPLICIT_CONTENT, value ? 1 : 0);
                // this will trigger sending the changes of this key to server
                SetSessionValue(CONTEXT_SERVICE_KEY_ALLOW_EXPLICIT_CONTENT, value);
            }
        }
    }
    #endregion
    [JsonIgnore]
    public string DeviceToken;
    #endregion

    #region Constructors
    public Session()
    {
        // Branch events from the stream model are forwarded to session-change listeners through
        // StreamDidBranch.
        m_StreamModel = new StreamModel();
        m_StreamModel.AddListenerForStreamDidBranch(StreamDidBranch);
        m_IsActive = false;
    }

    #endregion

    #region Updating
    public void UpdateCredentials(UserCredentials user, string userToken) {
        // A null id becomes 0. This call also registers the primary user that UserManager.Activate
        // reads through primaryUserID.Value, so it must run before Activate.
        m_UserID = user.id ?? 0;
        m_UserToken = userToken;
        UserManager.Instance.SetPrimaryUser(m_UserID, user.isLoggedIn);
    }
    #endregion

    #region Activation
    public void Activate() {
        // Starts the user-detail request, activates the stream and loads the tunables. m_IsActive
        // turns true as soon as these calls return, while their results come back through
        // callbacks.
        UserManager.Instance.Activate();
        m_StreamModel.Activate();
        UpdateTunables(null);
        
        m_IsActive = true;
    }
    #endregion

    #region Events Handling
    private void StreamDidBranch(Tunable? tunable)
    {
        if (this.sessionDidChange != null)
        {
            this.sessionDidChange(this);
        }
    }
    #endregion

    public void SetSessionID(string sessionID) {
        Debug.Log("Session ID Set : " + sessionID);
        m_session_id = sessionID;
    }

    public void UpdateToken(string deviceToken) {
        // Keeps the token locally and also sends it to the server. SetDeviceToken only sends it.
        this.DeviceToken = deviceToken;
        SetSessionValue("deviceToken", deviceToken);
    }

    public void RequestMoreClips() {
        if (!string.IsNullOrEmpty(this.SessionID)) {
            m_StreamModel.RequestMoreClips(this.SessionID);
        }
    }

    public void ReportError(string errorString, string description = null) {
        WelratraInternalLoggingService.SharedInstance.SendError(errorString, description, 1, "", null);
    }

#region REST API
    private void UpdateTunables(AppCfg appConfig) {
        // If the network isn't ready, the method subscribes itself to OnReady and makes no
        // request. After issuing a request it removes that subscription.
        if (NetworkConnection.Instance.IsReady) {
            ContextService.GetTunableConfig<ContextService.GetTunableConfigResponse, Error>(UserManager.Instance.PrimaryUserID, (status, response, error) => {
                if (status != GateWayRequestStatus.OK) {
                    // Any non-OK status retries after two seconds, with no retry limit.
                    UniversalMonoBehaviour.Instance.StartCoroutine(WaitAndDo(2, () => UpdateTunables(appConfig)));
                } else {
                    Tunable?[] newTunable;
                    // For one specific app ID the "others" tunables are appended to the main list.
                    // Every other app passes only response.tunables, and both cases also pass
                    // others separately.
                    if (SystemConfigHolder.config.buildConfig.appID == "journey8") {
                        newTunable = response.tunables.Concat(response.others).ToArray();
                    } else {
                        newTunable = response.tunables;
                    }
                    m_StreamModel.SetTunables(newTunable, response.subscribed, response.others);
                    if (this.sessionDidChange != null) {
                        this.sessionDidChange(this);
                    }
                }
            });
            NetworkConnection.Instance.OnReady -= UpdateTunables;
        } else {
            NetworkConnection.Instance.OnReady += UpdateTunables;
        }
    }
    
    private void SetSessionValue(string key, object value)
    {
        Debug.Log("Session: Trying to set session value, "+key +",\n value: "+ value);
        // Retries the same key and value every two seconds with no cap until success. Each attempt
        // re-reads SessionID, so an ID set later is picked up.
        ContextService.SetValue(this.SessionID, key, value, (success) =>
        {
            if (!success)
            {
                UniversalMonoBehaviour.Instance.StartCoroutine(WaitAndDo(2, () => SetSessionValue(key, value)));
                Debug.LogError("Session: Will Retry. Failed to set session value, " + key + ",\n value: " + value);
                return;
            }
            Debug.Log("Session: Session value set successfully, " + key + ",\n value: " + value);
        });
    }

    /// <summary>
    /// Waits the given seconds of scaled game time, then runs the callback if it is non-null.
    /// </summary>
    private IEnumerator WaitAndDo(float sec, Action callback)
    {
        yield return new WaitForSeconds(sec);
        callback?.Invoke();
    }

  
   
#endregion
public void HandleCommand(Command command) {
        m_StreamModel.HandleCommand(command);
    }

    public void CopyParams(Session session) {
        if (session == null) {
            return;
        }
        // Copies only identity and credentials; the stream model, device token and active flag
        // stay as they are.
        m_session_id = session.m_session_id;
        m_session_expiry = session.m_session_expiry;
        m_UserToken = session.m_UserToken;
        m_UserID = session.m_UserID;
    }

    public void SetDeviceToken(string deviceToken)
    {
        SetSessionValue("deviceToken",deviceToken);
    }
}
