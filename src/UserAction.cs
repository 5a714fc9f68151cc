/*
 * Describes an action a clip offers: a type, a target URL, success, condition and failure URLs, a
 * title and an image, with snake_case JSON keys for several of them.
 */
using UnityEngine;
using Newtonsoft.Json;

public class UserAction {

    /// <summary>
    /// Promotion button type (deals with provider stuff)
    /// </summary>
    public string type;

    public string url;

    [JsonProperty("success_url")]
    public string successURL;
    
    [JsonProperty("condition_url")]
    public string conditionURL;

    [JsonProperty("failure_url")]
    public string failureURL;

    public string title;

    [JsonProperty("image")]
    public string imageURL;

    /// <summary>
    /// Every string other than type starts empty rather than null.
    /// </summary>
    public UserAction(string type)
    {
        this.type = type;

        url = "";
        successURL = "";
        conditionURL = "";
        failureURL = "";
        title = "";
        imageURL = "";
    }

    /// <summary>
    /// True only when url is both non-null and non-empty.
    /// </summary>
    public bool canBeTriggered { get { return !string.IsNullOrEmpty(url); } }
}
