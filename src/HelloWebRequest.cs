/*
 * Sends the fixed "/hello" request and turns the reply into a connection state on
 * NetworkConnection, then calls either the success or the failure callback. The request parameters
 * are built once in the constructor and reused on every send. SendRequest resets the inherited
 * m_status to None, and OnComplete writes the final status, which lets a poller wait for the round
 * to finish.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Events;

public class HelloWebRequest : GatewayWebRequest
{
    private UnityAction<HelloResponse> m_actionOnComplete;
    private UnityAction m_actionOnFail;
    private WebRequest.RequestParams m_requestParams;

    /// <summary>
    /// The headers dictionary is read from NetworkConnection when this object is constructed, so it
    /// must already exist by then.
    /// </summary>
    public HelloWebRequest()
    {
        JObject body = new JObject();
        body.Add("version", "2");
        body.Add("appId", SystemConfigHolder.config.buildConfig.appID);

        m_requestParams = new WebRequest.RequestParams
        {
            body = body.ToString(),
            method = "POST",
            requestHeaders = NetworkConnection.DefaultRequestHeaders,
            path = "/hello"
        };
    }

    public void SendRequest(UnityAction<HelloResponse> onComplete = null, UnityAction onFail = null)
    {
        // Reset first so that a poller sees None until this round finishes.
        m_status = GateWayRequestStatus.None;
        m_actionOnComplete = onComplete;
        m_actionOnFail = onFail;
        SendRequest<HelloResponse, Error>(m_requestParams, OnComplete);
    }

    private void OnComplete(GateWayRequestStatus status, HelloResponse response, Error error)
    {
        // The status is recorded before any callback runs.
        m_status = status;

        if (status != GateWayRequestStatus.OK)
        {
            // error is non-null here because the base class builds one for every non-OK status.
            Debug.LogError($"Status: {status}\nError: {error.RawError}\nErrorCode: {error.networkError}");
            if (error.networkError == CTVNetworkError.banned)
            {
                NetworkConnection.Instance.state = NetworkConnectionState.banned;
            }
            m_actionOnFail?.Invoke();
        }
        else if (!string.IsNullOrEmpty(response?.maintenanceScheduled))
        {
            NetworkConnection.Instance.state = NetworkConnectionState.downForMaintenance;
            m_actionOnFail?.Invoke();
        }
        else if (!string.IsNullOrEmpty(response?.updateRequired))
        {
            NetworkConnection.Instance.state = NetworkConnectionState.updateRequired;
            m_actionOnFail?.Invoke();
        }
        else
        {
            NetworkConnection.Instance.state = NetworkConnectionState.healthy;
            m_actionOnComplete?.Invoke(response);
        }
    }

    public class HelloResponse
    {
        public string version;
        public string token;
        public string[] gateways;
        public string imageUpload;
        public string maintenanceScheduled;
        public string updateRequired;
        public AppCfg appConfig;
        public string termsAndConditions;
        public string accountRecoveryWebViewURL;
    }
}
