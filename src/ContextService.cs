/*
 * Builds JSON requests for session, tunable, user and search calls and sends each one through a
 * newly generated gateway request. Every body starts from one of four envelope helpers, which
 * carry service, interface and the shared NetworkConnection.Signature. Each method then adds a
 * request name and a params array. Most methods put a single parameter object in that array, but
 * both SearchCatalogByName overloads also add the search text as a separate element. The POST
 * settings come from GetRequestParams, and the serialized envelope is stored as their body just
 * before sending. Generic methods pass the caller's onComplete through with caller-chosen types T
 * and U, while ReportUsage and SetValue fix the types and reduce the outcome to a bool.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Holds no instance state, because every member is static, constant or a nested type. Each call
/// builds its own JObject, RequestParams and gateway request, so calls share no mutable data
/// through this class.
/// </summary>
public class ContextService
{
    public const bool LogVerbose = false;

    /*
     * Prepare json body for requests to session interface
     */ 
    private static JObject GetJsonObjectBodySessionInterface()
    {
        // Envelope for SessionInterface calls. Callers add "request" and "params" to it
        // afterwards, so they must not add any of these three keys again: JObject.Add throws
        // ArgumentException on a duplicate property name.
        JObject body = new JObject();
        body.Add("service", "ContextService");
        body.Add("interface", "SessionInterface");
        body.Add("signature", NetworkConnection.Signature);
        return body;
    }

    private static WebRequest.RequestParams GetRequestParams()
    {
        // Returns a new RequestParams on each call, so each method can set body on its own
        // instance without touching other requests.
        return new WebRequest.RequestParams
        {
            method = "POST",
            requestHeaders = NetworkConnection.DefaultRequestHeaders
        };
    }

    /*
    * Method new session
    */
    public class NewSessionResponse
    {
        public string session;
        /// <summary>
        /// JsonProperty maps the JSON key current_tunable onto this field, and mood_clips below is
        /// mapped the same way onto a map from string keys to clip arrays.
        /// </summary>
        [JsonProperty("current_tunable")] public Tunable? currentTunable;
        public Clip[] clips;
        [JsonProperty("mood_clips")]public IDictionary<string, Clip[]> branchClips;
    }

    /// <summary>
    /// Sends newSession with six fixed app and device fields, plus every entry of parameters
    /// converted with JToken.FromObject. build and version are always the literals internal and
    /// 1.0.0. If a caller key equals a fixed key such as appid, JObject.Add throws before anything
    /// is sent, and a null parameters dictionary fails in the foreach.
    /// </summary>
    public static void GetNewSession<T, U>(Dictionary<string, object> parameters, UnityAction<GateWayRequestStatus, T, U> onComplete = null) where U : Error, new()
    {
        JObject parameterObject = new JObject();

        parameterObject.Add("appid", SystemConfigHolder.config.buildConfig.appID);
        parameterObject.Add("build", "internal");
        parameterObject.Add("version", "1.0.0");
        parameterObject.Add("devicesystemname", AppEnvironment.DeviceSystemName);
        parameterObject.Add("deviceModel", AppEnvironment.DeviceModel);
        parameterObject.Add("devicename", AppEnvironment.DeviceName);

        foreach (var pair in parameters)
        {
            parameterObject.Add(pair.Key, JToken.FromObject(pair.Value));
        }

        // The parameter object is wrapped in a one-element array, so the body reads params: [ {
        // appid: ..., ... } ]. Most methods here use this same shape.
        JArray jsonparams = new JArray();


        jsonparams.Add(parameterObject);


        JObject bodyJsonObject = GetJsonObjectBodySessionInterface();
        bodyJsonObject.Add("request", "newSession");
        bodyJsonObject.Add("params", jsonparams);

        WebRequest.RequestParams requestParams = GetRequestParams();
        requestParams.body = bodyJsonObject.ToString();

        // Nothing is returned, so the caller learns the outcome only through onComplete, which
        // defaults to null.
        GatewayRequestGenerator.GenerateRequest().SendRequest(requestParams, onComplete);
    }

    /*
    * Response types for branch and stream clips
    */
    public class FetchBranchClipsResponse
    {
        [JsonProperty("current_tunable")] public Tunable? currentTunable;
        [JsonProperty("mood_clips")] public IDictionary<string, Clip[]> branchClips;
    }

    public class FetchStreamClipsResponse
    {
        [JsonProperty("current_tunable")] public Tunable? currentTunable;
        public Clip[] clips;
    }

    public class ChangeBranchResponse
    {
        [JsonProperty("current_tunable")] public Tunable? currentTunable;
        public Clip[] clips;
    }

    /*---------------------------------------------------------------------------------------------------------------*/

    /*
    * Method check session
    */
    public static void CheckSession<T, U>(string sessionID, string deviceID, UnityAction<GateWayRequestStatus, T, U> onComplete = null) where U : Error, new()
    {
        // Sends checkSession with the session ID, and the deviceID argument under the key
        // installid. The Debug.Log runs just before the request is handed to SendRequest, so it
        // does not show that a response arrived.
        JObject parameterObject = new JObject();

        parameterObject.Add("session", sessionID);
        parameterObject.Add("installid", deviceID);

        JArray jsonparams = new JArray();


        jsonparams.Add(parameterObject);


        JObject bodyJsonObject = GetJsonObjectBodySessionInterface();
        bodyJsonObject.Add("request", "checkSession");
        bodyJsonObject.Add("params", jsonparams);

        WebRequest.RequestParams requestParams = GetRequestParams();
        requestParams.body = bodyJsonObject.ToString();
        Debug.Log("Check session request sent");
        GatewayRequestGenerator.GenerateRequest().SendRequest(requestParams, onComplete);
    }

    /*---------------------------------------------------------------------------------------------------------------*/

    /*
    * Method fetch branch clips
    */

    public static IGateWayRequest FetchBranchClips<T, U>(string session_id, string[] branches, UnityAction<GateWayRequestStatus, T, U> onComplete = null) where U : Error, new()
    {
      
        // Copies each branch name into a JArray so the body carries branches as a JSON array: for
        // example, {"a","b"} gives "branches": ["a","b"], and an empty array sends []. A null
        // array fails in the foreach. The request is returned after SendRequest so the caller can
        // keep a handle to it.
        JArray arrayOfBranches = new JArray();
        foreach (var eachBranch in branches)
        {
            arrayOfBranches.Add(eachBranch);
        }
        
        JObject parameterObject = new JObject();
        parameterObject.Add("session", session_id);
        parameterObject.Add("branches",arrayOfBranches);

        
        JArray jsonparams = new JArray();
    
        jsonparams.Add(parameterObject);
       
                
        JObject bodyJsonObject = GetJsonObjectBodySessionInterface();
        bodyJsonObject.Add("request", "fetchBranchClips");
        bodyJsonObject.Add("params", jsonparams);

        WebRequest.RequestParams requestParams = GetRequestParams();
        requestParams.body = bodyJsonObject.ToString();

        IGateWayRequest request = GatewayRequestGenerator.GenerateRequest();
        request.SendRequest(requestParams, onComplete);
        return request;
    }
    
    /*---------------------------------------------------------------------------------------------------------------*/

    /*
    * Method fetch stream clips
    */

    public static IGateWayRequest FetchStreamClips<T, U>(string session_id, string installID, string newBranch, string[] pivotClips, string[] pivotRemarks, bool pivotMetaDataNeeded, UnityAction<GateWayRequestStatus, T, U> onComplete = null) where U : Error, new()
    {
           // Same shape as ChangeBranch, differing only in the request name. session, installid
           // and new_branch are always sent, pivot_clips and pivot_remarks only when their arrays
           // are non-null, and pivot_clip_metadata_needed always as a JSON boolean.
           JObject parameterObject = new JObject();
            parameterObject.Add("session", session_id);
            parameterObject.Add("installid", installID);
            parameterObject.Add("new_branch", newBranch);
            if( pivotClips != null)
            {  
                parameterObject.Add("pivot_clips", JToken.FromObject(pivotClips));

            }

            if( pivotRemarks != null)
            {  
                // Unlike pivot_clips, the remarks array is turned into JSON text by
                // JToken.ToString and sent as one string value. So {"x","y"} arrives as an
                // indented string holding ["x","y"], not as a JSON array.
                parameterObject.Add("pivot_remarks", JToken.FromObject(pivotRemarks).ToString());

            }
            parameterObject.Add("pivot_clip_metadata_needed", pivotMetaDataNeeded);

            JArray jsonparams = new JArray();
            jsonparams.Add(parameterObject);
            
            JObject bodyJsonObject = GetJsonObjectBodySessionInterface();
            bodyJsonObject.Add("request", "fetchStreamClips");
            bodyJsonObject.Add("params", jsonparams);
            
            

            WebRequest.RequestParams requestParams = GetRequestParams();
            requestParams.body = bodyJsonObject.ToString();

            

      

        // Returns the request after sending, as FetchBranchClips does.
        IGateWayRequest request = GatewayRequestGenerator.GenerateRequest();
        request.SendRequest(requestParams, onComplete);
        return request;
    }

    /*---------------------------------------------------------------------------------------------------------------*/
    
    /*
    * Method change branch
    */

    
    public static IGateWayRequest ChangeBranch<T, U>(string sessionID, string installID, string newBranch, string[] pivotClips, string[] pivotRemarks, bool pivotMetaDataNeeded, UnityAction<GateWayRequestStatus, T, U> onComplete = null) where U : Error, new()
    {
         // Builds the same parameters as FetchStreamClips but names the call changeBranch. The two
         // bodies stay identical apart from that request name.
         JObject parameterObject = new JObject();
            parameterObject.Add("session", sessionID);
            parameterObject.Add("installid", installID);
            parameterObject.Add("new_branch", newBranch);
            if( pivotClips != null)
            {  
                parameterObject.Add("pivot_clips", JToken.FromObject(pivotClips));

            }

            if( pivotRemarks != null)
            {  
                // Sent as a JSON text string, as in FetchStreamClips.
                parameterObject.Add("pivot_remarks", JToken.FromObject(pivotRemarks).ToString());

            }
            parameterObject.Add("pivot_clip_metadata_needed", pivotMetaDataNeeded);

            JArray jsonparams = new JArray();
            jsonparams.Add(parameterObject);
            
            JObject bodyJsonObject = GetJsonObjectBodySessionInterface();
            bodyJsonObject.Add("request", "changeBranch");
            bodyJsonObject.Add("params", jsonparams);
            
            

            WebRequest.RequestParams requestParams = GetRequestParams();
            requestParams.body = bodyJsonObject.ToString();

            

      

        IGateWayRequest request = GatewayRequestGenerator.GenerateRequest();
        request.SendRequest(requestParams, onComplete);
        return request;
    }

    /*---------------------------------------------------------------------------------------------------------------*/

    /*
    * Method get tunable config
    */

    public class GetTunableConfigResponse
    {
        /// <summary>
        /// JsonProperty maps the JSON key moods onto tunables, while subscribed and others bind by
        /// their own names. Each element of these arrays may be null.
        /// </summary>
        [JsonProperty("moods")] public Tunable?[] tunables;
        public Tunable?[] subscribed;
        public Tunable?[] others;
    }

    /// <summary>
    /// Envelope for TunableInterface calls; it differs from the session envelope only in the
    /// interface value.
    /// </summary>
    private static JObject GetJsonObjectBodyTunableInterface()
    {
        JObject body = new JObject();
        body.Add("service", "ContextService");
        body.Add("interface", "TunableInterface");
        body.Add("signature", NetworkConnection.Signature);
        return body;    
    }

    /// <summary>
    /// Sends getTunableConfig for userID and the configured app ID.
    /// SystemConfigHolder.config.buildConfig is dereferenced here, so that chain must be non-null
    /// when this is called.
    /// </summary>
    public static void GetTunableConfig<T, U>(int userID, UnityAction<GateWayRequestStatus, T, U> onComplete = null) where U : Error, new()
    {
        JObject parameterObject = new JObject();

        parameterObject.Add("userid", userID);
        parameterObject.Add("appid", SystemConfigHolder.config.buildConfig.appID);
        

        JArray jsonparams = new JArray();
        jsonparams.Add(parameterObject);

        JObject bodyJsonObject = GetJsonObjectBodyTunableInterface();
        bodyJsonObject.Add("request", "getTunableConfig");
        bodyJsonObject.Add("params", jsonparams);

        WebRequest.RequestParams requestParams = GetRequestParams();
        requestParams.body = bodyJsonObject.ToString();

        GatewayRequestGenerator.GenerateRequest().SendRequest(requestParams, onComplete);
    }

    /*---------------------------------------------------------------------------------------------------------------*/


    /*
    * Method find User by name
    */
    public class FindUserResponse
    {
        public User[] detail;
    }

    /// <summary>
    /// Envelope for UserInterface calls, used by the user, follow and block methods and by the
    /// SearchCatalogByName overload that takes a userToken.
    /// </summary>
    private static JObject GetJsonObjectBodyUserInterface()
    {
        JObject body = new JObject();
        body.Add("service", "ContextService");
        body.Add("interface", "UserInterface");
        body.Add("signature", NetworkConnection.Signature);
        return body;
    }

    /// <summary>
    /// Sends findUserByName with the name under querystring, together with the user ID, app ID and
    /// session.
    /// </summary>
    public static void FindUserByName<T, U>(int userID, string sessionID, string name, UnityAction<GateWayRequestStatus, T, U> onComplete = null) where U : Error, new()
    {
        JObject parameterObject = new JObject();

        parameterObject.Add("userid", userID);
        parameterObject.Add("appid", SystemConfigHolder.config.buildConfig.appID);
        parameterObject.Add("session", sessionID);
        parameterObject.Add("querystring", name);
        

        JArray jsonparams = new JArray();
        jsonparams.Add(parameterObject);

        JObject bodyJsonObject = GetJsonObjectBodyUserInterface();
        bodyJsonObject.Add("request", "findUserByName");
        bodyJsonObject.Add("params", jsonparams);

        WebRequest.RequestParams requestParams = GetRequestParams();
        requestParams.body = bodyJsonObject.ToString();

        GatewayRequestGenerator.GenerateRequest().SendRequest(requestParams, onComplete);
    } 
    
    /*---------------------------------------------------------------------------------------------------------------*/

    public class GenericResponseOptional
    {
        /// <summary>
        /// Read by ReportUsage and SetValue as their response type; ReportUsage counts only the
        /// exact value ok as success.
        /// </summary>
        public string result;
    }

    public class GenericResponse
    {
        /// <summary>
        /// Spelled rslt, so it binds only a JSON key of that spelling and never one named result.
        /// </summary>
        public string rslt;
    }
    
    /*
     Method Add user follow
     */

    public static void AddFollow<T, U>(int userID, string sessionID, int targetUserID, UnityAction<GateWayRequestStatus, T, U> onComplete = null) where U : Error, new()
    {
        // Overload without userToken. The overload that adds a trailing userToken string sends the
        // same addFollow request with that extra key.
        JObject parameterObject = new JObject();

        parameterObject.Add("userid", userID);
        parameterObject.Add("session", sessionID);
        parameterObject.Add("targetuserid", targetUserID);
        
        JArray jsonparams = new JArray();
        jsonparams.Add(parameterObject);
        
        JObject bodyJsonObject = GetJsonObjectBodyUserInterface();
        bodyJsonObject.Add("request", "addFollow");
        bodyJsonObject.Add("params", jsonparams);

        WebRequest.RequestParams requestParams = GetRequestParams();
        requestParams.body = bodyJsonObject.ToString();

        GatewayRequestGenerator.GenerateRequest().SendRequest(requestParams, onComplete);
    }
    
    /*
     Method remove user follow
     */
    
    
    public static void RemoveFollow<T, U>(int userID, string sessionID, int targetUserID, UnityAction<GateWayRequestStatus, T, U> onComplete = null) where U : Error, new()
    {
        // Overload without userToken. The userToken overload also sends targetUserID a second
        // time, under followuserid.
        JObject parameterObject = new JObject();

        parameterObject.Add("userid", userID);
        parameterObject.Add("session", sessionID);
        parameterObject.Add("targetuserid", targetUserID);
        
        JArray jsonparams = new JArray();
        jsonparams.Add(parameterObject);
        
        JObject bodyJsonObject = GetJsonObjectBodyUserInterface();
        bodyJsonObject.Add("request", "removeFollow");
        bodyJsonObject.Add("params", jsonparams);

        WebRequest.RequestParams requestParams = GetRequestParams();
        requestParams.body = bodyJsonObject.ToString();

        GatewayRequestGenerator.GenerateRequest().SendRequest(requestParams, onComplete);
    }
    
    /*---------------------------------------------------------------------------------------------------------------*/

    /*
     Method report usage
     */

    public static void ReportUsage(string session, long userID, Dictionary<string, object>[] events, Action<bool> complete)
    {
        // Sends reportUsage with each event dictionary converted to a JSON object in the order
        // given: two dictionaries give an events array of two objects. installid comes from
        // AppEnvironment.GetDeviceID, and userID is a long here, unlike the int used elsewhere.
        JObject parameterObject = new JObject();

        parameterObject.Add("userid", userID);
        parameterObject.Add("session", session);
        parameterObject.Add("appid", SystemConfigHolder.config.buildConfig.appID);
        parameterObject.Add("installid", AppEnvironment.GetDeviceID);

        JArray eventsArray = new JArray();

        // A null events array fails here; an empty one sends events: [].
        foreach (var dictionary in events)
        {
            eventsArray.Add(JToken.FromObject(dictionary));
        }
        
        parameterObject.Add("events",eventsArray);
        
        JArray jsonparams = new JArray();
        
        jsonparams.Add(parameterObject);
        JObject bodyJsonObject = GetJsonObjectBodySessionInterface();
        bodyJsonObject.Add("request", "reportUsage");
        bodyJsonObject.Add("params", jsonparams);

        WebRequest.RequestParams requestParams = GetRequestParams();
        requestParams.body = bodyJsonObject.ToString();

        // The callback gets true only when a response is present and its result is exactly ok. A
        // missing response, any other result or an error all give false, and status is never
        // checked. complete may be null, which ?.Invoke guards.
        GatewayRequestGenerator.GenerateRequest().SendRequest<GenericResponseOptional, Error>(requestParams, (status, response, error) =>
        {
            if(response!= null && response.result == "ok")
            {
                complete?.Invoke(true);
            }
            else
            {
                complete?.Invoke(false);
            }
        });
    }

    /*---------------------------------------------------------------------------------------------------------------*/

    /*
    * Method user detail
    */
    private static string[] UserManagerDetailOptionsArray = {
        "userrecord", 
        "userclips", 
        "userboosts", 
        "usersaves", 
        "followed", 
        "followers", 
        "activity", 
        "newactivity", 
        "usersubscriptions", 
        "usersubsclips", 
        "userrecentwatch", 
        "curates" 
    };
 
    public class UserDetailResponse
    {
        public UserDetail detail;
    }

    /// <summary>
    /// Every field is nullable or a reference type, so any section the JSON leaves out stays null
    /// and must be checked before use.
    /// </summary>
    public class UserDetail
    {
        public int? user;
        [JsonProperty("newactivity")] public int? newActivity;
        public IDictionary<string, User> users;
        public UserActivity[] activity;
        public int[] followers;
        public int? followerCount;
        /// <summary>
        /// The JSON key followed binds to following, while followingUsers and followingCount bind
        /// by their own names.
        /// </summary>
        [JsonProperty("followed")] public int[] following;
        public User[] followingUsers;
        public int? followingCount;
        public IDictionary<string, Clip> clips;
        public Clip[] boosts;
        [JsonProperty("clip_display_order")] public int?[] clipDisplayOrder;

        /// <summary>
        /// Leaves every field null.
        /// </summary>
        public UserDetail()
        {
            
        }

        /// <summary>
        /// Wraps a single User: user is set to its id, and users holds that User under the id's
        /// string form, so id 42 gives key "42". A null user returns early, leaving the object as
        /// empty as the parameterless constructor does.
        /// </summary>
        public UserDetail(User user)
        {
            if (user == null)
            {
                return;
            }

            this.user = user.id;
            users = new Dictionary<string, User>();
            users.Add(user.id.ToString(), user);
        }
        
    }
    
    /// <summary>
    /// Each member's integer value indexes UserManagerDetailOptionsArray, so the two orders must
    /// stay in step. For example, impact is 6 and selects activity, and shows is 11 and selects
    /// curates. A member added here without a matching string makes GetUserDetail throw
    /// IndexOutOfRangeException.
    /// </summary>
    public enum UserManagerDetailOptions
    {
        detail,
        clips,
        boosts,
        saves,
        watching,
        audience,
        impact,
        newImpactCount,
        subscriptions,
        subscriptionClips,
        recentlyPlayed,
        shows,
    }

    /*
     * User channel detail
     */
    
    public class UserChannelDetailResponse
    {
        /// <summary>
        /// users here is a single User, not a map as in UserDetail.
        /// </summary>
        public UserChannelDetail detail;
        public User users;
    }

    /// <summary>
    /// clip_display_order binds by its own field name, whereas UserDetail maps the same key onto
    /// clipDisplayOrder.
    /// </summary>
    public class UserChannelDetail
    {
        public int[] clip_display_order;
        public Dictionary<string,Clip> clips;
        public User users;
    }
    
    /// <summary>
    /// Sends userDetail for targetUserID and turns each requested option into a flag key set to 1:
    /// {detail, audience} adds userrecord: 1 and followers: 1. Options not requested are left out
    /// rather than sent as 0. The app ID key is appId here, while other methods use appid.
    /// </summary>
    public static void GetUserDetail<T, U>(int userID, string sessionID, int targetUserID, string userToken, UserManagerDetailOptions[] options, UnityAction<GateWayRequestStatus, T, U> onComplete = null) where U : Error, new()
    {
        JObject parameterObject = new JObject();

        parameterObject.Add("userid", userID);
        parameterObject.Add("session", sessionID);
        parameterObject.Add("targetuserid", targetUserID);
        parameterObject.Add("userToken", userToken);
        parameterObject.Add("appId", SystemConfigHolder.config.buildConfig.appID);

        foreach (var option in options)
        {
            // Casting the enum to int picks the request key. Passing the same option twice makes
            // JObject.Add throw on the duplicate key, and a null options array fails in the
            // foreach.
            parameterObject.Add(UserManagerDetailOptionsArray[(int) option], 1);
        }
      
        JArray jsonparams = new JArray();

        jsonparams.Add(parameterObject);
       
                
        JObject bodyJsonObject = GetJsonObjectBodyUserInterface();
        bodyJsonObject.Add("request", "userDetail");
        bodyJsonObject.Add("params", jsonparams);

        WebRequest.RequestParams requestParams = GetRequestParams();
        requestParams.body = bodyJsonObject.ToString();

        GatewayRequestGenerator.GenerateRequest().SendRequest(requestParams, onComplete);
    }
    
    /*---------------------------------------------------------------------------------------------------------------*/
    
    /*
     * Method Get recommended to follow
     */
    public class RecommendedUsersToFollowResponse
    {
        public RecommendedUserDatum[] recommended;
    }

    /// <summary>
    /// Both reelLink and reel_link, and both profileImg and profile_img, are declared, so whichever
    /// spelling the JSON uses fills its own field and the other stays null. followed is an int, not
    /// a bool.
    /// </summary>
    public class RecommendedUserDatum
    {
        public int id;
        public string name;
        public string username;
        public bool verified;
        public string reelLink;
        public string reel_link;
        public string avatar;
        public string profileImg;
        public string profile_img;
        public string description;
        public int userid;
        public float score;
        public int followed;
    }
    /// <summary>
    /// Sends getRecommendToFollow with user, session and token; no app ID is added.
    /// </summary>
    public static void GetRecommendedToFollow<T, U>(int userID, string sessionID, string userToken, UnityAction<GateWayRequestStatus, T, U> onComplete = null) where U : Error, new()
    {
        JObject parameterObject = new JObject();

        parameterObject.Add("userid", userID);
        parameterObject.Add("session", sessionID);
        parameterObject.Add("userToken", userToken);
      
        JArray jsonparams = new JArray();

        jsonparams.Add(parameterObject);
       
                
        JObject bodyJsonObject = GetJsonObjectBodyUserInterface();
        bodyJsonObject.Add("request", "getRecommendToFollow");
        bodyJsonObject.Add("params", jsonparams);

        WebRequest.RequestParams requestParams = GetRequestParams();
        requestParams.body = bodyJsonObject.ToString();

        GatewayRequestGenerator.GenerateRequest().SendRequest(requestParams, onComplete);
    }
    
    
    /*
     Method Add user follow
     */

    public static void AddFollow<T, U>(int userID, string sessionID, int targetUserID, string userToken, UnityAction<GateWayRequestStatus, T, U> onComplete = null) where U : Error, new()
    {
        // Same request as the AddFollow overload without a token, with userToken added.
        JObject parameterObject = new JObject();

        parameterObject.Add("userid", userID);
        parameterObject.Add("session", sessionID);
        parameterObject.Add("targetuserid", targetUserID);
        parameterObject.Add("userToken", userToken);

        JArray jsonparams = new JArray();
        jsonparams.Add(parameterObject);
        
        JObject bodyJsonObject = GetJsonObjectBodyUserInterface();
        bodyJsonObject.Add("request", "addFollow");
        bodyJsonObject.Add("params", jsonparams);

        WebRequest.RequestParams requestParams = GetRequestParams();
        requestParams.body = bodyJsonObject.ToString();

        GatewayRequestGenerator.GenerateRequest().SendRequest(requestParams, onComplete);
    }
    
    /*
     Method remove user follow
     */
    
    
    public static void RemoveFollow<T, U>(int userID, string sessionID, int targetUserID, string userToken, UnityAction<GateWayRequestStatus, T, U> onComplete = null) where U : Error, new()
    {
        JObject parameterObject = new JObject();

        parameterObject.Add("userid", userID);
        parameterObject.Add("session", sessionID);
        parameterObject.Add("targetuserid", targetUserID);
        // The target ID is sent twice, under targetuserid and followuserid, with the same value.
        parameterObject.Add("followuserid", targetUserID);
        parameterObject.Add("userToken", userToken);
        
        JArray jsonparams = new JArray();
        jsonparams.Add(parameterObject);
        
        JObject bodyJsonObject = GetJsonObjectBodyUserInterface();
        bodyJsonObject.Add("request", "removeFollow");
        bodyJsonObject.Add("params", jsonparams);

        WebRequest.RequestParams requestParams = GetRequestParams();
        requestParams.body = bodyJsonObject.ToString();

        GatewayRequestGenerator.GenerateRequest().SendRequest(requestParams, onComplete);
    }
    
    /*
     Method Set blocked
     */
    
    public static void SetBlocked<T, U>(int userID, string sessionID, int targetUserID, bool blocked, string userToken, UnityAction<GateWayRequestStatus, T, U> onComplete = null) where U : Error, new()
    {
        // blocked is sent as a JSON boolean, so one request name serves both blocking and
        // unblocking depending on its value.
        JObject parameterObject = new JObject();

        parameterObject.Add("userid", userID);
        parameterObject.Add("session", sessionID);
        parameterObject.Add("targetuserid", targetUserID);
        parameterObject.Add("blocked", blocked);
        parameterObject.Add("userToken", userToken);
        
        JArray jsonparams = new JArray();
        jsonparams.Add(parameterObject);
        
        JObject bodyJsonObject = GetJsonObjectBodyUserInterface();
        bodyJsonObject.Add("request", "setBlocked");
        bodyJsonObject.Add("params", jsonparams);

        WebRequest.RequestParams requestParams = GetRequestParams();
        requestParams.body = bodyJsonObject.ToString();

        GatewayRequestGenerator.GenerateRequest().SendRequest(requestParams, onComplete);
    }

    /*---------------------------------------------------------------------------------------------------------------*/

    /*
    * Method set value
    */

    
   
    public static void SetValue(string session, string key, object value, UnityAction<bool> onComplete)
    {
          // Sends setValue with the value stored under a caller-chosen key next to session; a key
          // of session makes JObject.Add throw. JToken.FromObject converts the value, so a number,
          // string, array or object is sent as its JSON form.
          JObject parameterObject = new JObject();

        parameterObject.Add("session", session);
        parameterObject.Add(key, JToken.FromObject(value));


        JArray jsonparams = new JArray();


        jsonparams.Add(parameterObject);


        JObject bodyJsonObject = GetJsonObjectBodySessionInterface();
        bodyJsonObject.Add("request", "setValue");
        bodyJsonObject.Add("params", jsonparams);

        WebRequest.RequestParams requestParams = GetRequestParams();
        requestParams.body = bodyJsonObject.ToString();

        GatewayRequestGenerator.GenerateRequest().SendRequest<GenericResponseOptional, Error>(requestParams, (status, response, error) =>
        {
            // Success depends only on a null error; the response content and status are ignored,
            // unlike ReportUsage, which checks result.
            onComplete?.Invoke(error == null);
        });
    }

    
    /*---------------------------------------------------------------------------------------------------------------*/

    /*
     * Search interface
     */
    public class SearchByNameResponse
    {
        public Clip[] clips;
        public Tunable[] shows;
        public Tunable[] publishers;
    }
    
    /// <summary>
    /// The only envelope here that targets FillerMicroService; only the SearchCatalogByName
    /// overload without a token uses it.
    /// </summary>
    private static JObject GetJsonObjectBodySearchInterface()
    {
        JObject body = new JObject();
        body.Add("service", "FillerMicroService");
        body.Add("interface", "SearchInterface");
        body.Add("signature", NetworkConnection.Signature);
        return body;
    }

    /// <summary>
    /// Each member is sent by its name through ToString, so podcastEpisode goes out as the string
    /// podcastEpisode, and renaming a member changes the value sent.
    /// </summary>
    public enum SearchTypes
    {
        clip,
        show,
        publisher,
        tag,
        podcast,
        podcastEpisode,
        user
    }
    
    /// <summary>
    /// Token overload. Its envelope comes from GetJsonObjectBodyUserInterface, so it targets
    /// ContextService's UserInterface. params holds the option object first and the search text
    /// second, as in [ {userid, userToken, appID, types}, "name" ]. Nothing is returned.
    /// </summary>
    public static void SearchCatalogByName<T, U>(int userID, string userToken, string searchName, SearchTypes[] types, UnityAction<GateWayRequestStatus, T, U> onComplete = null) where U : Error, new()
    {
        
       // Converts each SearchTypes member to its name, keeping input order, so {clip, user} gives
       // ["clip","user"]. A null types array fails at types.Length.
       string[] arrayTypes = new string[types.Length];
       int index = 0;
       foreach (var eachType in types)
       {
            arrayTypes.SetValue(eachType.ToString(), index);
            index++;
       }
       
       
        JObject parameterObject = new JObject();
        parameterObject.Add("userid", userID);
        parameterObject.Add("userToken", userToken);
        parameterObject.Add("appID", SystemConfigHolder.config.buildConfig.appID);
        parameterObject.Add("types", JToken.FromObject(arrayTypes));

        JArray jsonparams = new JArray();
        jsonparams.Add(parameterObject);
        jsonparams.Add(JToken.FromObject(searchName));

        JObject bodyJsonObject = GetJsonObjectBodyUserInterface();
        bodyJsonObject.Add("request", "searchCatalog");
        bodyJsonObject.Add("params", jsonparams);

        WebRequest.RequestParams requestParams = GetRequestParams();
        requestParams.body = bodyJsonObject.ToString();

        GatewayRequestGenerator.GenerateRequest().SendRequest(requestParams, onComplete);
    }
    
    
    /// <summary>
    /// Overload without a token. It sends searchCatalog to FillerMicroService's SearchInterface
    /// with the search text first and the option object second, as in [ "name", {types, userId} ],
    /// and returns the request. The ID key is userId here, not userid.
    /// </summary>
    public static IGateWayRequest SearchCatalogByName<T, U>(int userID, string searchName, SearchTypes[] types, UnityAction<GateWayRequestStatus, T, U> onComplete = null) where U : Error, new()
    {
        JArray jsonparams = new JArray();
        
        jsonparams.Add(JToken.FromObject(searchName));
        string[] arrayTypes = new string[types.Length];
        int index = 0;
        foreach (var eachType in types)
        {
            arrayTypes.SetValue(eachType.ToString(), index);
            index++;
        }


        // JToken.FromObject turns this Dictionary into a JSON object with these two keys: types as
        // a string array and userId as a number.
        Dictionary<string, object> paramObject = new Dictionary<string, object>();
        paramObject.Add("types", arrayTypes);
        paramObject.Add("userId",userID );
        
        jsonparams.Add(JToken.FromObject(paramObject));
        JObject bodyJsonObject = GetJsonObjectBodySearchInterface();
        bodyJsonObject.Add("request", "searchCatalog");
        bodyJsonObject.Add("params", jsonparams);

        WebRequest.RequestParams requestParams = GetRequestParams();
        requestParams.body = bodyJsonObject.ToString();

        IGateWayRequest request = GatewayRequestGenerator.GenerateRequest();
        request.SendRequest(requestParams, onComplete);
        return request;
    }
    
    /*
     * End here
     */
}
