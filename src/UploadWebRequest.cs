/*
 * Uploads bytes to the image-upload address taken from the hello reply. It wraps them as a base64
 * data URL inside a single-part multipart form body and posts it with UnityWebRequest. One
 * callback then receives either the parsed URLs or an error.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

public class UploadWebRequest
{
    public class UploadURL
    {
        public string compressedUrl;
        public string url;
    }

    public void SendRequest(byte[] data, string contentType,
        UnityAction<UploadURL, Error> onComplete = null)
    {
        var base64 = System.Convert.ToBase64String(data);

        // The form part carries the data URL as text, not the raw bytes. For example, image/png
        // data becomes "data:image/png;base64," followed by the encoded bytes.
        var dataURL = $"data:{contentType};base64,{base64}";
        // The boundary is derived from the device ID, so it is the same for every upload from one
        // device.
        var boundary = $"Boundary-{AppEnvironment.GetDeviceID}";

        Dictionary<string, string> headers = new Dictionary<string, string>
        {
            { "Content-Type", $"multipart/form-data; boundary={boundary}" },
            { "X-Uploader", "Bebop" }
        };

        string body = $"--{boundary}\r\n" +
                      $"Content-Disposition: form-data; name=\"file\"; filename=\"file\"\r\n" +
                      $"Content-Type: {contentType}\r\n\r\n" +
                      $"{dataURL}\r\n--{boundary}--";

        var requestParams = new WebRequest.RequestParams
        {
            method = "POST",
            path = "",
            requestHeaders = headers,
            body = body
        };

        // Sent directly to imageUploadURL, not through the gateway; requestParams only groups the
        // method, headers and body.
        var unityWebRequest = new UnityWebRequest(NetworkConnection.Instance.imageUploadURL)
        {
            method = requestParams.method
        };
        foreach (var h in requestParams.requestHeaders)
        {
            unityWebRequest.SetRequestHeader(h.Key, h.Value);
        }

        var bodyRaw = System.Text.Encoding.UTF8.GetBytes(requestParams.body);
        unityWebRequest.uploadHandler = new UploadHandlerRaw(bodyRaw);
        unityWebRequest.downloadHandler = new DownloadHandlerBuffer();

        unityWebRequest.SendWebRequest().completed += @async =>
        {
            Error error = null;
            UploadURL uploadResp = null;
            // Network and HTTP errors alike produce an Error built from the request's error text,
            // with a null upload result.
            if (unityWebRequest.isNetworkError || unityWebRequest.isHttpError)
            {
                error = new Error(unityWebRequest.error);
            }
            else
            {
                Debug.Log("Response : " + unityWebRequest.downloadHandler.text);
                // A successful reply with an empty body yields (null, null).
                if (!string.IsNullOrEmpty(unityWebRequest.downloadHandler.text))
                {
                    uploadResp = JsonConvert.DeserializeObject<UploadURL>(unityWebRequest.downloadHandler.text);
                }
            }

            // The request is disposed right after the callback returns.
            onComplete?.Invoke(uploadResp, error);
            unityWebRequest.Dispose();
        };
    }
}
