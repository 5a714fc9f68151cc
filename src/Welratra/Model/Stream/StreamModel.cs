/*
 * Tracks which branch of a clip stream is playing and keeps a per-branch clip cache in a
 * ClipModel, filled through ContextService gateway requests. Assigning CurrentTunable may ask the
 * server to change branch. If the target branch already has clips, it switches at once and
 * notifies subscribers. Otherwise the target waits in cachedTunable until the ChangeBranch
 * response registers clips and calls AssignCachedTunable. Every fetch response goes through
 * Update, which registers clips per branch and raises OnClipsReady and streamDidLoadMoreClips.
 * Failed requests are reported to the current session and retried by a delayed coroutine.
 */
using System;
using UnityEngine;
using Welratra;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using Newtonsoft.Json;
using Welratra.BusinessLogic.Branch;
using Newtonsoft.Json.Linq;
using Welratra.Analytics;
using Framework.Global;

namespace Welratra.Model.Stream
{
    public class StreamModel : IStreamModel
    {
        /// <summary>
        /// Per-branch clip store that every request callback writes into; excluded from JSON so
        /// only the tunable lists are serialized.
        /// </summary>
        [JsonIgnore]
        private ClipModel m_ClipModel = new ClipModel();

        /// <summary>
        /// Tunable taken from a server response, put at the front of allTunables by
        /// AssignCachedTunable; it is not serialized.
        /// </summary>
        [JsonIgnore]
        private Tunable? m_InjectedTunable;
        /// <summary>
        /// Private fields marked JsonProperty are still written and read by Newtonsoft.Json, so
        /// these lists survive serialization.
        /// </summary>
        [JsonProperty]
        private Tunable?[] m_OtherMoods;
        [JsonProperty]
        private Tunable?[] m_CoreMoods;
        [JsonProperty]
        private Tunable? m_CurrentTunable;
        [JsonProperty]
        private Tunable?[] m_SubscribedMoods;

        /// <summary>
        /// Branch the setter has chosen but not yet made current because its clips are not
        /// registered; cleared once AssignCachedTunable or the cached-clips path completes the
        /// switch.
        /// </summary>
        [JsonIgnore]
        private Tunable? cachedTunable;

        /// <summary>
        /// Raised at the end of every Update call, whether or not the current branch received
        /// clips.
        /// </summary>
        [JsonIgnore]
        public UnityAction streamDidLoadMoreClips;

        private UnityAction<Tunable?[]> streamDidUpdateTunablesInternal;
        private UnityAction<Tunable?> streamDidBranchInternal;
        private UnityAction<List<Clip>, string> _OnClipsReady;

        /// <summary>
        /// Assigning this replays the current branch's cached clips to the new handler at once, so
        /// a late subscriber does not wait for the next fetch. The replay only happens when both a
        /// current tunable and a non-null handler exist.
        /// </summary>
        [JsonIgnore]
        public UnityAction<List<Clip>, string> OnClipsReady

        {
            get
            {
                return _OnClipsReady;
            }
            set
            {
                _OnClipsReady = value;

                if (CurrentTunable != null)
                {
                    if (_OnClipsReady == null)
                        return;
                    _OnClipsReady(this.m_ClipModel.ClipsForBranch(CurrentTunable?.branchId).ToList(), CurrentTunable?.branchId);
                }
            }
        }

        [JsonIgnore]
        public Tunable? CurrentTunable
        {
            get { return m_CurrentTunable; }
            // Null is ignored, so the current branch can never be cleared through this setter.
            set
            {
                if (value == null)
                    return;

                bool shouldChange;
                // A user tunable carrying its own pivot clip drops that branch's cached clips and
                // forces a change even when the branch is the same one already playing. Any other
                // tunable only counts as a change when its branch ID differs.
                if (value?.itemType == Tunable.ItemType.user && value?.pivotClip != null)
                {
                    m_ClipModel.RemoveBranch(value?.branchId);
                    shouldChange = true;
                }
                else
                {
                    shouldChange = m_CurrentTunable?.branchId != value?.branchId;
                }

                if (!shouldChange)
                    return;

                string[] pivotClip = null;

                // The pivot sent to the server depends on the type: publisher uses the clip
                // playing now, and user uses its own pivot ID (none if empty). Unknown types log
                // nothing here, so a link-driven switch is logged only as playFromLink.
                if (value?.itemType == Tunable.ItemType.publisher)
                {
                    pivotClip = new string[] { this.m_ClipModel.GetCurrentClip()?.id };
                    LogEvent("playPublisher", value?.branchId, this.m_ClipModel.GetCurrentClip()?.id);
                }
                else if (value?.itemType == Tunable.ItemType.user)
                {
                    if (string.IsNullOrEmpty(value?.pivot))
                    {
                        pivotClip = null;
                    }
                    else
                    {
                        pivotClip = new string[] { value?.pivot };
                    }

                    if (value?.pivotClip != null)
                    {
                        // The pivot clip is registered under the new branch before its cache is
                        // checked below, so that branch then counts as having clips.
                        this.m_ClipModel.RegisterClips(new Clip[] { (value?.pivotClip) }, value?.branchId);
                    }

                    LogEvent("playChannel", value?.branchId, this.m_ClipModel.GetCurrentClip()?.id);
                }
                else if (value?.itemType != Tunable.ItemType.unknown)
                {
                    LogEvent("tuned", value?.branchId, null);
                }

                // Pivot data is stripped before storing, so a later assignment of the same tunable
                // does not look like a fresh pivot request.
                var tunable = value.Value;
                tunable.pivot = "";
                tunable.pivotClip = null;
                value = tunable;

                // The server is asked to switch only when a branch is already current; the very
                // first assignment makes no ChangeBranch request.
                if (m_CurrentTunable != null)
                {
                    this.ChangeBranch(value?.branchId, pivotClips: pivotClip);
                }

                if (this.m_ClipModel.HasClipsForBranch(value?.branchId))//clips cached
                {

                    // User tunables go through AssignCachedTunable so the tunable is also injected
                    // at the front of the list when its branch is not already the injected one.
                    // Other types become current directly. Either way cachedTunable ends up null,
                    // so the later ChangeBranch response only registers clips.
                    if (value?.itemType == Tunable.ItemType.user)
                    {
                        cachedTunable = value;
                        AssignCachedTunable(value);
                    }
                    else
                    {
                        m_CurrentTunable = value;
                        ProcessChangeBranch();
                        cachedTunable = null;
                    }

                    
                }
                else
                {
                    // No clips yet: the switch is deferred until ChangeBranch's response calls
                    // AssignCachedTunable with a matching branch.
                    cachedTunable = value;
                }
            }
        }

        [JsonIgnore]
        public Tunable?[] AllTunables { get { return allTunables; } }

        public Tunable?[] OtherMoods { get { return m_OtherMoods; } }
        public Tunable?[] CoreMoods { get { return m_CoreMoods; } }

        /// <summary>
        /// Order is injected, then core, then subscribed; OtherMoods are never included. Example:
        /// injected A, core [B, C], subscribed [D] gives [A, B, C, D]. A new array is built on each
        /// read.
        /// </summary>
        private Tunable?[] allTunables
        {
            get
            {
                var tunables = new List<Tunable?>();
                if (m_InjectedTunable != null)
                {
                    tunables.Add(m_InjectedTunable);
                }

                if (m_CoreMoods != null)
                    tunables.AddRange(m_CoreMoods.ToArray());
                if (m_SubscribedMoods != null)
                    tunables.AddRange(m_SubscribedMoods.ToArray());
                return tunables.ToArray();
            }
        }

        [JsonIgnore]
        public ClipModel GetClipModel
        {
            get
            {
                return m_ClipModel;
            }
            private set
            {
                m_ClipModel = value;
            }
        }

        public void HandleCommand(Command command)
        {

            if (command.IsPlayBranch)
            {
                // An unknown-type tunable skips pivot handling in the setter, which then requests
                // the branch like a plain tune.
                var tunable = new Tunable() { branchId = command.BranchID, itemType = Tunable.ItemType.unknown };
                this.CurrentTunable = tunable;
                LogEvent("playFromLink", tunable.branchId, null);
            }

            if (command.IsPlayClip)
            {
                IGateWayRequest fetchStreamClips = null;
                // Asks for the one clip by ID in the context of the current branch. The returned
                // clips are registered under the branch the server reports, which may differ from
                // the requested one.
                fetchStreamClips = ContextService.FetchStreamClips<ContextService.FetchStreamClipsResponse, Error>(SessionManager.Instance.CurrentSession.SessionID, AppEnvironment.GetDeviceID, this.CurrentTunable?.branchId, new string[] { command.ClipID }, null, true, (status, response, error) =>
                {
                    if (status == GateWayRequestStatus.OK)
                    {
                        Debug.Log("FetchStreamClips command : " + response.currentTunable?.branchId + " // " + response.clips.Length + " // " + command.ClipID);
                        var branchClips = new Dictionary<string, Clip[]>();

                        branchClips.Add(response.currentTunable?.branchId, response.clips);
                        this.Update(null, branchClips, null);

                        var clip = response.clips.FirstOrDefault(x => x.id == command.ClipID);

                        if (clip != null)
                        {
                            // The clip is handed to the player only if the response actually
                            // contains the requested ID.
                            playClip?.Invoke(clip);
                        }
                    }
                    else if (error != null)
                    {
                        SendError(error.RawError, fetchStreamClips);
                        // After two seconds the whole command is replayed, including its
                        // play-branch part when present. A non-OK status with no error object is
                        // not retried.
                        UniversalMonoBehaviour.Instance.StartCoroutine(WaitAndDo(2, delegate
                        {
                            HandleCommand(command);
                        }));
                    }
                });
            }
        }
        
        public void AssignCachedTunable(Tunable? responseTunable)
        {
            Debug.LogWarningFormat("cachedTunable: {0}, cachedTunable.branchId: {1}, response.currentTunable?.branchId: {2}, cachedTunable?.itemType: {3}", cachedTunable, cachedTunable?.branchId, responseTunable?.branchId, cachedTunable?.itemType);

            if (cachedTunable != null)
            {
                // Completes a deferred switch only when the server's branch matches the pending
                // one and the pending type is publisher, user or unknown. Otherwise, or when
                // nothing is pending, the call does nothing.
                if (cachedTunable?.branchId == responseTunable?.branchId && (
                     cachedTunable?.itemType == Tunable.ItemType.publisher ||
                     cachedTunable?.itemType == Tunable.ItemType.user ||
                     cachedTunable?.itemType == Tunable.ItemType.unknown))
                {
                    Debug.LogWarningFormat("PublisherTunable?.branchId: {0}", m_InjectedTunable?.branchId);

                    // The injected tunable is replaced when there is none or its branch differs
                    // from the pending one. Tunable listeners then receive the rebuilt list, whose
                    // first entry is now the response tunable.
                    if (m_InjectedTunable == null || m_InjectedTunable?.branchId != cachedTunable?.branchId)
                    {
                        m_InjectedTunable = responseTunable;
                        streamDidUpdateTunablesInternal?.Invoke(allTunables);
                    }

                    m_CurrentTunable = responseTunable;
                    ProcessChangeBranch();
                    cachedTunable = null;
                }
            }
        }

        private void LogEvent(string eventString, string branchID = null, string clipID = null)
        {
            Dictionary<string, object> eventPayload = null;
            // With neither ID there is no payload at all, so app_status and appid are only sent
            // alongside a branch or clip ID.
            if (branchID != null || clipID != null)
            {
                eventPayload = new Dictionary<string, object>();
                if (branchID != null)
                {
                    eventPayload.Add("detail", branchID);
                }
                if (clipID != null)
                {
                    eventPayload.Add("clipid", clipID);
                }
                eventPayload.Add("app_status", "active");
                eventPayload.Add("appid", SystemConfigHolder.config.buildConfig.appID);
            }
            WelratraLoggers.Instance.GeneralLogger.Log(eventString, eventPayload, false);
        }

        [JsonIgnore]
        public UnityAction<Tunable?[]> streamDidUpdateTunables
        {
            get { return streamDidUpdateTunablesInternal; }
            set
            {
                // Assignment replaces every existing subscriber. Because AllTunables always
                // returns an array, the new subscriber is invoked immediately with the current
                // list, possibly empty.
                streamDidUpdateTunablesInternal = value;
                if (AllTunables != null)
                    streamDidUpdateTunablesInternal?.Invoke(allTunables);
            }
        }

        [JsonIgnore]
        public UnityAction<Tunable?> streamDidBranch
        {
            get { return streamDidBranchInternal; }
            set
            {
                // Assignment replaces all subscribers, including those added through
                // AddListenerForStreamDidBranch, and replays the current tunable only when one
                // exists.
                streamDidBranchInternal = value;
                if (CurrentTunable != null)
                    streamDidBranchInternal?.Invoke(CurrentTunable);
            }
        }

        [JsonIgnore]
        public UnityAction<Clip> playClip { get; set; }

        public void Activate()
        {
            // When the current branch is missing from the list, the first entry becomes current by
            // writing the field directly. That bypasses the setter, so no server branch change and
            // no branch events occur.
            if (allTunables.ToList().FindIndex(x => x?.branchId == CurrentTunable?.branchId) == -1)
            {
                if (allTunables.Length != 0)
                {
                    Debug.Log(" Changing to default tunable " + allTunables[0]?.branchId + " : " + CurrentTunable?.branchId);
                    m_CurrentTunable = allTunables[0];
                }
            }

            // Clips are requested only when the current branch has none cached.
            if (this.m_ClipModel.HasClipsForBranch(CurrentTunable?.branchId) == false)
                RequestMoreClips(SessionManager.Instance.CurrentSession.SessionID);
        }

        /// <summary>
        /// Loose clips are registered under the branch of the currentTunable argument. Calls within
        /// this class pass null for clips and currentTunable and supply only branchClips.
        /// </summary>
        public void Update(Clip[] clips, IDictionary<string, Clip[]> branchClips, Tunable? currentTunable)
        {
            /*
             1. start with current branch clips.
             2. Register all the other branch clips.
             */

            var currentBranchID = currentTunable?.branchId;

            Debug.Log("Current Branch ID " + currentBranchID + " Length " + clips?.Length);

            var receivedClips = new List<Clip>();
            

            if (clips != null)
            {
                this.m_ClipModel.RegisterClips(clips, currentBranchID);
            }

            foreach (var pair in branchClips)
            {
                // Only the current branch's registration result is kept, and it becomes the list
                // handed to OnClipsReady.
                if (pair.Key == CurrentTunable?.branchId)
                {
                    receivedClips = this.m_ClipModel.RegisterClips(pair.Value.ToArray(), pair.Key);
                }
                else
                {
                    this.m_ClipModel.RegisterClips(pair.Value.ToArray(), pair.Key);
                }
            }

            if (currentTunable != null)
            {
                this.CurrentTunable = currentTunable;
            }

            if (clips == null)
            {
                // The null check must come first, because Dictionary.ContainsKey throws on a null
                // key.
                if (CurrentTunable?.branchId != null && branchClips.ContainsKey(CurrentTunable?.branchId))
                {
                    if (OnClipsReady != null)
                    {
                        OnClipsReady(receivedClips, CurrentTunable?.branchId);
                    }
                }
            }
            streamDidLoadMoreClips?.Invoke();
        }

        public void AddListenerForStreamDidBranch(UnityAction<Tunable?> subscriber)
        {
            streamDidBranchInternal += subscriber;
            // Unlike the streamDidBranch setter, this adds to the existing subscribers and invokes
            // the new one even when CurrentTunable is null.
            subscriber?.Invoke(CurrentTunable);
        }

        public void RemoveListenerForStreamDidBranch(UnityAction<Tunable?> subscriber)
        {
            streamDidBranchInternal -= subscriber;
        }

        public void SetTunables(Tunable?[] coreMoods, Tunable?[] subscribed, Tunable?[] otherMoods)
        {
            m_CoreMoods = coreMoods;
            m_SubscribedMoods = subscribed;
            m_OtherMoods = otherMoods;

            // After storing the lists, listeners get the merged tunables and clips are then
            // fetched for every branch in them.
            foreach (var coreMood in coreMoods)
            {
                UnityEngine.Debug.Log("Branch " + coreMood?.branchId);
            }

            foreach (var subscribedMood in m_SubscribedMoods)
            {
                UnityEngine.Debug.Log("Subscribed " + subscribedMood?.branchId);
            }

            streamDidUpdateTunables?.Invoke(allTunables);
            FetchAllBranches();
        }

        public void SetCurrentTunable(Tunable? tunable)
        {
            CurrentTunable = tunable;
        }

        public Tunable? GetCurrentTunable()
        {
            return CurrentTunable;
        }

        public bool ChangeBranchOnEndStream()
        {
            // The next branch exists only after RequestMoreClips saw the server answer with a
            // different branch than the one requested. It switches through the CurrentTunable
            // setter, so the usual server request and events follow. It returns false when that
            // branch is not among allTunables.
            var nextBranch = m_ClipModel.GetNextBranch(this.CurrentTunable?.branchId);
            UnityEngine.Debug.Log("End of stream switching branch " + nextBranch);
            var tunable = allTunables.FirstOrDefault(x => x?.branchId == nextBranch);
            if (tunable != null)
            {
                CurrentTunable = tunable;
                UnityEngine.Debug.Log("End of stream switching branch");
                return true;
            }
            else
                return false;

        }

        public void RequestMoreClips(string sessionID)
        {
            var requestBranchID = this.CurrentTunable?.branchId;
            // ClipModel decides whether this branch may still be fetched; RequestMoreClips turns
            // that off once the server redirects away from the branch.
            if (m_ClipModel.CanRequestClip(requestBranchID) == false)
                return;

            IGateWayRequest fetchStreamClips = null;
            // The request uses the session held by SessionManager; the sessionID argument is only
            // carried into retries.
            fetchStreamClips = ContextService.FetchStreamClips<ContextService.FetchStreamClipsResponse, Error>(SessionManager.Instance.CurrentSession.SessionID, AppEnvironment.GetDeviceID, requestBranchID, null, null, false, (status, response, error) =>
            {
                if (status == GateWayRequestStatus.OK)
                {
                    Debug.Log("FetchStreamClips : " + requestBranchID + " // " + response.clips.Length);

                    var branchClips = new Dictionary<string, Clip[]>();
                    branchClips.Add(response.currentTunable?.branchId, response.clips);

                    this.Update(null, branchClips, null);

                    // A redirect marks the requested branch as exhausted and links it forward.
                    // Example: requesting "a" and receiving "b" stops further requests for "a" and
                    // records "b" as its next branch.
                    if (response.currentTunable?.branchId != requestBranchID)
                    {
                        m_ClipModel.SetCanRequestClip(requestBranchID, false);
                        m_ClipModel.SetNextBranch(requestBranchID, response.currentTunable?.branchId);
                    }
                }
                else
                {
                    SendError(error.RawError, fetchStreamClips);

                    // Retry after one second while the requested branch is still current and has
                    // no clips, so playback is not left empty; otherwise retry after two seconds.
                    if (!m_ClipModel.HasClipsForBranch(requestBranchID) && CurrentTunable?.branchId == requestBranchID)
                    {
                        UniversalMonoBehaviour.Instance.StartCoroutine(WaitAndDo(1, delegate
                        {
                            RequestMoreClips(sessionID);
                        }));
                    }
                    else
                    {
                        UniversalMonoBehaviour.Instance.StartCoroutine(WaitAndDo(2, delegate
                        {
                            this.RequestMoreClips(sessionID);
                        }));
                    }
                }
            });
        }

        /// <summary>
        /// Runs on UniversalMonoBehaviour's coroutine runner, since this model is not a
        /// MonoBehaviour and cannot start coroutines itself.
        /// </summary>
        private IEnumerator WaitAndDo(float sec, Action callback)
        {
            yield return new WaitForSeconds(sec);
            callback?.Invoke();
        }

        public void FetchAllBranches()
        {
            var branches = new List<string>();
            foreach (var tunable in allTunables)
            {
                // Null list entries are skipped so only real branch IDs are sent in the batch
                // request.
                if (tunable != null)
                {
                    branches.Add(tunable?.branchId);
                }
            }
            RequestMoreClips(SessionManager.Instance.CurrentSession.SessionID, branches.ToArray());
        }

        private void RequestMoreClips(string sessionID, string[] branchIDs)
        {
            IGateWayRequest fetchBranchClips = null;
            fetchBranchClips = ContextService.FetchBranchClips<ContextService.FetchBranchClipsResponse, Error>(sessionID, branchIDs, (status, response, error) =>
            {
                if (status == GateWayRequestStatus.OK)
                {
                    // A successful batch resets the shared WebRequest timeout to its default.
                    // Failures retry the same branch list every two seconds with no limit.
                    this.Update(null, response.branchClips, null);
                    WebRequest.REQUEST_TIMEOUT = WebRequest.DEFAULT_REQUEST_TIMEOUT;
                }
                else
                {
                    SendError(error.RawError, fetchBranchClips);
                    UniversalMonoBehaviour.Instance.StartCoroutine(WaitAndDo(2, delegate
                    {
                        RequestMoreClips(sessionID, branchIDs);
                    }));
                }
            });
        }

        private void ProcessChangeBranch()
        {
            // Branch listeners hear about the switch before clip listeners receive that branch's
            // cached clips.
            streamDidBranch?.Invoke(m_CurrentTunable);
            if (OnClipsReady == null)
                return;

            OnClipsReady(this.m_ClipModel.ClipsForBranch(CurrentTunable?.branchId).ToList(), CurrentTunable?.branchId);
        }

        private void ChangeBranch(string branchID, string[] pivotClips = null, string[] pivotRemarks = null)
        {
            Debug.Log("Changing to branch : " + branchID);
            IGateWayRequest changeBranch = null;
            // The boolean argument is true only when pivot clip IDs are supplied.
            changeBranch = ContextService.ChangeBranch<ContextService.ChangeBranchResponse, Error>(SessionManager.Instance.CurrentSession.SessionID, AppEnvironment.GetDeviceID, branchID, pivotClips, pivotRemarks, (pivotClips != null), (status, response, error) =>
            {
                if (status == GateWayRequestStatus.OK)
                {
                    Debug.Log("Change branch id : " + response.currentTunable?.branchId + " // " + response.clips.Length);

                    
                    // A response without a branch ID is logged and dropped, leaving any pending
                    // cachedTunable untouched.
                    if (response.currentTunable?.branchId == null)
                    {
                        Debug.LogError("Something went wrong while switching branches");
                        return;
                    }

                    // An empty clip list also returns before AssignCachedTunable, so a deferred
                    // switch stays pending.
                    if (response.clips == null || response.clips.Length == 0)
                    {
                        return;
                    }

                    // Boost flags are set before Update registers the clips, so the stored clips
                    // carry them.
                    UpdateBoost(response.clips);

                    var branchClips = new Dictionary<string, Clip[]>();
                    branchClips.Add(response.currentTunable?.branchId, response.clips);
                    this.Update(null, branchClips, null);


                    AssignCachedTunable(response.currentTunable);
                }
                else
                {
                    SendError(error.RawError, changeBranch);
                }
            });
        }

        private void UpdateBoost(Clip[] clips)
        {
            //Client side computation for Boosting
            var likedVideos = UserManager.Instance.LikedVideos;

            if (likedVideos != null)
            {
                // Each clip whose ID matches a liked video gets isBoosted on the clip object
                // itself. The scan compares every clip against the whole liked list.
                foreach (var currentClip in Array.FindAll(clips, x => (likedVideos.FirstOrDefault(c => c.id == x.id) != null)))
                {
                    currentClip.isBoosted = true;
                }
            }
        }

        private void SendError(string errorString, IGateWayRequest request)
        {
            // The ?? applies to the whole concatenated message, which is never null; a null
            // Description is concatenated as empty text.
            SessionManager.Instance.CurrentSession?.ReportError(errorString, "Unable to access content server: " + errorString + " \t" + request?.Description ?? "");
        }
    }
}
