// Stand-in for the service's backend: an HTTP server on 127.0.0.1 answering hello, the gateway calls, media and uploads.
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Backend;

public partial class Server
{
    readonly object m_Lock = new();
    readonly HttpListener m_Listener = new();
    readonly Dictionary<string, Func<JArray, JToken>> m_Handlers;
    readonly List<Account> m_Users = new();
    readonly List<StreamSession> m_Sessions = new();
    readonly List<(int Follower, int Followed)> m_Follows = new();
    readonly List<(int Blocker, int Blocked)> m_Blocks = new();
    readonly List<JObject> m_UsageEvents = new();
    int m_RepeatedUsageEvents;
    readonly List<byte[]> m_Uploads = new();
    readonly List<Activity> m_Activities = new();
    readonly Dictionary<string, string> m_Codes = new();   // "+cc number" or e-mail address -> code
    int m_NextUserId = 100001;
    long m_Seq;

    public Catalogue Catalogue { get; }
    public int Port { get; }
    public string Mode { get; set; } = Environment.GetEnvironmentVariable("BACKEND_MODE") ?? "normal";
    public Action<string> Log { get; set; } = Console.WriteLine;

    public IReadOnlyList<Account> Users { get { lock (m_Lock) return m_Users.ToList(); } }
    public IReadOnlyList<StreamSession> Sessions { get { lock (m_Lock) return m_Sessions.ToList(); } }
    public IReadOnlyList<(int Follower, int Followed)> Follows { get { lock (m_Lock) return m_Follows.ToList(); } }
    public IReadOnlyList<(int Blocker, int Blocked)> Blocks { get { lock (m_Lock) return m_Blocks.ToList(); } }
    public IReadOnlyList<JObject> UsageEvents { get { lock (m_Lock) return m_UsageEvents.ToList(); } }
    public int RepeatedUsageEvents { get { lock (m_Lock) return m_RepeatedUsageEvents; } }
    public IReadOnlyList<byte[]> Uploads { get { lock (m_Lock) return m_Uploads.ToList(); } }
    public IReadOnlyDictionary<string, string> Codes { get { lock (m_Lock) return new Dictionary<string, string>(m_Codes); } }

    public Server(int port = 0, string cataloguePath = null)
    {
        Catalogue = new Catalogue(cataloguePath ?? Path.Combine(AppContext.BaseDirectory, "catalogue.json"));
        Port = port != 0 ? port : FreePort();
        m_Listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
        m_Handlers = new()
        {
            // ContextService / SessionInterface, TunableInterface
            ["newSession"] = NewSession, ["checkSession"] = CheckSession, ["fetchBranchClips"] = FetchBranchClips,
            ["fetchStreamClips"] = FetchStreamClips, ["changeBranch"] = ChangeBranch, ["reportUsage"] = ReportUsage,
            ["setValue"] = SetValue, ["getTunableConfig"] = GetTunableConfig,
            // ContextService / UserInterface, FillerMicroService / SearchInterface, CommService / SmsInterface
            ["userDetail"] = UserDetail, ["getRecommendToFollow"] = GetRecommendToFollow, ["addFollow"] = AddFollow,
            ["removeFollow"] = RemoveFollow, ["setBlocked"] = SetBlocked, ["searchCatalog"] = SearchCatalog,
            ["getSupportedCountries"] = _ => new JArray(Catalogue.Countries),
            // LoginService / LoginInterface
            ["getAnonUser"] = GetAnonUser, ["login"] = Login, ["loginByFacebook"] = LoginByFacebook,
            ["createUser"] = CreateUser, ["checkEmail"] = CheckEmail, ["usernameAvailable"] = UsernameAvailable,
            ["sendSMSCodeToUser"] = SendSmsCode, ["verifyCodeForUser"] = VerifyCodeForUser,
            ["sendVerificationEmail"] = SendVerificationEmail, ["verifyCurrentPassword"] = VerifyCurrentPassword,
            ["updateUserPassword"] = UpdateUserPassword, ["updateUserProfile"] = UpdateUserProfile,
            ["verifyUserToken"] = VerifyUserToken,
        };
        Seed();
    }

    public void Start()
    {
        m_Listener.Start();
        Task.Run(Loop);
    }

    public void Stop()
    {
        if (m_Listener.IsListening) m_Listener.Stop();
        m_Listener.Close();
    }

    static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    async Task Loop()
    {
        while (m_Listener.IsListening)
        {
            HttpListenerContext ctx;
            try { ctx = await m_Listener.GetContextAsync(); }
            catch { break; }
            try { Handle(ctx); }
            catch (Exception e) { Log?.Invoke($"[backend] {e.GetType().Name}: {e.Message}"); }
            finally { try { ctx.Response.Close(); } catch { } }
        }
    }

    void Handle(HttpListenerContext ctx)
    {
        var req = ctx.Request;
        string path = req.Url.AbsolutePath;
        if (Mode == "banned")
        {
            Reply(ctx, 403, Fail("banned"));
            return;
        }
        using var ms = new MemoryStream();
        req.InputStream.CopyTo(ms);
        byte[] body = ms.ToArray();
        lock (m_Lock)
        {
            if (req.HttpMethod == "GET" && path.StartsWith("/media/")) Media(ctx, path.Substring("/media/".Length));
            else if (req.HttpMethod == "POST" && path.StartsWith("/upload")) Upload(ctx, body);
            else if (req.HttpMethod == "POST" && path == "/hello") Hello(ctx, Encoding.UTF8.GetString(body));
            else if (req.HttpMethod == "POST" && path == "/") Call(ctx, Encoding.UTF8.GetString(body));
            else Reply(ctx, 404, Fail("not-found"));
        }
    }

    void Call(HttpListenerContext ctx, string text)
    {
        JObject body;
        try { body = JObject.Parse(text); }
        catch (JsonException) { Reply(ctx, 400, Fail("bad-request")); return; }

        if (!IsKnownSignature((string)body["signature"]))
        {
            Reply(ctx, 500, Fail("invalid-signature"));
            return;
        }
        string request = (string)body["request"];
        if (request == null || !m_Handlers.TryGetValue(request, out var handler))
        {
            Reply(ctx, 200, Fail("unknown-request"));
            return;
        }
        try
        {
            var data = handler(body["params"] as JArray ?? new JArray());
            Reply(ctx, 200, new JObject { ["result"] = "OK", ["data"] = data });
        }
        catch (FailException f) { Reply(ctx, 200, Fail(f.Code)); }
        catch (Exception e)
        {
            Log?.Invoke($"[backend] {request}: {e.Message}");
            Reply(ctx, 200, Fail("bad-request"));
        }
    }

    static JObject Fail(string code) => new() { ["result"] = "FAIL", ["error"] = code };

    static void Reply(HttpListenerContext ctx, int status, JToken json) =>
        Reply(ctx, status, "application/json", Encoding.UTF8.GetBytes(json.ToString(Formatting.None)));

    static void Reply(HttpListenerContext ctx, int status, string contentType, byte[] bytes)
    {
        ctx.Response.StatusCode = status;
        ctx.Response.ContentType = contentType;
        ctx.Response.ContentLength64 = bytes.Length;
        ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
    }

    // ---- helpers shared by the handlers ----

    static JObject P0(JArray a) => a.Count > 0 && a[0] is JObject o ? o : throw new FailException("bad-request");
    static string Str(JArray a, int i) => a.Count > i && a[i].Type != JTokenType.Null ? a[i].ToString() : null;
    static int? NonZero(JToken t) => (int?)t is int v && v != 0 ? v : null;
    static string RandomHex(int bytes) => Convert.ToHexString(RandomNumberGenerator.GetBytes(bytes)).ToLowerInvariant();
    static string SixDigits() => RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6");

    Account UserById(int? id) => m_Users.FirstOrDefault(u => u.Id == id);
    Account UserByToken(string token) => token == null ? null : m_Users.FirstOrDefault(u => u.Token == token);
    Account UserByName(string name) => m_Users.FirstOrDefault(u => u.Username != null && string.Equals(u.Username, name, StringComparison.OrdinalIgnoreCase));
    bool IsFollowing(int a, int b) => m_Follows.Contains((a, b));
    bool BlockedEitherWay(int a, int b) => m_Blocks.Contains((a, b)) || m_Blocks.Contains((b, a));

    void Seed()
    {
        foreach (var u in Catalogue.Users)
        {
            var a = new Account
            {
                Id = (int)u["id"], Username = (string)u["username"], Name = (string)u["name"], Password = (string)u["password"],
                Email = (string)u["email"], EmailValidated = u["email"] != null, Description = (string)u["description"],
                Country = (string)u["country"], CountryCode = (string)u["countryCode"], PhoneNumber = (string)u["phoneNumber"],
                PhoneNumberValidated = u["phoneNumber"] != null, FacebookUserId = (string)u["facebookUserId"],
                Verified = (bool?)u["verified"] ?? false, Banned = (bool?)u["banned"] ?? false, Token = "t-" + RandomHex(16),
            };
            a.Avatar = (string)u["avatar"] ?? $"https://media.backend.example/avatars/{a.Id}.png";
            m_Users.Add(a);
        }
        foreach (var c in Catalogue.Clips.Where(c => c["creator"] != null))
            m_Activities.Add(new Activity(int.Parse((string)c["creator"]), "created", (string)c["id"], ++m_Seq));
        foreach (var u in Catalogue.Users)
        {
            int id = (int)u["id"];
            foreach (var f in u["following"]?.Values<int>() ?? Enumerable.Empty<int>()) m_Follows.Add((id, f));
            foreach (var c in u["likes"]?.Values<string>() ?? Enumerable.Empty<string>()) Like(UserById(id), c);
        }
    }
}
