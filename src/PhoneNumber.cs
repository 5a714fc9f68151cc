/*
 * Holds a phone number split into country, dialing code and local part. It provides a request
 * parameter dictionary, field-by-field equality operators and a display string.
 */
using System.Collections.Generic;

public class PhoneNumber 
{
    public string country;
    public string countryCode;
    public string localNumber;

    /// <summary>
    /// Builds a new dictionary on each call; the local part goes under the key "phoneNumber".
    /// </summary>
    public Dictionary<string, string> parameterDict
    {
        get
        {
            Dictionary<string, string> dict = new Dictionary<string, string>
            {
                {"country", country},
                {"countryCode", countryCode},
                {"phoneNumber", localNumber}
            };
            return dict;
        }
    }

    public PhoneNumber(string _country, string _countryCode, string _localNumber)
    {
        country = _country;
        countryCode = _countryCode;
        localNumber = _localNumber;
    }

    public PhoneNumber()
    {
    }

    /// <summary>
    /// Compares all three fields through null-conditional access. As a result, a null reference
    /// equals an instance whose fields are all null.
    /// </summary>
    public static bool operator ==(PhoneNumber lhs, PhoneNumber rhs)
    {
        if (lhs?.country == rhs?.country)
        {
            if (lhs?.countryCode == rhs?.countryCode)
            {
                return lhs?.localNumber == rhs?.localNumber;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the exact negation of ==.
    /// </summary>
    public static bool operator !=(PhoneNumber lhs, PhoneNumber rhs)
    {
        if (lhs?.country == rhs?.country)
        {
            if (lhs?.countryCode == rhs?.countryCode)
            {
                return lhs?.localNumber != rhs?.localNumber;
            }
        }
        return true;
    }

    public override string ToString()
    {
        // For countryCode "1" and localNumber "5550100", this gives "+1 5550100".
        return $"+{countryCode} {localNumber}";
    }
}
