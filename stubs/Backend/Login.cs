// Stand-in for the service's backend: accounts, guests, passwords, tokens and SMS / e-mail codes (LoginService).
using Newtonsoft.Json.Linq;

namespace Backend;

public partial class Server
{
    const int MaxPasswordAttempts = 5;
    static readonly TimeSpan PasswordLockout = TimeSpan.FromSeconds(60);

    JObject LoginResponse(Account u, bool newUser) => new()
    {
        ["userToken"] = u.Token,
        ["user"] = new JObject
        {
            ["id"] = u.Id, ["username"] = u.Username, ["name"] = u.Name, ["avatar"] = u.Avatar,
            ["description"] = u.Description, ["verified"] = u.Verified,
            ["email"] = u.Email, ["emailValidated"] = u.EmailValidated,
            ["country"] = u.Country, ["countryCode"] = u.CountryCode, ["phoneNumber"] = u.PhoneNumber,
            ["phoneNumberValidated"] = u.PhoneNumberValidated, ["hasPassword"] = u.Password != null,
            ["genderId"] = u.GenderId, ["genderMore"] = u.GenderMore,
            ["birthYear"] = u.BirthYear, ["birthMonth"] = u.BirthMonth, ["birthDay"] = u.BirthDay,
            ["status"] = u.Status, ["facebookUserId"] = u.FacebookUserId,
        },
        ["newUser"] = newUser,
    };

    Account NewAccount(string status)
    {
        var u = new Account { Id = m_NextUserId++, Status = status, Token = "t-" + RandomHex(16) };
        u.Avatar = $"https://media.backend.example/avatars/{u.Id}.png";
        m_Users.Add(u);
        return u;
    }

    Account ByToken(JArray a) => UserByToken(Str(a, 0)) ?? throw new FailException("expired-user-token");

    static string PhoneKey(string countryCode, string number) => $"+{countryCode?.TrimStart('+')} {number}";

    bool EmailTaken(string email, Account except = null) =>
        m_Users.Any(u => u.IsRegistered && u != except && string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase));

    bool PhoneTaken(string countryCode, string number, Account except = null) =>
        m_Users.Any(u => u.IsRegistered && u != except && u.PhoneNumber != null && u.Phone == PhoneKey(countryCode, number));

    /// Registered account by username, e-mail or phone number (with or without the country code).
    Account FindLogin(string name)
    {
        if (string.IsNullOrEmpty(name)) return null;
        string digits = new(name.Where(char.IsDigit).ToArray());
        return m_Users.FirstOrDefault(u => u.IsRegistered &&
            (string.Equals(u.Username, name, StringComparison.OrdinalIgnoreCase) ||
             string.Equals(u.Email, name, StringComparison.OrdinalIgnoreCase) ||
             (u.PhoneNumber != null && digits.Length > 0 && (digits == u.PhoneNumber || digits == u.CountryCode + u.PhoneNumber))));
    }

    /// A guest who signs in or signs up keeps their likes, follows and sessions.
    void Upgrade(int? guestId, Account to)
    {
        var guest = UserById(guestId);
        if (guest == null || guest.IsRegistered || guest == to) return;
        foreach (var clip in guest.Likes.AsEnumerable().Reverse()) Like(to, clip);
        foreach (var f in m_Follows.Where(f => f.Follower == guest.Id).ToList())
            if (f.Followed != to.Id && !IsFollowing(to.Id, f.Followed)) m_Follows.Add((to.Id, f.Followed));
        foreach (var s in m_Sessions.Where(s => s.UserId == guest.Id)) s.UserId = to.Id;
    }

    JToken GetAnonUser(JArray a)
    {
        string device = Str(a, 0) ?? "";
        var guest = m_Users.FirstOrDefault(u => u.Status == "anonymous" && u.DeviceId == device);
        bool created = guest == null;
        if (created)
        {
            guest = NewAccount("anonymous");
            guest.DeviceId = device;
        }
        return LoginResponse(guest, created);
    }

    JToken Login(JArray a)
    {
        var u = FindLogin(Str(a, 0)) ?? throw new FailException("unknown-user");
        if (u.Banned) throw new FailException("banned");
        if (DateTime.UtcNow < u.LockedUntil) throw new FailException("too-many-password-attempts");
        if (u.Password == null || u.Password != Str(a, 1))
        {
            if (++u.FailedLogins < MaxPasswordAttempts) throw new FailException("invalid-password");
            u.FailedLogins = 0;
            u.LockedUntil = DateTime.UtcNow + PasswordLockout;
            throw new FailException("too-many-password-attempts");
        }
        u.FailedLogins = 0;
        Upgrade((int?)a.ElementAtOrDefault(2), u);
        return LoginResponse(u, false);
    }

    JToken LoginByFacebook(JArray a)
    {
        string facebookId = Str(a, 0);
        var u = m_Users.FirstOrDefault(x => x.IsRegistered && facebookId != null && x.FacebookUserId == facebookId)
                ?? throw new FailException("unknown-user");
        if (u.Banned) throw new FailException("banned");
        Upgrade((int?)a.ElementAtOrDefault(3), u);
        return LoginResponse(u, false);
    }

    JToken CreateUser(JArray a)
    {
        var info = P0(a);
        string username = (string)info["username"], email = (string)info["email"];
        string countryCode = ((string)info["countryCode"])?.TrimStart('+'), number = (string)info["phoneNumber"];
        string facebookId = (string)info["facebookUserId"] ?? (Str(a, 2) is string f && f != "0" && f != "" ? f : null);
        if (string.IsNullOrWhiteSpace(username)) throw new FailException("invalid-username");
        if (UserByName(username) != null) throw new FailException("username-taken");
        if (email != null && EmailTaken(email)) throw new FailException("email-taken");
        if (number != null)
        {
            if (PhoneTaken(countryCode, number)) throw new FailException("phone-taken");
            string key = PhoneKey(countryCode, number);
            if (!m_Codes.TryGetValue(key, out var code) || code != (string)info["code"])
                throw new FailException("invalid-verification-code");
            m_Codes.Remove(key);
        }
        if (facebookId != null && m_Users.Any(x => x.IsRegistered && x.FacebookUserId == facebookId))
            throw new FailException("facebook-taken");

        var u = NewAccount("ok");
        u.Username = username;
        u.Name = (string)info["name"] ?? username;
        u.Email = email;
        u.Password = (string)info["password"];
        u.Country = (string)info["country"];
        u.CountryCode = number != null ? countryCode : null;
        u.PhoneNumber = number;
        u.PhoneNumberValidated = number != null;
        u.FacebookUserId = facebookId;
        Upgrade((int?)a.ElementAtOrDefault(1), u);
        return LoginResponse(u, true);
    }

    JToken CheckEmail(JArray a)
    {
        string email = Str(a, 0);
        if (string.IsNullOrWhiteSpace(email) || !email.Contains('@')) throw new FailException("invalid-email");
        if (EmailTaken(email)) throw new FailException("email-taken");
        return new JObject();
    }

    JToken UsernameAvailable(JArray a)
    {
        string name = Str(a, 0);
        return !string.IsNullOrWhiteSpace(name) && UserByName(name) == null;
    }

    JToken SendSmsCode(JArray a)
    {
        string countryCode = Str(a, 0)?.TrimStart('+'), number = Str(a, 1);
        if (string.IsNullOrEmpty(countryCode) || string.IsNullOrEmpty(number)) throw new FailException("invalid-phone");
        if (((bool?)(a.ElementAtOrDefault(2) as JObject)?["verifyPhone"] ?? false) && PhoneTaken(countryCode, number))
            throw new FailException("phone-taken");
        string code = SixDigits();
        m_Codes[PhoneKey(countryCode, number)] = code;
        Log?.Invoke($"[sms] {PhoneKey(countryCode, number)}: {code}");
        return new JObject();
    }

    JToken VerifyCodeForUser(JArray a)
    {
        var u = ByToken(a);
        var phone = a.ElementAtOrDefault(2) as JObject ?? throw new FailException("invalid-phone");
        string countryCode = ((string)phone["countryCode"])?.TrimStart('+'), number = (string)phone["phoneNumber"];
        string key = PhoneKey(countryCode, number);
        if (!m_Codes.TryGetValue(key, out var code) || code != Str(a, 1)) throw new FailException("invalid-verification-code");
        if (u.IsRegistered)   // a guest's code stays valid for createUser
        {
            if (PhoneTaken(countryCode, number, u)) throw new FailException("phone-taken");
            u.Country = (string)phone["country"];
            u.CountryCode = countryCode;
            u.PhoneNumber = number;
            u.PhoneNumberValidated = true;
            m_Codes.Remove(key);
        }
        return LoginResponse(u, false);
    }

    JToken SendVerificationEmail(JArray a)
    {
        var u = ByToken(a);
        string email = Str(a, 1) ?? u.Email ?? throw new FailException("invalid-email");
        if (EmailTaken(email, u)) throw new FailException("email-taken");
        if (u.IsRegistered && !string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase))
        {
            u.Email = email;
            u.EmailValidated = false;
        }
        string code = SixDigits();
        m_Codes[email.ToLowerInvariant()] = code;
        Log?.Invoke($"[email] {email}: {code}");
        return LoginResponse(u, false);
    }

    JToken VerifyCurrentPassword(JArray a)
    {
        var u = UserById((int?)a.ElementAtOrDefault(0)) ?? throw new FailException("unknown-user");
        return u.Password != null && u.Password == Str(a, 1);
    }

    JToken UpdateUserPassword(JArray a)
    {
        var u = ByToken(a);
        var data = a.ElementAtOrDefault(1) as JObject ?? throw new FailException("bad-request");
        string newPassword = (string)data["newPw"] ?? (string)data["password"];
        if (data["oldPw"] != null && (string)data["oldPw"] != u.Password) throw new FailException("invalid-password");
        if (string.IsNullOrEmpty(newPassword)) throw new FailException("invalid-password");
        u.Password = newPassword;
        return LoginResponse(u, false);
    }

    JToken UpdateUserProfile(JArray a)
    {
        var u = ByToken(a);
        var fields = a.ElementAtOrDefault(1) as JObject ?? new JObject();
        foreach (var f in fields.Properties())
        {
            var v = f.Value.Type == JTokenType.Null ? null : f.Value;
            switch (f.Name)
            {
                case "name": u.Name = (string)v; break;
                case "description": u.Description = (string)v; break;
                case "avatar": u.Avatar = (string)v; break;
                case "genderId": u.GenderId = (int?)v; break;
                case "genderMore": u.GenderMore = (string)v; break;
                case "birthYear": u.BirthYear = (int?)v; break;
                case "birthMonth": u.BirthMonth = (int?)v; break;
                case "birthDay": u.BirthDay = (int?)v; break;
                case "username":
                    if (UserByName((string)v) is Account other && other != u) throw new FailException("username-taken");
                    u.Username = (string)v;
                    break;
                case "email":
                    if (EmailTaken((string)v, u)) throw new FailException("email-taken");
                    if (!string.Equals(u.Email, (string)v, StringComparison.OrdinalIgnoreCase)) u.EmailValidated = false;
                    u.Email = (string)v;
                    break;
            }
        }
        if (a.ElementAtOrDefault(2) is JObject third)
        {
            var facebook = third["facebook"] as JObject ?? third;
            string facebookId = (string)(facebook["id"] ?? facebook["userId"] ?? facebook["facebookUserId"]);
            if (facebookId != null) u.FacebookUserId = facebookId;
        }
        return LoginResponse(u, false);
    }

    JToken VerifyUserToken(JArray a)
    {
        var u = ByToken(a);
        if (u.Banned) throw new FailException("banned");
        return LoginResponse(u, false);
    }
}
