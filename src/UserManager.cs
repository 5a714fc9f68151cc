/*
 * Keeps the primary user's detail record and wraps the user-related ContextService calls: liked,
 * channel and followed content, recommendations, activity, follows and blocks. Session sets the
 * primary user ID first. Each request then sends that ID with the current session ID, and the
 * retrying methods return early while it is 0 or unset. Activate loads the detail record into
 * userDetail, which backs LikedVideos and the following lists, and some fetches write results back
 * into it. Per-target lookups are cached in m_UserModelCache and evicted when follows change.
 * Failed requests retry by recursion up to RetryMaxCount.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UserManager : Singleton<UserManager>
{
    #region Variable
#pragma warning disable 0649
#pragma warning restore 0649
    
    // User service parameters
    public int PrimaryUserID => primaryUserID ?? 0;
    private int? primaryUserID;
    private bool m_IsLoggedIn;
    private bool hasCredentials;
    private bool networkReady;
    /// <summary>
    /// Null until OnUserDetailResponse stores a detail record. FetchLikedVideos and
    /// RemoveLikedVideo replace the boosts array behind it.
    /// </summary>
    public Clip[] LikedVideos => userDetail?.boosts;
    /// <summary>
    /// Created on first use by FetchTargetUserDetails and keyed by user ID. The retrying AddFollow
    /// and RemoveFollow drop the target's entry so the next lookup refetches.
    /// </summary>
    private IDictionary<int, ContextService.UserDetail> m_UserModelCache;
    
    public Clip[] ChannelVideos
    {
        get => _channelVideos;
        set => _channelVideos = value;
    }

    public int[] FollowingUserIds => userDetail?.following;
    public User[] FollowingUsers => userDetail?.followingUsers;
    public int RetryMaxCount => _retryMaxCount;
    
    private ContextService.UserDetail userDetail;
    private Clip[] _channelVideos;
    /// <summary>
    /// Shared by Activate and FetchLikedVideos, each adding one per call. Only a successful
    /// liked-videos response sets it back to 0, and while it is at or above RetryMaxCount, failed
    /// liked-videos requests are not retried.
    /// </summary>
    private int _retryCount;
    /// <summary>
    /// Set only by the debug context-menu method below. While it is set, a successful
    /// AddFollow(int) switches the stream to its tunable.
    /// </summary>
    private User userAlan;
    private int _retryMaxCount = 3;
    #endregion
    #region Monobehaviours
    private void Awake() {
       
    }

    #endregion

    #region Activation

    public void SetPrimaryUser(int userID, bool isLoggedIn) {
        Debug.Log("Primary User set : " + userID);
        // This must run before Activate, which reads primaryUserID.Value and throws if it was
        // never set.
        primaryUserID = userID;
        m_IsLoggedIn = isLoggedIn;
    }
    #endregion

    #region REST API
    public void Activate()
    {
        _retryCount++;
        // Asks for the primary user's own detail, new impact count, clips and boosts.
        // OnUserDetailResponse stores the result, and a failure is not retried here.
        ContextService.GetUserDetail<ContextService.UserDetailResponse, Error>(primaryUserID.Value, Singleton<SessionManager>.Instance.CurrentSession.SessionID, primaryUserID.Value, LoginManager.Instance.UserToken, new ContextService.UserManagerDetailOptions[]
        {
            ContextService.UserManagerDetailOptions.detail,
            ContextService.UserManagerDetailOptions.newImpactCount,
            ContextService.UserManagerDetailOptions.clips,
            ContextService.UserManagerDetailOptions.boosts

        }, OnUserDetailResponse);
       
    }
    public void FetchLikedVideos(Action<Clip[]> onFetchLikedVideos)
    {
        _retryCount++;
        int PrimaryUserNotNullable = (primaryUserID ?? 0);
        if (PrimaryUserNotNullable == 0) return;
        // With a non-empty cached list the callback fires at once and the request still goes out,
        // so the callback can run twice.
        if (LikedVideos != null && LikedVideos.Length > 0)
        {
            onFetchLikedVideos(LikedVideos);
        }
        ContextService.GetUserDetail<ContextService.UserDetailResponse, Error>(PrimaryUserNotNullable,
            Singleton<SessionManager>.Instance.CurrentSession.SessionID, PrimaryUserNotNullable,
            LoginManager.Instance.UserToken,
            new[]
            {
                ContextService.UserManagerDetailOptions.boosts
            }, (status, response, error) =>
            {
                // Starting from _retryCount 0, this call makes it 1 and failures recurse at 2 and
                // 3. That allows at most three requests, after which it stops without calling
                // back.
                if (status != GateWayRequestStatus.OK)
                {
                    if (_retryCount < _retryMaxCount)
                    {
                        FetchLikedVideos(onFetchLikedVideos);
                    }
                    return;
                }

                if (error != null)
                {
                    return;
                }

                _retryCount = 0;
                // Counts distinct clip IDs across the cached and returned lists. Cached a,b,c with
                // returned a,b,c gives 3, equal to both lengths, so no callback fires. Returned
                // a,b,c,d gives 4 and fires it. Returned a,b gives 3 but length 2, so it fires
                // too. With nothing cached, LikedVideos?.Length is null, the comparison is true
                // and the callback always fires.
                var allclips = (LikedVideos ?? new Clip[0]).ToList();
                allclips.AddRange(response.detail.boosts);
                var newClipCount = allclips.GroupBy(x => x.id).Select(g => g.First()).ToArray().Length;
                if (newClipCount != LikedVideos?.Length || response.detail.boosts.Length != LikedVideos?.Length || LikedVideos.Length == 0)
                {
                    onFetchLikedVideos?.Invoke(response.detail.boosts);
                    if (userDetail != null)
                    {
                        // Without a detail record the new list is not kept, so LikedVideos stays
                        // null.
                        userDetail.boosts = response.detail.boosts;
                    }
                }
            });
    }

    public void FetchChannelVideos(int retryCount, int targetUserID, Action<Clip[]> onFetchChannelVideos) {
        // The count is a local copy. From 0 it becomes 1 here and is passed on unchanged to the
        // retry, which increments it again, so failures allow three requests in total.
        retryCount++;
        int PrimaryUserNotNullable = (primaryUserID ?? 0);
        if (PrimaryUserNotNullable == 0) return;
        ContextService.GetUserDetail<ContextService.UserChannelDetailResponse, Error>(PrimaryUserNotNullable, Singleton<SessionManager>.Instance.CurrentSession.SessionID, targetUserID,
            LoginManager.Instance.UserToken, new[]
            {
                ContextService.UserManagerDetailOptions.clips
            },
            (status, response, error) =>
            {
                if (status != GateWayRequestStatus.OK)
                {
                    if (retryCount < _retryMaxCount)
                    {
                        FetchChannelVideos(retryCount, targetUserID, onFetchChannelVideos);
                    }

                    return;
                }

                if (error != null)
                {
                    return;
                }

                retryCount = 0;
                // The clips are handed to the callback only; ChannelVideos is not written here.
                onFetchChannelVideos?.Invoke(response.detail.clips.Values.ToArray()); 
            });
    }

    public void FetchRecommendedToFollow(int retryCount, Action<ContextService.RecommendedUserDatum[]> onFetchRecommendedToFollow)
    {
        // The count is incremented here and again by ++ before recursing, so each failure advances
        // it by 2. From 0 the calls run at 1 and 3, giving at most two requests. AddFollow,
        // RemoveFollow, SetBlocked and FetchFollowedUsers count the same way.
        retryCount++;
        int PrimaryUserNotNullable = (primaryUserID ?? 0);
        if (PrimaryUserNotNullable == 0) return;
        ContextService.GetRecommendedToFollow<ContextService.RecommendedUsersToFollowResponse, Error>(PrimaryUserNotNullable, Singleton<SessionManager>.Instance.CurrentSession.SessionID, LoginManager.Instance.UserToken,
            (status, response, error) =>
            {
                if (status != GateWayRequestStatus.OK)
                {
                    if (retryCount < _retryMaxCount)
                    {
                        FetchRecommendedToFollow(++retryCount, onFetchRecommendedToFollow);
                    }
                    return;
                }

                if (error != null)
                {
                    return;
                }
                // A null response gives the callback null.
                onFetchRecommendedToFollow?.Invoke(response?.recommended);
            });
    }

    public void AddFollow(int retryCount, int targetUserId, Action<bool> onAddFollow) {
        retryCount++;
        int PrimaryUserNotNullable = (primaryUserID ?? 0);
        if (PrimaryUserNotNullable == 0) return;
        ContextService.AddFollow<OperationBoolResponse, Error>(PrimaryUserNotNullable, Singleton<SessionManager>.Instance.CurrentSession.SessionID, targetUserId, LoginManager.Instance.UserToken,
            (status, response, error) =>
            {
                if (status != GateWayRequestStatus.OK)
                {
                    if (retryCount < _retryMaxCount)
                    {
                        AddFollow(++retryCount, targetUserId, onAddFollow);
                    }

                    return;
                }

                if (error != null)
                {
                    return;
                }

                // Evicts cached detail for the target so its followers are refetched on the next
                // lookup.
                m_UserModelCache?.Remove(targetUserId);
                onAddFollow?.Invoke(true);
            });
    }

    public void RemoveFollow(int retryCount, int targetUserId, Action<bool> onRemoveFollow) {
        retryCount++;
        int PrimaryUserNotNullable = (primaryUserID ?? 0);
        if (PrimaryUserNotNullable == 0) return;
        ContextService.RemoveFollow<OperationBoolResponse, Error>(PrimaryUserNotNullable, Singleton<SessionManager>.Instance.CurrentSession.SessionID, targetUserId, LoginManager.Instance.UserToken,
            (status, response, error) =>
            {
                if (status != GateWayRequestStatus.OK)
                {
                    if (retryCount < _retryMaxCount)
                    {
                        RemoveFollow(++retryCount, targetUserId, onRemoveFollow);
                    }

                    return;
                }

                if (error != null)
                {
                    return;
                }

                m_UserModelCache?.Remove(targetUserId);
                onRemoveFollow?.Invoke(true);
            });
    }

    public void SetBlocked(int retryCount, int targetUserId, bool isBlocked, Action<bool> onSetBlock) {
        retryCount++;
        int PrimaryUserNotNullable = (primaryUserID ?? 0);
        if (PrimaryUserNotNullable == 0) return;
        ContextService.SetBlocked<UserManager.OperationBoolResponse, Error>(PrimaryUserNotNullable, Singleton<SessionManager>.Instance.CurrentSession.SessionID, targetUserId, isBlocked,
            LoginManager.Instance.UserToken,
            (status, response, error) =>
            {
                if (status != GateWayRequestStatus.OK)
                {
                    if (retryCount < _retryMaxCount)
                    {
                        SetBlocked(++retryCount, targetUserId, isBlocked, onSetBlock);
                    }

                    return;
                }

                if (error != null)
                {
                    return;
                }

                // Unlike the follow changes, blocking leaves m_UserModelCache untouched.
                onSetBlock?.Invoke(true);
            });
    }

    public void FetchFollowedUsers(int retryCount, int targetUserId, Action<User[]> onFetchFollowingUsers) {
        retryCount++;
        int PrimaryUserNotNullable = (primaryUserID ?? 0);
        if (PrimaryUserNotNullable == 0) return;
        ContextService.GetUserDetail<ContextService.UserDetailResponse, Error>(PrimaryUserNotNullable, Singleton<SessionManager>.Instance.CurrentSession.SessionID, targetUserId,
            LoginManager.Instance.UserToken, new[]
            {
                ContextService.UserManagerDetailOptions.watching
            },
            (status, response, error) =>
            {
                if (status != GateWayRequestStatus.OK)
                {
                    if (retryCount < _retryMaxCount)
                    {
                        FetchFollowedUsers(++retryCount, targetUserId, onFetchFollowingUsers);
                    }

                    return;
                }

                if (error != null)
                {
                    return;
                }

                // Passes every returned user except the record's own user. The primary user's
                // following IDs are refreshed only when the target is the primary user and a
                // detail record exists.
                onFetchFollowingUsers?.Invoke(response.detail.users.Select((KeyValuePair<string, User> user) => user.Value).Where(user => user.id != response.detail.user)
                    .ToArray());
                if (userDetail != null && targetUserId == PrimaryUserNotNullable)
                {
                    userDetail.following = response.detail.following;
                }
            });
    }

    public void FetchTargetUserDetails(int targetUserId, int retryCount, Action<ContextService.UserDetail> onFetchTargetUserDetails) {
        int PrimaryUserNotNullable = (primaryUserID ?? 0);
        if (PrimaryUserNotNullable == 0) return;
        // A target ID of 0 returns without calling back.
        if (targetUserId == 0) {
            return;
        }

        if (m_UserModelCache == null) {
            m_UserModelCache = new Dictionary<int, ContextService.UserDetail>();
        }

        // A cache hit answers at once without a request. Cached entries hold only the target user,
        // clips and followers.
        if (m_UserModelCache.ContainsKey(targetUserId)) {
            onFetchTargetUserDetails?.Invoke(m_UserModelCache[targetUserId]);
            return;
        }

        ContextService.GetUserDetail<ContextService.UserDetailResponse, Error>(PrimaryUserNotNullable,
            Singleton<SessionManager>.Instance.CurrentSession.SessionID, targetUserId, LoginManager.Instance.UserToken,
            new[]
            {
                ContextService.UserManagerDetailOptions.detail,
                ContextService.UserManagerDetailOptions.clips,
                ContextService.UserManagerDetailOptions.audience
            }, (status, response, error) =>
            {
                // There is no increment at entry, so from 0 the retries run at 1, 2 and 3, up to
                // four requests. After that the callback receives null.
                if (status != GateWayRequestStatus.OK)
                {
                    if (retryCount < _retryMaxCount)
                    {
                        FetchTargetUserDetails(targetUserId, ++retryCount, onFetchTargetUserDetails);
                    }
                    else
                    {
                        onFetchTargetUserDetails?.Invoke(null);
                    }
                    return;
                }

                if (error != null)
                {
                    onFetchTargetUserDetails?.Invoke(null);
                    return;
                }

                // Caches a trimmed copy under the user ID the server returned, with user set to
                // targetUserId. The users map must contain an entry whose id equals targetUserId,
                // or First throws. This caller gets the full response detail, while later cache
                // hits get the trimmed copy.
                int newDetailId = response.detail.user ?? -1;
                if (newDetailId != -1 && !m_UserModelCache.ContainsKey(newDetailId)) {
                    ContextService.UserDetail newDetail = new ContextService.UserDetail();
                    newDetail.user = targetUserId;
                    newDetail.users = new Dictionary<string, User>();
                    newDetail.users.Add(targetUserId.ToString(), response.detail.users.First(firstUser => firstUser.Value.id == targetUserId).Value);
                    newDetail.clips = response.detail.clips;
                    newDetail.followers = response.detail.followers;
                    m_UserModelCache.Add(newDetailId, newDetail);
                }

                onFetchTargetUserDetails?.Invoke(response.detail);
            });
    }

    public void FetchUserActivities(int retryCount, Action<ContextService.UserDetail> onFetchUserActivities)
    {
        int PrimaryUserNotNullable = (primaryUserID ?? 0);
        if (PrimaryUserNotNullable == 0) return;
        ContextService.GetUserDetail<ContextService.UserDetailResponse, Error>(PrimaryUserNotNullable,
            Singleton<SessionManager>.Instance.CurrentSession.SessionID, PrimaryUserNotNullable,
            LoginManager.Instance.UserToken, new[]
            {
                ContextService.UserManagerDetailOptions.impact
            }, (status, response, error) =>
            {
                if (status != GateWayRequestStatus.OK)
                {
                    if (retryCount < _retryMaxCount)
                    {
                        // There is no increment at entry, so from 0 the retries run at 1, 2 and 3,
                        // up to four requests, and there is no callback on final failure.
                        FetchUserActivities(++retryCount, onFetchUserActivities);
                    }

                    return;
                }

                if (error != null)
                {
                    return;
                }

                onFetchUserActivities?.Invoke(response.detail);
            });
    }

    /// <summary>
    /// This handles Activate's response; any failure leaves the previous userDetail in place.
    /// </summary>
    public void OnUserDetailResponse(GateWayRequestStatus status, ContextService.UserDetailResponse response, Error error)
    {
        if (status != GateWayRequestStatus.OK)
        {
            return;
        }

        if (error != null)
        {
            return;
        }

        userDetail = response.detail;
    }
    
    public void AddFollow(int targetUserID)
    {
        
        Debug.Log(primaryUserID.Value + "//" + Singleton<SessionManager>.Instance.CurrentSession.SessionID + "//" + targetUserID);
        // This overload sends no login token, does not retry and does not touch the cache. On an
        // "ok" result it logs and, if the debug user is set, switches the stream to that user's
        // tunable.
        ContextService.AddFollow<ContextService.GenericResponse, Error>(primaryUserID.Value,Singleton<SessionManager>.Instance.CurrentSession.SessionID,targetUserID,(status, response, error) =>
        {
            if (status == GateWayRequestStatus.OK && response.rslt == "ok")
            {
                Debug.Log("Started folloing "+targetUserID);
                if (userAlan != null)
                {
                    Singleton<SessionManager>.Instance.CurrentSession.Stream.CurrentTunable = userAlan.tunable;
                }
            }
        });
    }
    public void RemoveLikedVideo(Clip clip)
    {
        // Needs a loaded detail record. It removes the first clip equal to the argument and leaves
        // the list as it was when none matches.
        List<Clip> list = userDetail.boosts.ToList();
        list.Remove(clip);
        userDetail.boosts = list.ToArray();
    }

    public void RemoveFollow(int targetUserID) {
        // Like AddFollow(int): no token, no retry, and it only logs on success.
        ContextService.RemoveFollow<ContextService.GenericResponse, Error>(primaryUserID.Value, Singleton<SessionManager>.Instance.CurrentSession.SessionID, targetUserID,
            (status, response, error) =>
            {
                if (status == GateWayRequestStatus.OK && response.rslt == "ok")
                {
                    Debug.Log("Stopped folloing " + targetUserID);
                }
            });
    }
    void MergeUserDetail(ContextService.UserDetail detail)
    {
        
    }

    #endregion
    #region Debug
    /// <summary>
    /// Adds an inspector context-menu entry that builds a local placeholder user and makes its
    /// tunable the stream's current one.
    /// </summary>
    [ContextMenu("Change branch")]
    public void DevSwitchToAlanChannel() {
        userAlan = new User();
        userAlan.username = "sampleuser";
        userAlan.id = 200000;
        userAlan.avatar = "https://media.example/avatars/sample.file";
        Singleton<SessionManager>.Instance.CurrentSession.Stream.CurrentTunable = userAlan.tunable;
    }

    public void PlayVideo(string id)
    {
        // Looks up the primary user's own entry by the string form of userDetail.user, so it needs
        // a loaded record containing that entry. pivotClip is null when LikedVideos has no clip
        // with that ID.
        var tunable = userDetail.users[userDetail.user.ToString()].tunable;
        tunable.pivot = id;
        tunable.pivotClip = LikedVideos?.FirstOrDefault(x => x.id == id);
        Singleton<SessionManager>.Instance.CurrentSession.Stream.CurrentTunable = tunable;
    }
    public void PlayChannelVideo(User user, string id)
    {
        var tunable = user.tunable;
        tunable.pivot = id;
        // Same as PlayVideo for a given user, matching the clip in ChannelVideos instead of
        // LikedVideos.
        tunable.pivotClip = _channelVideos?.FirstOrDefault(x => x.id == id);
        Singleton<SessionManager>.Instance.CurrentSession.Stream.CurrentTunable = tunable;
    }
    #endregion
    /// <summary>
    /// A minimal response shape for follow and block calls that declares only the rslt string.
    /// </summary>
    public class OperationBoolResponse
    {
        public string rslt;
    }
}
