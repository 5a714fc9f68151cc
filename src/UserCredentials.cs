/*
 * Holds the signed-in user's profile as a JSON-serializable record and persists it in a file under
 * the app's persistent data folder, named by the user id. Derived properties turn raw fields into
 * a PhoneNumber, a birthday date, and login and validation flags. Save, Load and Clear build the
 * same path from id, so id must be set first. Load copies values through Copy, which leaves id
 * unchanged.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

public class UserCredentials
{
    /// <summary>
    /// Nullable fields stay null when the JSON omits them, which keeps "not set" apart from false
    /// or 0.
    /// </summary>
    public int? id = null;
    public string username = null;
    public string name = null;
    public string avatar = null;
    public string description = null;
    public bool? verified = null;
    public string email = null;
    public bool emailValidated = false;
    public string country = null;
    public string countryCode = null;
    public string phoneNumber = null;
    public bool phoneNumberValidated = false;
    public bool? hasPassword = null;
    /// <summary>
    /// In JSON these two fields are named "genderId" and "genderMore".
    /// </summary>
    [JsonProperty("genderId")]
    public Gender? gender = null;
    [JsonProperty("genderMore")]
    public string customGender = null;
    public int? birthYear = null;
    public int? birthMonth = null;
    public int? birthDay = null;
    public string status = null;
    public string facebookUserId = null;

    /// <summary>
    /// Built only when country, dialing code and local number are all non-empty; otherwise null.
    /// </summary>
    public PhoneNumber phone
    {
        get
        {
            if (!country.IsNullOrEmpty() && !countryCode.IsNullOrEmpty() && !phoneNumber.IsNullOrEmpty())
            {
                return new PhoneNumber(country, countryCode, phoneNumber);
            }
            return null;
        }
    }

    /// <summary>
    /// Returns null when any part is missing or zero. Out-of-range values, such as day 31 with
    /// month 2, make the DateTime constructor throw ArgumentOutOfRangeException.
    /// </summary>
    public DateTime? birthday
    {
        get
        {
            int day = birthDay ?? 0;
            int month = birthMonth ?? 0;
            int year = birthYear ?? 0;
            if (day == 0 || month == 0 || year == 0)
            {
                return null;
            }
            return new DateTime(year, month, day);
        }
    }

    /// <summary>
    /// True only for the exact lowercase status "ok".
    /// </summary>
    public bool isLoggedIn
    {
        get
        {
            if (status == "ok")
            {
                return true;
            }
            return false;
        }
    }

    public bool isConnectedToFacebook
    {
        // An id of "0" counts as no linked account.
        get { return !facebookUserId.IsNullOrEmpty() && facebookUserId != "0"; }
    }

    public bool isValidated
    {
        // Any one of the three links is enough.
        get { return isConnectedToFacebook || emailValidated || phoneNumberValidated; }
    }

    /// <summary>
    /// Writes nothing without an id. Otherwise the whole object, id included, is stored as JSON and
    /// overwrites any earlier file.
    /// </summary>
    public void Save()
    {
        if (id == null)
        {
            return;
        }

        string json = JsonConvert.SerializeObject(this);
        string path = Application.persistentDataPath + "/" + id;
        Debug.Log("Saving at path: " + path + "\njson: " + json);
        File.WriteAllText(path, json);
    }

    /// <summary>
    /// Reads the file for the current id, if it exists, and copies its values onto this object.
    /// </summary>
    public void Load()
    {
        string path = Application.persistentDataPath + "/" + id;
        if (File.Exists(path))
        {
            UserCredentials credentials = JsonConvert.DeserializeObject<UserCredentials>(File.ReadAllText(path));
            Copy(credentials);
        }
    }

    /// <summary>
    /// Copies every field except id; a null source leaves the object unchanged.
    /// </summary>
    public void Copy(UserCredentials credentials)
    {
        if (credentials == null)
        {
            return;
        }

        name = credentials.name;
        username = credentials.username;
        avatar = credentials.avatar;
        description = credentials.description;
        verified = credentials.verified;
        email = credentials.email;
        emailValidated = credentials.emailValidated;
        country = credentials.country;
        countryCode = credentials.countryCode;
        phoneNumber = credentials.phoneNumber;
        phoneNumberValidated = credentials.phoneNumberValidated;
        hasPassword = credentials.hasPassword;
        gender = credentials.gender;
        customGender = credentials.customGender;
        birthMonth = credentials.birthMonth;
        birthDay = credentials.birthDay;
        birthYear = credentials.birthYear;
        status = credentials.status;
        facebookUserId = credentials.facebookUserId;
    }

    /// <summary>
    /// Deletes only the file; the fields in memory keep their values.
    /// </summary>
    public void Clear()
    {
        string path = Application.persistentDataPath + "/" + id;
        if (File.Exists(path))
        {
            File.Delete(path);
        }
    }

    /// <summary>
    /// Only the four display fields carry over.
    /// </summary>
    public User GetUser()
    {
        User user = new User
        {
            name = name,
            username = username,
            avatar = avatar,
            verified = verified
        };
        return user;
    }
}
