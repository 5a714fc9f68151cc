// Stand-in for the service's backend: user records, follows, blocks, likes and activity (UserInterface).
using Newtonsoft.Json.Linq;

namespace Backend;

public partial class Server
{
    /// The acting user of a UserInterface call: params.userid, checked against userToken when one is sent.
    int Viewer(JObject p, StreamSession s)
    {
        int viewer = NonZero(p["userid"]) ?? s.UserId;
        string token = (string)p["userToken"];
        if (token != null && UserByToken(token)?.Id != viewer) throw new FailException("expired-user-token");
        return viewer;
    }

    Account Target(JObject p, string key = "targetuserid") => UserById((int?)p[key]) ?? throw new FailException("unknown-user");

    JToken UserDetail(JArray a)
    {
        var p = P0(a);
        var s = SessionOf(p);
        int viewer = Viewer(p, s);
        var target = p["targetuserid"] == null ? UserById(viewer) ?? throw new FailException("unknown-user") : Target(p);
        bool Flag(string name) => p[name] != null && p[name].Type != JTokenType.Null && p[name].ToString() != "0";

        var users = new JObject { [target.Id.ToString()] = UserJson(target, viewer) };
        var detail = new JObject { ["user"] = target.Id, ["users"] = users };
        if (Flag("userrecord"))
        {
            detail["followerCount"] = FollowerIds(target).Count;
            detail["followingCount"] = FollowingIds(target).Count;
        }
        if (Flag("newactivity"))
            detail["newactivity"] = Feed(target).Count(x => x.Actor != target.Id && x.Seq > target.ActivitySeen);
        if (Flag("userclips"))
        {
            var clips = UserClips(target).Reverse().ToList();
            detail["clips"] = new JObject(clips.Select(c => new JProperty((string)c["id"], ClipJson(c, viewer))));
            detail["clip_display_order"] = new JArray(clips.Select(c => int.Parse((string)c["id"])));
        }
        if (Flag("userboosts"))
            detail["boosts"] = ClipArray(target.Likes.Select(Catalogue.Clip).Where(c => c != null), viewer);
        if (Flag("followed"))
        {
            var following = FollowingIds(target).Select(id => UserById(id)).ToList();
            foreach (var u in following) users[u.Id.ToString()] = UserJson(u, viewer);
            detail["followed"] = new JArray(following.Select(u => u.Id));
            detail["followingUsers"] = new JArray(following.Select(u => UserJson(u, viewer)));
            detail["followingCount"] = following.Count;
        }
        if (Flag("followers"))
        {
            detail["followers"] = new JArray(FollowerIds(target));
            detail["followerCount"] = FollowerIds(target).Count;
        }
        if (Flag("activity"))
        {
            detail["activity"] = new JArray(Feed(target).Select(ActivityJson));
            if (target.Id == viewer) target.ActivitySeen = m_Seq;
        }
        return new JObject { ["detail"] = detail };
    }

    List<int> FollowingIds(Account u) => m_Follows.Where(f => f.Follower == u.Id && UserById(f.Followed) != null).Select(f => f.Followed).ToList();
    List<int> FollowerIds(Account u) => m_Follows.Where(f => f.Followed == u.Id).Select(f => f.Follower).ToList();

    /// What the user and the people they follow did (liked, shared, created), newest first.
    IEnumerable<Activity> Feed(Account u)
    {
        var actors = FollowingIds(u).Append(u.Id).Where(id => id == u.Id || !BlockedEitherWay(u.Id, id)).ToHashSet();
        return m_Activities.Where(x => actors.Contains(x.Actor)).OrderByDescending(x => x.Seq);
    }

    JObject ActivityJson(Activity x)
    {
        var clip = Catalogue.Clip(x.ClipId);
        return new JObject
        {
            ["user"] = x.Actor,
            ["type"] = x.Type,
            ["action"] = new JObject
            {
                ["type"] = "clip", ["url"] = $"https://share.backend.example/c/{x.ClipId}",
                ["title"] = clip["title"], ["image"] = clip["thumbnailURL"],
            },
            ["displayString"] = $"{UserById(x.Actor)?.Username} {x.Type} {clip["title"]}",
        };
    }

    JObject UserJson(Account u, int viewer)
    {
        var clipIds = UserClips(u).Select(c => (string)c["id"]).Reverse().ToList();
        var followers = FollowerIds(u);
        var following = FollowingIds(u);
        return new JObject
        {
            ["userid"] = u.Id, ["username"] = u.Username, ["name"] = u.Name, ["avatar"] = u.Avatar,
            ["verified"] = u.Verified, ["bio"] = u.Description, ["isChannel"] = clipIds.Count > 0,
            ["blocked"] = m_Blocks.Contains((viewer, u.Id)),
            ["shareURL"] = $"https://share.backend.example/u/{u.Id}",
            ["followState"] = u.Id == viewer ? 2 : IsFollowing(viewer, u.Id) ? 1 : 0,
            ["followers"] = new JArray(followers), ["following"] = new JArray(following),
            ["followerCount"] = followers.Count, ["followingCount"] = following.Count,
            ["stats"] = new JObject
            {
                ["clipsCount"] = clipIds.Count, ["audienceCount"] = followers.Count,
                ["boostsCount"] = u.Likes.Count,
            },
            ["clipDisplayOrder"] = new JArray(clipIds),
        };
    }

    JToken GetRecommendToFollow(JArray a)
    {
        var p = P0(a);
        int viewer = Viewer(p, SessionOf(p));
        var candidates = m_Users.Where(u => u.IsRegistered && !u.Banned && u.Id != viewer && !BlockedEitherWay(viewer, u.Id))
            .OrderBy(u => IsFollowing(viewer, u.Id)).ThenByDescending(u => FollowerIds(u).Count).ThenBy(u => u.Id);
        return new JObject
        {
            ["recommended"] = new JArray(candidates.Select(u => new JObject
            {
                ["id"] = u.Id, ["userid"] = u.Id, ["name"] = u.Name, ["username"] = u.Username, ["verified"] = u.Verified,
                ["avatar"] = u.Avatar, ["profileImg"] = u.Avatar, ["profile_img"] = u.Avatar, ["description"] = u.Description,
                ["reelLink"] = $"https://share.backend.example/u/{u.Id}", ["reel_link"] = $"https://share.backend.example/u/{u.Id}",
                ["score"] = FollowerIds(u).Count, ["followed"] = IsFollowing(viewer, u.Id) ? 1 : 0,
            })),
        };
    }

    JToken AddFollow(JArray a)
    {
        var p = P0(a);
        int viewer = Viewer(p, SessionOf(p));
        var target = Target(p);
        if (target.Id == viewer) throw new FailException("cannot-follow-self");
        if (BlockedEitherWay(viewer, target.Id)) throw new FailException("blocked");
        if (!IsFollowing(viewer, target.Id)) m_Follows.Add((viewer, target.Id));
        return new JObject { ["rslt"] = "ok" };
    }

    JToken RemoveFollow(JArray a)
    {
        var p = P0(a);
        int viewer = Viewer(p, SessionOf(p));
        var target = Target(p, p["targetuserid"] != null ? "targetuserid" : "followuserid");
        m_Follows.Remove((viewer, target.Id));
        return new JObject { ["rslt"] = "ok" };
    }

    JToken SetBlocked(JArray a)
    {
        var p = P0(a);
        int viewer = Viewer(p, SessionOf(p));
        var target = Target(p);
        if ((bool?)p["blocked"] ?? true)
        {
            if (!m_Blocks.Contains((viewer, target.Id))) m_Blocks.Add((viewer, target.Id));
            m_Follows.Remove((viewer, target.Id));
            m_Follows.Remove((target.Id, viewer));
        }
        else
            m_Blocks.Remove((viewer, target.Id));
        return new JObject { ["rslt"] = "ok" };
    }
}
