// Stand-in for the service's backend: sessions, channels (tunables) and the clip stream of each session.
using Newtonsoft.Json.Linq;

namespace Backend;

public partial class Server
{
    const int ClipsPerAnswer = 4;
    static readonly string[] NewSessionKeys =
        { "appid", "build", "version", "devicesystemname", "deviceModel", "devicename", "userid", "installid",
          "deviceToken", "pivot_clips", "pivot_clip_metadata_needed", "new_branch" };

    StreamSession SessionOf(JObject p) =>
        m_Sessions.FirstOrDefault(s => s.Id == (string)p["session"]) ?? throw new FailException("sessionExpired");

    JToken NewSession(JArray a)
    {
        var p = P0(a);
        var s = new StreamSession
        {
            Id = "s-" + RandomHex(10), UserId = (int?)p["userid"] ?? 0,
            InstallId = (string)p["installid"], DeviceToken = (string)p["deviceToken"],
        };
        foreach (var prop in p.Properties().Where(x => !NewSessionKeys.Contains(x.Name))) s.Values[prop.Name] = prop.Value;
        string branch = (string)p["new_branch"];
        if (branch == null || BranchClips(branch, s) == null) branch = (string)Catalogue.Channels[0]["branchId"];
        s.Branch = branch;
        m_Sessions.Add(s);
        return new JObject
        {
            ["session"] = s.Id,
            ["current_tunable"] = TunableFor(branch, s.UserId),
            ["clips"] = ClipArray(WithPivots(p, s, FirstClips(s, branch)), s.UserId),
            ["mood_clips"] = new JObject(),
        };
    }

    JToken CheckSession(JArray a)
    {
        SessionOf(P0(a));
        return new JObject { ["rslt"] = "ok" };
    }

    JToken FetchBranchClips(JArray a)
    {
        var p = P0(a);
        var s = SessionOf(p);
        var moods = new JObject();
        foreach (var branch in p["branches"]?.Values<string>() ?? Enumerable.Empty<string>())
            moods[branch] = ClipArray(BranchClips(branch, s) == null ? new List<JObject>() : FirstClips(s, branch), s.UserId);
        return new JObject { ["current_tunable"] = TunableFor(s.Branch, s.UserId), ["mood_clips"] = moods };
    }

    JToken FetchStreamClips(JArray a)
    {
        var p = P0(a);
        var s = SessionOf(p);
        string branch = (string)p["new_branch"] ?? s.Branch;
        if (BranchClips(branch, s) == null) branch = NextChannel(null);
        var pivots = Pivots(p, s);
        var clips = NextClips(s, branch);
        if (clips.Count == 0 && pivots.Count == 0)
        {
            // the branch has run out: carry on in the next channel
            branch = NextChannel(branch);
            clips = FirstClips(s, branch);
        }
        s.Branch = branch;
        return new JObject
        {
            ["current_tunable"] = TunableFor(branch, s.UserId),
            ["clips"] = ClipArray(WithPivots(p, s, clips), s.UserId),
        };
    }

    JToken ChangeBranch(JArray a)
    {
        var p = P0(a);
        var s = SessionOf(p);
        string branch = (string)p["new_branch"];
        if (branch == null || BranchClips(branch, s) == null) throw new FailException("unknown-branch");
        s.Branch = branch;
        return new JObject
        {
            ["current_tunable"] = TunableFor(branch, s.UserId),
            ["clips"] = ClipArray(WithPivots(p, s, FirstClips(s, branch)), s.UserId),
        };
    }

    JToken SetValue(JArray a)
    {
        var p = P0(a);
        var s = SessionOf(p);
        foreach (var prop in p.Properties().Where(x => x.Name != "session"))
        {
            if (prop.Name == "allowexplicit") s.AllowExplicit = (bool)prop.Value;
            else if (prop.Name == "deviceToken") s.DeviceToken = (string)prop.Value;
            else s.Values[prop.Name] = prop.Value;
        }
        return new JObject { ["result"] = "ok" };
    }

    JToken GetTunableConfig(JArray a)
    {
        int user = (int?)P0(a)["userid"] ?? 0;
        var subscribed = m_Follows.Where(f => f.Follower == user).Select(f => UserById(f.Followed))
            .Where(u => u != null && u.IsRegistered && !BlockedEitherWay(user, u.Id)).Select(u => UserTunable(u, user));
        return new JObject
        {
            ["moods"] = new JArray(Catalogue.Channels.Select(c => c.DeepClone())),
            ["subscribed"] = new JArray(subscribed),
            ["others"] = new JArray(Catalogue.Publishers.Where(x => x["tunable"] != null).Select(x => x["tunable"].DeepClone())),
        };
    }

    // ---- branches ----

    /// The clips of a branch (channel "#…", publisher channel, or user "@username"), or null for an unknown branch.
    List<JObject> BranchClips(string branch, StreamSession s)
    {
        IEnumerable<JObject> clips;
        if (branch == null) return null;
        if (Catalogue.Channel(branch) != null)
            clips = Catalogue.Clips.Where(c => (string)c["branchID"] == branch);
        else if (Catalogue.PublisherOfBranch(branch) is JObject pub)
            clips = Catalogue.Clips.Where(c => (int?)c["publisher"] == (int)pub["id"]);
        else if (branch.StartsWith("@") && UserByName(branch.Substring(1)) is Account u)
            clips = UserClips(u);
        else
            return null;
        return clips.Where(c => s.AllowExplicit || !((bool?)c["explicit"] ?? false)).ToList();
    }

    IEnumerable<JObject> UserClips(Account u) => Catalogue.Clips.Where(c => (string)c["creator"] == u.Id.ToString());

    List<JObject> FirstClips(StreamSession s, string branch)
    {
        var clips = BranchClips(branch, s).Take(ClipsPerAnswer).ToList();
        s.Positions[branch] = Math.Max(s.Positions.GetValueOrDefault(branch), clips.Count);
        return clips;
    }

    List<JObject> NextClips(StreamSession s, string branch)
    {
        int position = s.Positions.GetValueOrDefault(branch);
        var clips = BranchClips(branch, s).Skip(position).Take(ClipsPerAnswer).ToList();
        s.Positions[branch] = position + clips.Count;
        return clips;
    }

    string NextChannel(string branch)
    {
        int i = Catalogue.Channels.FindIndex(c => (string)c["branchId"] == branch);
        return (string)Catalogue.Channels[(i + 1) % Catalogue.Channels.Count]["branchId"];
    }

    List<JObject> Pivots(JObject p, StreamSession s) =>
        (p["pivot_clips"] as JArray ?? new JArray()).Select(id => Catalogue.Clip(id.ToString()))
            .Where(c => c != null && (s.AllowExplicit || !((bool?)c["explicit"] ?? false))).ToList();

    List<JObject> WithPivots(JObject p, StreamSession s, List<JObject> clips)
    {
        var pivots = Pivots(p, s);
        return pivots.Concat(clips.Where(c => !pivots.Contains(c))).ToList();
    }

    JToken TunableFor(string branch, int viewer)
    {
        if (Catalogue.Channel(branch) is JObject channel) return channel.DeepClone();
        if (Catalogue.PublisherOfBranch(branch) is JObject pub) return pub["tunable"].DeepClone();
        if (branch != null && branch.StartsWith("@") && UserByName(branch.Substring(1)) is Account u) return UserTunable(u, viewer);
        return null;
    }

    JObject UserTunable(Account u, int viewer) => new()
    {
        ["branchId"] = "@" + u.Username,
        ["title"] = u.Username,
        ["tagline"] = u.Name,
        ["followed"] = u.Id == viewer ? 2 : IsFollowing(viewer, u.Id) ? 1 : 0,
        ["assets"] = new JObject { ["other"] = new JObject { ["icon"] = u.Avatar, ["textimg"] = u.Avatar } },
        ["colors"] = new JArray(),
        ["itemType"] = "user",
    };

    // ---- clips as the client reads them ----

    JArray ClipArray(IEnumerable<JObject> clips, int viewer) => new(clips.Select(c => ClipJson(c, viewer)));

    JObject ClipJson(JObject source, int viewer)
    {
        var clip = (JObject)source.DeepClone();
        string id = (string)clip["id"];
        clip["videoId"] = int.Parse(id);
        clip["shareURL"] = $"https://share.backend.example/c/{id}";
        clip["was_boosted"] = UserById(viewer)?.Likes.Contains(id) ?? false;
        clip["actions"] ??= new JArray();
        clip["stats"] = new JObject
        {
            ["boostsCount"] = m_Users.Count(u => u.Likes.Contains(id)),
            ["watchesCount"] = m_UsageEvents.Count(e => (string)e["event"] == "clipStart" && (string)e["clipid"] == id),
        };
        if ((int?)source["publisher"] is int publisherId && Catalogue.Publisher(publisherId) is JObject publisher)
            clip["publisher"] = publisher.DeepClone();
        else
            clip.Remove("publisher");
        return clip;
    }

    // ---- usage events ----

    JToken ReportUsage(JArray a)
    {
        var p = P0(a);
        var s = SessionOf(p);
        foreach (var e in (p["events"] as JArray ?? new JArray()).OfType<JObject>())
        {
            // a send repeated after its answer was lost brings the same events again: each is kept once, and counted
            if (m_UsageEvents.Any(kept => JToken.DeepEquals(kept, e)))
            {
                m_RepeatedUsageEvents++;
                continue;
            }
            m_UsageEvents.Add(e);
            var user = UserById(NonZero(e["userid"]) ?? NonZero(p["userid"]) ?? s.UserId);
            string clipId = (string)e["clipid"];
            if (user == null || clipId == null || Catalogue.Clip(clipId) == null) continue;
            switch ((string)e["event"])
            {
                case "boost": Like(user, clipId); break;
                case "unboost": Unlike(user, clipId); break;
                case "shared": m_Activities.Add(new Activity(user.Id, "shared", clipId, ++m_Seq)); break;
            }
        }
        return new JObject { ["result"] = "ok" };
    }

    void Like(Account user, string clipId)
    {
        if (user.Likes.Contains(clipId)) return;
        user.Likes.Insert(0, clipId);
        m_Activities.Add(new Activity(user.Id, "boosted", clipId, ++m_Seq));
    }

    void Unlike(Account user, string clipId)
    {
        user.Likes.Remove(clipId);
        m_Activities.RemoveAll(x => x.Actor == user.Id && x.Type == "boosted" && x.ClipId == clipId);
    }
}
