/*
 * Keeps one current server session for the logged-in user, saves it as JSON and replays commands
 * that were queued while no session was active. Credential changes reported by LoginManager drive
 * the flow. Either a saved session is loaded and checked with the server, or the current session
 * is destroyed and a new one is requested a moment later. Network callbacks compare their request
 * start time with m_DestroySessionTime, so replies that arrive after a destroy are dropped.
 * Replacing CurrentSession unsubscribes the old session from token events, then activates and
 * saves the new one and notifies listeners.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using Welratra.Analytics;
using Welratra.Notification;
using UnityEngine;
using UnityEngine.Events;

public class SessionManager : Singleton<SessionManager>
{
    /// <summary>
    /// Commands waiting for a usable session. Once a session is verified or created they are passed
    /// to it in order, and the list is cleared.
    /// </summary>
    public List<Command> queuedCommands = new List<Command>();

    private Session m_Session;
    private bool m_TunableConfigUpdatedOnce;

    /// <summary>
    /// Listeners told of every change of CurrentSession, including a change to null.
    /// </summary>
    UnityAction<Session> m_CurrentSessionChaneged;
    /// <summary>
    /// Real time of the last destroy. Callbacks of requests that started before this time are
    /// ignored.
    /// </summary>
    float m_DestroySessionTime;
    const string LOG_TAG = "### SessionManager";
    
    /// <summary>
    /// A late subscriber is called at once with the existing valid session, so it does not wait for
    /// the next change.
    /// </summary>
    public void AddListenerCurrentSessionChanged(UnityAction<Session> sessionChanged)
    {
        m_CurrentSessionChaneged += sessionChanged;

        if (CurrentSession != null && CurrentSession.IsValid)
        {
            sessionChanged?.Invoke(CurrentSession);
        }
    }

    public void RemoveListenerCurrentSessionChanged(UnityAction<Session> sessionChanged)
    {
        m_CurrentSessionChaneged -= sessionChanged;
    }

    // Session.
    public Session CurrentSession
    {
        get
        {
            return m_Session;
        }
        private set
        {
            // Only a different session ID counts as a change. Assigning another object with the
            // same ID, or null over null, does nothing.
            if (m_Session?.SessionID != value?.SessionID)
            {
                if (value == null)
                {
                    LogFormattedMessage("Current session is set to null");
                }
                
                if (m_Session != null)
                {
                    FCMManager.Instance.TokenReceiveEvent -= m_Session.UpdateToken;
                }
                m_Session = value;
                
                SessionUpdated();
            }
        }
    }

    public bool HasActiveSession
    {
        get { return CurrentSession != null && CurrentSession.IsValid; }
    }

    /// <summary>
    /// Branch-saving commands are always queued, and an active session is reset so that the command
    /// is taken up by the next session instead.
    /// </summary>
    public void HandleCommand(Command command)
    {
        if (command.ShouldSaveBranch)
        {
            queuedCommands.Add(command);
            if (CurrentSession != null && CurrentSession.IsActive)
            {
                ResetSession();
            }
            return;
        }

        // Other commands go straight to an active session; without one they wait in the queue.
        if (CurrentSession != null && CurrentSession.IsActive)
        {
            CurrentSession.HandleCommand(command);
        }
        else
        {
            queuedCommands.Add(command);
        }
    }
    
    // Unity.
    void Awake()
    {
        // The session lifecycle starts from credential changes reported by LoginManager.
        LoginManager.Instance.AddCredentialsChangedListner(CredentialsDidChange);
    }
    
    // Callbacks
    void CredentialsDidChange(UserCredentials oldUser, UserCredentials newUser)
    {
        // A user with no id or id 0 has no session to manage, so the change is ignored.
        if (newUser == null || newUser?.id == null || newUser?.id == 0)
        {
            LogFormattedMessage("New user is null");
            return;
        }

        if (oldUser != null)
        {
            // Logout resets the session. Login reuses the current session with the new
            // credentials, or requests one if there is none. A change of id resets the session.
            // Any other transition leaves the session alone.
            if (oldUser.isLoggedIn && !newUser.isLoggedIn)
            {
                // logout
                ResetSession();
            }
            else if (!oldUser.isLoggedIn && newUser.isLoggedIn)
            {
                // login
                if (CurrentSession != null)
                {
                    CurrentSession.UpdateCredentials(newUser, LoginManager.Instance.UserToken);
                    CurrentSession.Activate();
                    Save(CurrentSession);
                }
                else
                {
                    ResetSession();
                }
            }
            else if (oldUser.id != newUser.id)
            {
                // existing session but user has changed
                ResetSession();
            }
        }
        else
        {
            // Load session from file
            var savedSession = Load();
            // On the first credentials (no previous user), a queued branch-saving command forces a
            // fresh session instead of resuming the saved one.
            var playCommandIndex = queuedCommands.FindIndex(cmd => cmd.ShouldSaveBranch);
            if (playCommandIndex != -1)
            {
                ResetSession();
            }
            else if (savedSession != null && ValidateSession(savedSession))
            {
                // A saved session is kept only if its user id and token match the current ones.
                // The server check in Verify then decides whether it becomes current.
                savedSession.UpdateCredentials(newUser, LoginManager.Instance.UserToken);
                Verify(savedSession);
            }
            else
            {
                ResetSession();
            }
        }
    }

    /// <summary>
    /// The destroy happens immediately and the new request starts 0.1 s later. Because the destroy
    /// time is recorded first, callbacks of requests started before it are ignored.
    /// </summary>
    void ResetSession()
    {
        DestroyCurrentSession();

        StartCoroutine(WaitAndDo(0.1f, () =>
        {
            RequestNewSession();
        }));
    }

    /// <summary>
    /// Both the user id and the token must equal LoginManager's current values.
    /// </summary>
    bool ValidateSession(Session session)
    {
        LogFormattedMessage("IsValid session : {0}",
            LoginManager.Instance.currentCredentials.id == session.UserID &&
            LoginManager.Instance.UserToken == session.UserToken);

        return LoginManager.Instance.currentCredentials.id == session.UserID &&
               LoginManager.Instance.UserToken == session.UserToken;
    }

    void DestroyCurrentSession()
    {
        CurrentSession = null;
        m_DestroySessionTime = Time.realtimeSinceStartup;
    }

    void Verify(Session session)
    {
        if (session != null && session.SessionID == null)
        {
            LogFormattedMessage("Session ID is null");
        }
        
        // A missing or empty ID cannot be checked with the server, so a new session is requested
        // instead.
        if (session == null || string.IsNullOrEmpty(session.SessionID))
        {
            ResetSession();
        }
        else
        {
            var requestStartTime = Time.realtimeSinceStartup;

            StartCoroutine(WaitAndDo(() => NetworkConnection.Instance.IsReady, () =>
            {
                 ContextService.CheckSession<ContextService.GenericResponse, Error>(session.SessionID, AppEnvironment.GetDeviceID, (status, response, error) =>
                     {
                         // Example: the check starts at 5.0 s and a reset at 6.0 s sets
                         // m_DestroySessionTime to 6.0, so this reply is discarded.
                         if (requestStartTime < m_DestroySessionTime)
                         {
                             LogFormattedMessage("Check session was abandoned");
                             return;
                         }
                         
                         // Setting CurrentSession runs SessionUpdated before the queued commands
                         // are replayed into the session.
                         if (response != null && response.rslt == "ok")
                         {
                             CurrentSession = session;

                             foreach (Command command in queuedCommands)
                             {
                                 CurrentSession.HandleCommand(command);
                             }

                             queuedCommands.Clear();
                         }
                         else
                         {
                             // Any reply other than "ok" resets the session; an expired-session
                             // error is also logged.
                             if (error != null && error.RawError == "sessionExpired")
                             {
                                 WelratraLoggers.Instance.GeneralLogger.Log("sessionexpired", false);
                             }

                             ResetSession();
                         }
                     });
            }));
        }
    }
    
    /// <summary>
    /// Runs on each session ID change. The token subscription is added only while the session has
    /// no device token. Listeners are invoked even when the session is null.
    /// </summary>
    void SessionUpdated()
    {
        if (CurrentSession != null)
        {
            CurrentSession.Activate();
            CurrentSession.AddListenerSessionDidChange(SessionDidChange);
            Save(CurrentSession);
            if (string.IsNullOrEmpty(CurrentSession.DeviceToken))
            {
                FCMManager.Instance.TokenReceiveEvent += m_Session.UpdateToken;
            }
            LogFormattedMessage("Session Updated");
        }

        m_CurrentSessionChaneged?.Invoke(CurrentSession);
    }

    void SessionDidChange(Session session)
    {
        // Saves CurrentSession, not the argument, whenever a session reports a change.
        Save(CurrentSession);
    }

    /// <summary>
    /// Waits for the network, then asks the server for a session seeded by the first queued play
    /// command. On failure it retries every 2 s, and each retry takes a new start time.
    /// </summary>
    void RequestNewSession()
    {
        var requestStartTime = Time.realtimeSinceStartup;

        StartCoroutine(WaitAndDo(() => NetworkConnection.Instance.IsReady, () =>
        {
            var playCommand = queuedCommands.Find(x => x.IsPlayClip || x.IsPlayBranch);

            var newSessionParams = BuildNewSessionParams(playCommand);

            // A null result means there is no usable user id; no retry is scheduled, so a later
            // credential change must start a new request.
            if (newSessionParams == null)
            {
                return;
            }

            Debug.Log("Get new session");

            ContextService.GetNewSession<ContextService.NewSessionResponse, Error>(newSessionParams,
                (status, response, error) =>
                {
                    // The reply belongs to a request made before the last destroy, so it must not
                    // revive a session.
                    if (requestStartTime < m_DestroySessionTime)
                    {
                        return;
                    }
                    
                    if (status == GateWayRequestStatus.OK)
                    {
                        Session session = new Session();

                        session.SetSessionID(response.session);
                        session.Stream.Update(response.clips, response.branchClips, response.currentTunable);

                        // The device token is recorded only when it was sent with this request.
                        if (newSessionParams.ContainsKey("deviceToken"))
                        {
                            session.DeviceToken = newSessionParams["deviceToken"].ToString();
                        }

                        session.UpdateCredentials(LoginManager.Instance.currentCredentials,
                            LoginManager.Instance.UserToken);

                        CurrentSession = session;

                        // Commands queued while the request was pending are replayed into the new
                        // session and then cleared.
                        if (queuedCommands.Count > 0)
                        {
                            foreach (Command command in queuedCommands)
                            {
                                CurrentSession.HandleCommand(command);
                            }

                            queuedCommands.Clear();
                        }

                        WelratraLoggers.Instance.GeneralLogger.Log("opensession", false);
                        Save(session);
                        queuedCommands.Remove(playCommand);
                        // make request timeout back to default
                        WebRequest.REQUEST_TIMEOUT = WebRequest.DEFAULT_REQUEST_TIMEOUT;
                    }
                    else
                    {
                        Debug.Log("Error Getting new session : " + error.RawError);
                        // Retries after 2 s through this same method, so a reset that happens in
                        // between still cancels the retry's reply.
                        StartCoroutine(WaitAndDo(2f, RequestNewSession));
                    }
                });
        }));
    }

    /// <summary>
    /// Always sends userid and installid. A device token is added only when FCM reports a new one,
    /// and a pivot clip only for a play-clip command. A branch-saving command has every parameter
    /// copied, with the "branch" key replaced by "new_branch" holding BranchID. Returns null when
    /// the user id is missing or 0.
    /// </summary>
    Dictionary<string, object> BuildNewSessionParams(Command playCommand)
    {
        // device token
        bool isTokenNew = FCMManager.Instance.HasNewToken;
        
        int[] pivotClips = null;

        if (playCommand != null && playCommand.IsPlayClip)
        {
            // int.Parse throws if ClipID is not a whole number.
            pivotClips = new int[1] {int.Parse(playCommand.ClipID)};
        }

        int userID = LoginManager.Instance.currentCredentials?.id ?? 0;

        if (userID == 0) return null;

        var newSessionParams = new Dictionary<string, object>
        {
            {"userid", userID},
            {"installid", AppEnvironment.InstallID},
        };
        if (isTokenNew)
        {
            newSessionParams.Add("deviceToken", FCMManager.Instance.NotificationToken);
        }

        if (pivotClips != null)
        {
            newSessionParams.Add("pivot_clips", pivotClips);
            newSessionParams.Add("pivot_clip_metadata_needed", true);
        }

        if (playCommand != null && playCommand.ShouldSaveBranch)
        {
            // save branch info
            foreach (var param in playCommand.parameters)
            {
                // Dictionary.Add throws if a copied key repeats one already present, such as
                // userid.
                if (param.Key == "branch")
                {
                    newSessionParams.Add("new_branch", playCommand.BranchID);
                }
                else
                {
                    newSessionParams.Add(param.Key, param.Value);
                }
            }
        }


        return newSessionParams;
    }
    /// <summary>
    /// Overwrites Session.json under persistentDataPath; Load reads the same file.
    /// </summary>
    public void Save(Session session)
    {
        var dataString = JsonConvert.SerializeObject(session);

        string path = Application.persistentDataPath + "/Session.json";

        LogFormattedMessage("Saving session at path: {0}\njson: {1}",path, dataString);
        
        System.IO.File.WriteAllText(path, dataString);
    }   
    
    /// <summary>
    /// Returns null when no file exists, which callers treat as needing a new session.
    /// </summary>
    public Session Load()
    {
        string path = Application.persistentDataPath + "/Session.json";

        if (System.IO.File.Exists(path))
        {
            string dataString = System.IO.File.ReadAllText(path);

            LogFormattedMessage("Loading session at path: {0}\njson: {1}",path, dataString);

            return JsonConvert.DeserializeObject<Session>(dataString);
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Runs the callback on the first frame the predicate returns true.
    /// </summary>
    IEnumerator WaitAndDo(Func<bool> predicate, Action callback)
    {
        yield return new WaitUntil(predicate);

        callback?.Invoke();
    }

    /// <summary>
    /// WaitForSeconds uses scaled time, so the delay stretches when Time.timeScale is below 1.
    /// </summary>
    IEnumerator WaitAndDo(float sec, Action callback)
    {
        yield return new WaitForSeconds(sec);
        callback?.Invoke();
    }
    
    void LogFormattedMessage(string message, params object[] parameters)
    {
    }
}
