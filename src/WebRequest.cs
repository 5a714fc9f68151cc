/*
 * Wraps UnityWebRequest to send one request to the gateway address plus a path. The callback
 * receives an OK or FAIL status, the response text, the HTTP code and the error text. Parameters,
 * the live UnityWebRequest and the callback are kept in fields, so an instance tracks one request
 * at a time. Completion and cancellation both dispose that request and clear the field.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

public class WebRequest
{
    public const int DEFAULT_REQUEST_TIMEOUT = 15;
    /// <summary>
    /// Timeout in seconds applied to every send. It is static, so changing it affects all
    /// instances.
    /// </summary>
    public static int REQUEST_TIMEOUT = 5;

    public struct RequestParams
    {
        public string method;
        public string body;
        public string path;
        public Dictionary<string, string> requestHeaders;
    }

    private UnityWebRequest m_unityWebRequest;
    private UnityAction<WebRequestStatus, string, long, string> m_action;
    private RequestParams m_requestParams;
    public const bool LogVerbose = false;

    public WebRequest()
    {
    }

    public WebRequest(string method, string path, Dictionary<string, string> requestHeaders, string body)
    {
        m_requestParams = new RequestParams();
        m_requestParams.method = method;
        m_requestParams.requestHeaders = requestHeaders;
        m_requestParams.body = body;
        m_requestParams.path = path;
    }

    public WebRequest(RequestParams param)
    {
        m_requestParams = param;
    }

    public void SendRequest(RequestParams requestParams, UnityAction<WebRequestStatus, string, long, string> onComplete = null)
    {
        m_requestParams = requestParams;
        SendRequest(onComplete);
    }

    public void SendRequest(UnityAction<WebRequestStatus, string, long, string> onComplete = null)
    {
        m_action = onComplete;
        // A null path leaves just the gateway address.
        m_unityWebRequest = new UnityWebRequest(NetworkConnection.GATEWAY + m_requestParams.path);
        m_unityWebRequest.method = m_requestParams.method;
        m_unityWebRequest.chunkedTransfer = true;

        m_unityWebRequest.timeout = REQUEST_TIMEOUT;
        // requestHeaders must be non-null, or the loop throws.
        foreach (KeyValuePair<string, string> header in m_requestParams.requestHeaders)
        {
            m_unityWebRequest.SetRequestHeader(header.Key, header.Value);
        }

        // A null body means no upload handler is attached.
        if (m_requestParams.body != null)
        {
            byte[] body = System.Text.Encoding.UTF8.GetBytes(m_requestParams.body);
            m_unityWebRequest.uploadHandler = new UploadHandlerRaw(body);
        }
        m_unityWebRequest.downloadHandler = new DownloadHandlerBuffer();
        m_unityWebRequest.SendWebRequest().completed += OnComplete;
    }

    public void CancelRequest()
    {
        m_unityWebRequest?.Abort();
        m_unityWebRequest?.Dispose();
        m_unityWebRequest = null;
    }

    private void OnComplete(AsyncOperation operation)
    {
        // A cleared field means the request was cancelled, so the callback is skipped.
        if (m_unityWebRequest == null)
        {
            return;
        }
        WebRequestStatus result;
        // Network and HTTP errors both count as FAIL. The body text is still passed on, so gateway
        // error JSON returned with, for example, a 403 reaches the caller.
        if (m_unityWebRequest.isNetworkError || m_unityWebRequest.isHttpError)
        {
            result = WebRequestStatus.FAIL;
        }
        else
        {
            result = WebRequestStatus.OK;
        }

        if (m_action != null)
        {
            // The callback runs before disposal, so the download text is read while it is still
            // available.
            m_action(result, m_unityWebRequest.downloadHandler.text, m_unityWebRequest.responseCode, m_unityWebRequest.error);
        }
        m_unityWebRequest?.Dispose();
        m_unityWebRequest = null;
    }
}
