/*
 * Asks the gateway for the list of supported countries and hands the decoded string array to the
 * caller. GetTreeBody supplies the service, interface and signature fields, and GetRequestParams
 * supplies the method and the default headers. The signature is read from NetworkConnection when
 * the body is built, so each call sends whatever signature is current at that moment.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Events;

public class CommService 
{
    public static void GetSupportedCountries(UnityAction<string[], Error> onCompletion)
    {
        JObject body = GetTreeBody();
        body.Add("request", "getSupportedCountries");
        body.Add("params", new JArray());

        Debug.LogFormat("CommService {0} : {1}", new object[]
        {
            "getSupportedCountries", body.ToString()
        });
        
        // Path is left unset, so WebRequest posts to the bare gateway address, because
        // concatenating null adds nothing.
        var requestParamas = GetRequestParams();
        requestParamas.body = body.ToString();
        
        GatewayRequestGenerator.GenerateRequest().SendRequest<string[], Error>(requestParamas, (status, response, error) =>
        {
            // An error whose RawError is empty is dropped. For example, a FAIL result with no
            // "error" field reaches the caller as (default response, null).
            if (error == null || string.IsNullOrEmpty(error.RawError))
            {
                onCompletion(response, null);
            }
            else
            {
                onCompletion(response, error);
            }
        });
        
       
    }

    private static WebRequest.RequestParams GetRequestParams()
    {
        return new WebRequest.RequestParams
        {
            method = "POST",
            requestHeaders = NetworkConnection.DefaultRequestHeaders
        };
    }

    private static JObject GetTreeBody()
    {
        JObject body = new JObject();
        body.Add("service", "CommService");
        body.Add("interface", "SmsInterface");
        body.Add("signature", NetworkConnection.Signature);
        return body;
    }
}
