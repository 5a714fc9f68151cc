/*
 * Adds JSON parsing on top of WebRequest. SendJsonRequest forwards the status, HTTP code and error
 * text unchanged. In place of the raw text it passes a parsed JObject, or null when the body is
 * empty or fails the JSON check.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Events;

public class JsonWebRequest : WebRequest
{
    /// <summary>
    /// Gateway status of the latest round. Subclasses write it and outside code polls it; it keeps
    /// its value until the next send.
    /// </summary>
    public GateWayRequestStatus m_status;

    public JsonWebRequest() : base()
    {
    }

    public JsonWebRequest(WebRequest.RequestParams param) : base(param)
    {
    }

    public JsonWebRequest(string method, string path, Dictionary<string, string> requestHeaders, string body)
        : base(method, path, requestHeaders, body)
    {
    }

    public void SendJsonRequest(WebRequest.RequestParams parameters, UnityAction<WebRequestStatus, JObject, long, string> onComplete)
    {
        SendRequest(parameters, (WebRequestStatus requestStatus, string response, long responseCode, string error) =>
        {
            onComplete?.Invoke(
                requestStatus,
                response.IsNullOrEmpty() || !IsValidJson(response) ? null : JsonConvert.DeserializeObject<JObject>(response),
                responseCode,
                error
            );
        });
    }

    /// <summary>
    /// A quick bracket test comes first, then a full parse. Parse errors are logged and reported as
    /// false instead of being thrown.
    /// </summary>
    private static bool IsValidJson(string strInput)
    {
        strInput = strInput.Trim();
        if ((strInput.StartsWith("{") && strInput.EndsWith("}")) //For object
        || (strInput.StartsWith("[") && strInput.EndsWith("]"))) //For array
        {
            try
            {
                //For valid JSON
                JToken.Parse(strInput);
                return true;
            }
            catch (JsonReaderException jex)
            {
                //Exception in parsing json
                Debug.LogError("JsonWebRequest: " + jex.Message);
                return false;
            }
            catch (Exception ex)
            {
                //some other exception
                Debug.LogError("JsonWebRequest: " + ex);
                return false;
            }
        }
        else
        {
            return false;
        }
    }
}
