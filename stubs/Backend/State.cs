// Stand-in for the service's backend: the catalogue it reads and the records it keeps in memory.
using Newtonsoft.Json.Linq;

namespace Backend;

public class Catalogue
{
    public JObject Hello, AppConfig;
    public List<JObject> Channels, Publishers, Clips, Users;
    public List<string> Countries;

    public Catalogue(string path)
    {
        var root = JObject.Parse(File.ReadAllText(path));
        Hello = (JObject)root["hello"];
        AppConfig = (JObject)root["appConfig"];
        Channels = root["channels"].Children<JObject>().ToList();
        Publishers = root["publishers"].Children<JObject>().ToList();
        Clips = root["clips"].Children<JObject>().ToList();
        Users = root["users"].Children<JObject>().ToList();
        Countries = root["supportedCountries"].Values<string>().ToList();
    }

    public JObject Clip(string id) => Clips.FirstOrDefault(c => (string)c["id"] == id);
    public JObject Channel(string branch) => Channels.FirstOrDefault(c => (string)c["branchId"] == branch);
    public JObject Publisher(int id) => Publishers.FirstOrDefault(p => (int)p["id"] == id);
    public JObject PublisherOfBranch(string branch) => Publishers.FirstOrDefault(p => (string)p["tunable"]?["branchId"] == branch);
}

public class Account
{
    public int Id;
    public string Status = "ok";        // "ok" = registered, "anonymous" = guest
    public string Username, Name, Email, Password, Avatar, Description, FacebookUserId, DeviceId, Token;
    public string Country, CountryCode, PhoneNumber;
    public bool EmailValidated, PhoneNumberValidated, Verified, Banned;
    public int? GenderId, BirthYear, BirthMonth, BirthDay;
    public string GenderMore;
    public List<string> Likes = new();  // clip ids, newest first
    public int FailedLogins;
    public DateTime LockedUntil;
    public long ActivitySeen;

    public bool IsRegistered => Status == "ok";
    public string Phone => PhoneNumber == null ? null : $"+{CountryCode} {PhoneNumber}";
}

public class StreamSession
{
    public string Id, InstallId, DeviceToken, Branch;
    public int UserId;
    public bool AllowExplicit = true;
    public Dictionary<string, int> Positions = new();       // clips of each branch handed out so far
    public Dictionary<string, JToken> Values = new();       // other newSession / setValue keys
}

public record Activity(int Actor, string Type, string ClipId, long Seq);

public class FailException : Exception
{
    public string Code;
    public FailException(string code) : base(code) { Code = code; }
}
