// Stand-in for the service's backend: the /hello handshake and the RC4-encrypted signature it hands out.
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Backend;

public partial class Server
{
    public const string TokenKey = "<TOKEN_KEY>";   // the key the client decrypts the hello token with
    const int SignaturesKept = 8;

    readonly Dictionary<string, List<string>> m_Signatures = new();   // client (User-Agent) -> latest signatures

    public IReadOnlyList<string> Signatures { get { lock (m_Lock) return m_Signatures.Values.SelectMany(s => s).ToList(); } }

    bool IsKnownSignature(string signature) =>
        !string.IsNullOrEmpty(signature) && m_Signatures.Values.Any(list => list.Contains(signature));

    void Hello(HttpListenerContext ctx, string text)
    {
        JObject body;
        try { body = JObject.Parse(text); }
        catch (Exception) { Reply(ctx, 400, Fail("bad-request")); return; }

        if (Mode == "garbage")
        {
            Reply(ctx, 200, "text/html", Encoding.UTF8.GetBytes("<html><body>502 upstream hiccup</body></html>"));
            return;
        }
        if (Mode == "empty")
        {
            Reply(ctx, 200, new JObject { ["result"] = "OK" });
            return;
        }

        string signature = RandomHex(12);
        string client = ctx.Request.UserAgent ?? "";
        if (!m_Signatures.TryGetValue(client, out var list)) m_Signatures[client] = list = new List<string>();
        list.Add(signature);
        if (list.Count > SignaturesKept) list.RemoveAt(0);

        var appConfig = (JObject)Catalogue.AppConfig.DeepClone();
        appConfig.AddFirst(new JProperty("id", body["appId"]));
        var hello = Catalogue.Hello;
        var data = new JObject
        {
            ["version"] = body["version"],
            ["token"] = Convert.ToBase64String(Rc4(Encoding.UTF8.GetBytes(TokenKey), Encoding.UTF8.GetBytes(signature))),
            ["gateways"] = new JArray(),
            ["imageUpload"] = hello["imageUpload"],
            ["maintenanceScheduled"] = Mode == "maintenance" ? hello["maintenanceText"] : null,
            ["updateRequired"] = Mode == "update" ? hello["updateText"] : null,
            ["appConfig"] = appConfig,
            ["termsAndConditions"] = hello["termsAndConditions"],
            ["accountRecoveryWebViewURL"] = hello["accountRecoveryWebViewURL"],
        };
        Reply(ctx, 200, new JObject { ["result"] = "OK", ["data"] = data });
    }

    public static byte[] Rc4(byte[] key, byte[] data)
    {
        var s = new byte[256];
        for (int i = 0; i < 256; i++) s[i] = (byte)i;
        for (int i = 0, j = 0; i < 256; i++)
        {
            j = (j + s[i] + key[i % key.Length]) & 255;
            (s[i], s[j]) = (s[j], s[i]);
        }
        var output = new byte[data.Length];
        for (int n = 0, i = 0, j = 0; n < data.Length; n++)
        {
            i = (i + 1) & 255;
            j = (j + s[i]) & 255;
            (s[i], s[j]) = (s[j], s[i]);
            output[n] = (byte)(data[n] ^ s[(s[i] + s[j]) & 255]);
        }
        return output;
    }
}
