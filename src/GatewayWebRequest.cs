/*
 * Turns the gateway's JSON envelope into typed results. Each SendRequest hands its parameters to a
 * new inner JsonWebRequest, and the callback first classifies the reply with GetStatus. It then
 * either deserializes the "data" field or builds an error object with GetError, and in the generic
 * form also with ParseStatusCode. m_Description keeps the body of the last send, and
 * m_JsonWebRequest keeps the request that CancelRequest aborts.
 */
using System.Collections.Generic;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.Events;

public class GatewayWebRequest : JsonWebRequest, IGateWayRequest
{
    public string Description => m_Description;

    private string m_Description;
    private JsonWebRequest m_JsonWebRequest;

    public void UsedOnlyForAOTCodeGeneration()
    {
        List<int?> intList = new List<int?>();
        JsonConvert.DeserializeObject<List<int?>>("");
    }

    public void SendRequest<T, U>(WebRequest.RequestParams parameters, UnityAction<GateWayRequestStatus, T, U> onComplete)
        where U : Error, new()
    {
        m_Description = parameters.body;
        m_JsonWebRequest = new JsonWebRequest();
        m_JsonWebRequest.SendJsonRequest(
            parameters,
            (WebRequestStatus requestStatus, JObject jObject, long responseCode, string error) =>
            {
                GateWayRequestStatus status = GetStatus(requestStatus, jObject);

                T response = default(T);
                U _error = default(U);
                // GetStatus returns OK only when jObject is non-null, so indexing it here cannot
                // hit a null object.
                if (status == GateWayRequestStatus.OK)
                {
                    // The "data" token is written back to text and parsed into T. For
                    // {"result":"OK","data":["US","GB"]} with T = string[], the caller gets a
                    // two-element array.
                    response = JsonConvert.DeserializeObject<T>(jObject["data"]?.ToString() ?? "");
                }
                else
                {
                    // On any non-OK status the response stays default. The error carries a
                    // category taken from the HTTP code, plus the message from GetError.
                    // IsHTTPError is set when the transport reported an error string.
                    CTVNetworkError network = ParseStatusCode(responseCode);
                    _error = new U
                    {
                        RawError = GetError(jObject, error),
                        IsHTTPError = !error.IsNullOrEmpty(),
                        networkError = network
                    };
                }
                // On OK the error is null; on any other status the response is default.
                onComplete?.Invoke(status, response, _error);
            }
        );
    }

    /// <summary>
    /// Variant for calls whose payload is a boolean; its error gets no HTTP-code category.
    /// </summary>
    public void SendRequest<T>(WebRequest.RequestParams parameters, UnityAction<GateWayRequestStatus, bool, T> onComplete)
        where T : Error, new()
    {
        m_Description = parameters.body;
        m_JsonWebRequest = new JsonWebRequest();
        m_JsonWebRequest.SendJsonRequest(
            parameters,
            (WebRequestStatus requestStatus, JObject jObject, long responseCode, string error) =>
            {
                GateWayRequestStatus status = GetStatus(requestStatus, jObject);
                
                T _error = default(T);
                bool response = false;
                if (status == GateWayRequestStatus.OK)
                {
                    // The flag may sit directly in "data" or one level down in "data.data". For
                    // {"data":{"data":true}}, the first parse fails because the token prints as an
                    // object, and the second succeeds. If both fail, response stays false.
                    if (!bool.TryParse(jObject["data"]?.ToString(), out response))
                    {
                        bool.TryParse((jObject["data"] as JObject)?["data"]?.ToString(), out response);
                    }
                }
                else
                {
                    
                    _error = new T
                    {
                        RawError = GetError(jObject, error),
                        IsHTTPError = !error.IsNullOrEmpty()
                    };
                }
                onComplete?.Invoke(status, response, _error);
            }
        );
    }
    
    /// <summary>
    /// Aborts the in-flight inner request and drops it. WebRequest.OnComplete ignores a completion
    /// once its request field has been cleared.
    /// </summary>
    public void CancelRequest()
    {
        m_JsonWebRequest.CancelRequest();
        m_JsonWebRequest = null;
    }

    /// <summary>
    /// A failed transport, or a body without "result", gives UNKNOWN. A successful transport with
    /// no parsable JSON body gives FAIL. "OK", "FAIL" and "FAIL-RETRY" map to their values, and any
    /// other string gives UNKNOWN.
    /// </summary>
    private GateWayRequestStatus GetStatus(WebRequestStatus status, JObject jObject)
    {
        if (status == WebRequestStatus.OK)
        {
            if (jObject == null)
            {
                return GateWayRequestStatus.FAIL;
            }
            else if (jObject["result"] != null)
            {
                switch (jObject["result"].ToObject<string>())
                {
                    case "OK":
                        return GateWayRequestStatus.OK;
                    case "FAIL":
                        return GateWayRequestStatus.FAIL;
                    case "FAIL-RETRY":
                        return GateWayRequestStatus.FAIL_RETRY;
                    default:
                        return GateWayRequestStatus.UNKNOWN;
                }
            }
        }
        return GateWayRequestStatus.UNKNOWN;
    }

    /// <summary>
    /// 420, 408 and 503 all become backoffError, and every code not listed becomes unknownError.
    /// </summary>
    private CTVNetworkError ParseStatusCode(long code)
    {
        switch (code)
        {
            case (long) HttpStatusCode.OK:
                return CTVNetworkError.none;
            case (long) HttpStatusCode.Forbidden:
                return CTVNetworkError.banned;
            case 420:
            case (long) HttpStatusCode.RequestTimeout:
            case (long) HttpStatusCode.ServiceUnavailable:
                return CTVNetworkError.backoffError;
            case (long) HttpStatusCode.InternalServerError:
                return CTVNetworkError.invalidSignatureError;
            case (long) HttpStatusCode.RequestEntityTooLarge:
                return CTVNetworkError.requestTooLarge;
            default:
                return CTVNetworkError.unknownError;
        }
    }

    /// <summary>
    /// Returns the transport error text when there is no JSON body, the "error" field when it is
    /// present, and otherwise an empty string. For example, {"result":"FAIL","error":"x"} yields
    /// "x".
    /// </summary>
    private string GetError(JObject jObject, string error)
    {
        if (jObject == null)
        {
            return error;
        }
        else if (jObject["error"] != null)
        {
            return jObject["error"].ToString();
        }
        return "";
    }
}
