// Stand-in for Unity's UnityEngine.Networking (UnityWebRequest over HttpClient, completing on the frame loop), for the .NET build.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using StandIn;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        internal const string kHttpVerbGET = "GET";
        static readonly HttpClient s_Client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        readonly Dictionary<string, string> m_Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        CancellationTokenSource m_Cancel;
        UnityWebRequestAsyncOperation m_Operation;
        bool m_Aborted;

        public string url { get; set; }
        public string method { get; set; } = kHttpVerbGET;
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public int timeout { get; set; }
        /// <summary>
        /// This is ignored in this stub, while in Unity it sets whether the upload uses chunked
        /// transfer encoding.
        /// </summary>
        public bool chunkedTransfer { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isDone { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError => responseCode >= 400;

        public UnityWebRequest() { }
        public UnityWebRequest(string url) { this.url = url; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        { this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler; }

        public void SetRequestHeader(string name, string value) => m_Headers[name] = value;
        public string GetRequestHeader(string name) => m_Headers.TryGetValue(name, out var v) ? v : null;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_Operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its request cannot be re-sent.");
            m_Operation = new UnityWebRequestAsyncOperation { webRequest = this };
            m_Cancel = new CancellationTokenSource();
            if (timeout > 0) m_Cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
            HttpRequestMessage message;
            try { message = BuildMessage(); }
            catch (Exception e) { Engine.Post(() => Complete(0, null, "Cannot resolve destination host: " + e.Message)); return m_Operation; }
            var token = m_Cancel.Token;
            Task.Run(async () =>
            {
                try
                {
                    using var response = await s_Client.SendAsync(message, token);
                    var body = await response.Content.ReadAsByteArrayAsync(token);
                    int code = (int)response.StatusCode;
                    string err = code >= 400 ? $"HTTP/1.1 {code} {response.ReasonPhrase}" : null;
                    Engine.Post(() => Complete(code, body, err));
                }
                catch (OperationCanceledException)
                {
                    Engine.Post(() => Complete(0, null, m_Aborted ? "Request aborted" : "Request timeout"));
                }
                catch (Exception e)
                {
                    Engine.Post(() => Complete(0, null, "Cannot connect to destination host"));
                    Plugins.Log($"[UnityWebRequest] {method} {url}: {e.GetBaseException().Message}");
                }
                finally { message.Dispose(); }
            });
            return m_Operation;
        }

        HttpRequestMessage BuildMessage()
        {
            // The URL goes through UrlMap before sending, so STANDIN_URL_MAP can redirect it,
            // while Unity sends to url unchanged.
            var message = new HttpRequestMessage(new HttpMethod(method ?? kHttpVerbGET), UrlMap.Rewrite(url));
            var body = uploadHandler?.data;
            if (body != null && body.Length > 0)
            {
                message.Content = new ByteArrayContent(body);
                message.Content.Headers.TryAddWithoutValidation("Content-Type",
                    GetRequestHeader("Content-Type") ?? uploadHandler.contentType ?? "application/octet-stream");
            }
            foreach (var h in m_Headers)
            {
                if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) continue;
                if (!message.Headers.TryAddWithoutValidation(h.Key, h.Value))
                    message.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
            }
            return message;
        }

        // Runs on the frame loop.
        void Complete(long code, byte[] body, string err)
        {
            if (isDone) return;
            responseCode = code;
            error = err;
            isNetworkError = code == 0;
            if (!isNetworkError) downloadHandler?.Receive(body ?? Array.Empty<byte>());
            isDone = true;
            m_Operation.Finish();
        }

        public void Abort()
        {
            if (isDone || m_Cancel == null) return;
            m_Aborted = true;
            m_Cancel.Cancel();
        }

        public void Dispose()
        {
            if (!isDone && m_Cancel != null) { m_Aborted = true; m_Cancel.Cancel(); }
            downloadHandler?.Dispose();
            uploadHandler?.Dispose();
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class DownloadHandler : IDisposable
    {
        byte[] m_Data;
        public byte[] data => m_Data;
        public string text => m_Data == null ? "" : Encoding.UTF8.GetString(m_Data);
        public bool isDone { get; private set; }

        internal void Receive(byte[] body) { m_Data = body; isDone = true; OnReceived(body); }
        internal virtual void OnReceived(byte[] body) { }
        public virtual void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        Texture2D m_Texture;
        public Texture2D texture => m_Texture;

        internal override void OnReceived(byte[] body)
        {
            m_Texture = new Texture2D(2, 2);
            m_Texture.LoadImage(body);
        }

        public static Texture2D GetContent(UnityWebRequest www)
        {
            if (!www.isDone) throw new InvalidOperationException("Cannot get content from an unfinished UnityWebRequest object");
            return (www.downloadHandler as DownloadHandlerTexture)?.texture;
        }
    }

    public class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
        public virtual void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) =>
            new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(), null);
    }
}
