/*
 * Keeps the app's link to the backend. Awake builds the shared default headers, creates one hello
 * request and starts a loop that resends it indefinitely. Each successful hello reply updates the
 * static signature used by other requests, along with the URLs and the app config. The first
 * success and every failure are reported through OnReady. Other classes read GATEWAY,
 * DefaultRequestHeaders and Signature statically, so they rely on this singleton having run Awake.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class NetworkConnection : Singleton<NetworkConnection>
{
    private static string staging = "https://api.backend.example";
    private static string production = "https://api.backend.example";

    /// <summary>
    /// A stored SERVER preference of 0, or no stored value, selects the staging address; any other
    /// value selects production.
    /// </summary>
    public static string GATEWAY
    {
        get
        {
            if (PlayerPrefs.GetInt("SERVER", 0)==0)
            {
                return staging;
            }
            else
            {
                return production;
            }
        }
    }

    private const string decryptTokenKey = "<TOKEN_KEY>";

    private static Dictionary<string, string> m_defaultRequestHeaders;

    public static Dictionary<string, string> DefaultRequestHeaders
    {
        get { return m_defaultRequestHeaders; }
    }

    private static string m_signature = "";
    public static string Signature
    {
        get { return m_signature;  }
    }

    public bool IsReady => m_helloResponse != null;

    public string imageUploadURL = "";
    public string termsAndConditionURL = "";
    public string accountRecoveryURL = "";

    public UnityAction<AppCfg> OnReady;
    public NetworkConnectionState state = NetworkConnectionState.unreachable;
    public AppCfg appConfig { get; private set; }
    private HelloWebRequest.HelloResponse m_helloResponse;
    private HelloWebRequest m_helloWebRequest;
    /// <summary>
    /// The inspector value sets the wait between rounds until the first successful reply overwrites
    /// it.
    /// </summary>
    [Space] [SerializeField] private int m_HelloRequestTimeIntervalSec;

    private void Awake()
    {
        Debug.Log("Default gateway : " + GATEWAY);
        Debug.Log("User Agent : " + AppEnvironment.UserAgent);

        m_defaultRequestHeaders = new Dictionary<string, string>();
        m_defaultRequestHeaders.Add("User-Agent", AppEnvironment.UserAgent);
        m_defaultRequestHeaders.Add("Content-Type", "application/json");
        // Must come after the header setup, because HelloWebRequest captures DefaultRequestHeaders
        // in its constructor.
        m_helloWebRequest = new HelloWebRequest();
        StartCoroutine(SendHelloCoroutine());
    }

    private void SendHelloRequest()
    {
        m_helloWebRequest.SendRequest(OnHelloRequestComplete, OnHelloRequestFail);
    }

    private void OnHelloRequestFail()
    {
        OnReady?.Invoke(null);
    }

    private void OnHelloRequestComplete(HelloWebRequest.HelloResponse helloResponse)
    {
        if (helloResponse != null)
        {
            // The signature is refreshed on every successful reply, not only the first.
            m_signature = DecryptToken(helloResponse.token);
        }

        // OnReady fires with the config only on the first success; later successes update state
        // silently. Failures fire OnReady(null) every time.
        if (m_helloResponse == null && helloResponse != null)
        {
            OnReady?.Invoke(helloResponse.appConfig);
        }

        if (helloResponse == null)
        {
            return;
        }

        m_helloResponse = helloResponse;
        imageUploadURL = "https://" + helloResponse.imageUpload;
        accountRecoveryURL = "https://" + helloResponse.accountRecoveryWebViewURL;
        termsAndConditionURL = helloResponse.termsAndConditions;
        appConfig = helloResponse.appConfig;
        m_HelloRequestTimeIntervalSec = 180;
    }

    private IEnumerator SendHelloCoroutine()
    {
        while (true)
        {
            SendHelloRequest();
            // Waits frame by frame until HelloWebRequest.OnComplete replaces the None status.
            while (m_helloWebRequest.m_status == GateWayRequestStatus.None)
            {
                yield return null;
            }
            // UNKNOWN comes from a transport failure or an unrecognised result, and the loop
            // retries on the next frame. OK, FAIL and FAIL_RETRY wait the full interval.
            if (m_helloWebRequest.m_status == GateWayRequestStatus.UNKNOWN)
            {
                yield return null;
                continue;
            }
            yield return new WaitForSeconds(m_HelloRequestTimeIntervalSec);
        }
    }

    /// <summary>
    /// Base64-decodes the token, applies RC4 with the UTF-8 bytes of the key and reads the output
    /// as UTF-8. RC4 is symmetric, so the Encrypt routine also decrypts.
    /// </summary>
    private string DecryptToken(string token)
    {
        var tokenBytes = System.Convert.FromBase64String(token);
        var key = System.Text.Encoding.UTF8.GetBytes(decryptTokenKey);
        var decrypted = RC4.Encrypt(key, tokenBytes);
        var decryptedText = System.Text.Encoding.UTF8.GetString(decrypted);
        return decryptedText;
    }
}
