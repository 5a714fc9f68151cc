/*
 * Holds one analytics record. The constructor stamps the device id, a fresh UUID, the UTC time and
 * the idle time since the last user activity; Logger then sets the user, session and payload, and
 * every service reads the record through ToDictionary. ToDictionary flattens the fixed fields and
 * the payload into one map, which is what Amplitude, Facebook and the internal queue receive.
 * ToString turns that map into readable bracketed text for debug output.
 */
using System;
using System.Collections.Generic;
using Framework.Common.Util;
using Norvanor.Welratra.Util;
using Norvanor.UniversalControl;

namespace Welratra.Analytics {
    [Serializable]
    public class LogEvent {
        public string InstallID;
        public long UserID;
        public string SessionID;
        public string UUID;
        public string EventString;
        public Dictionary<string, object> Payload;

        /// <summary>
        /// Passed to Facebook as the value to sum. Logger never sets it, so it stays 0 unless a
        /// caller sets it.
        /// </summary>
        public long CustomerValueIncrease;
        public DateTime EventClockTime;
        public TimeSpan IdleTime;
        public LogEvent(string event_string) {
            this.InstallID = AppEnvironment.GetDeviceID;
            this.UUID = Guid.NewGuid().ToString();
            this.EventClockTime = DateTime.UtcNow;
            // With no recorded activity, the idle time is zero rather than the time since startup.
            if (Singleton<UniversalControl>.Instance.LastUserActivity == null) {
                this.IdleTime = new TimeSpan();
            }
            else {
                this.IdleTime = DateTime.UtcNow.Subtract(Singleton<UniversalControl>.Instance.LastUserActivity.Value);
            }
            this.EventString = event_string;
        }

        public Dictionary<string, object> ToDictionary() {
            Dictionary<string, object> _dict = new Dictionary<string, object>()
            {
                ["installid"] = this.InstallID,
                ["event"] = this.EventString,
                ["idle_time"] = this.IdleTime.TotalSeconds,
                ["utc_time"] = WelratraDateTimeFormatter.GetUTCDateFormat(this.EventClockTime),
                ["local_time"] = WelratraDateTimeFormatter.GetLocalDateFormat(this.EventClockTime),
                ["devicesystemname"] = AppEnvironment.DeviceSystemName
            };

            // The session and userid keys are left out, rather than sent empty, when there is no
            // session or the user id is 0.
            if (!string.IsNullOrEmpty(this.SessionID)) {
                _dict.Add("session", this.SessionID);
            }
            if (UserID != 0) {
                _dict.Add("userid", this.UserID);
            }

            // Payload must be non-null here. Add throws if a payload key repeats a fixed key such
            // as event or session.
            foreach (var _pair in this.Payload) {
                _dict.Add(_pair.Key, _pair.Value);
            }

            return _dict;
        }
        public override string ToString() {
            return Prettify(ToDictionary());
        }
        private string Prettify<K, V>(IDictionary<K, V> dict) {
            if (dict == null) return "";
            string _formattedString = "[";
            var _keys = dict.Keys;
            int _index = 0;
            foreach (var _key in _keys) {
                _formattedString += "\"" + _key.ToString() + "\" = ";
                _formattedString += dict[_key] != null ? GetJsonValue(dict[_key]) : string.Empty;
                // A comma follows every key except the last: with two keys, index 0 adds one and
                // index 1 does not, giving ["a" = 1, "b" = "x"].
                if (_index++ < _keys.Count - 1) {
                    _formattedString += ", ";
                }
            }
            return _formattedString + "]";
        }
        private string GetJsonValue(object v) {
            // Only values typed as a string-to-object dictionary are nested. Bools and all other
            // values fall through and are quoted, so true prints as "True".
            if (v is IDictionary<string, object>) {
                return Prettify((IDictionary<string, object>)v);
            }
            else if (IsNumericType(v)) {
                return v.ToString();
            }
            return "\"" + v.ToString() + "\"";
        }
        public bool IsNumericType(object o) {
            switch (Type.GetTypeCode(o.GetType())) {
                case TypeCode.Byte:
                case TypeCode.SByte:
                case TypeCode.UInt16:
                case TypeCode.UInt32:
                case TypeCode.UInt64:
                case TypeCode.Int16:
                case TypeCode.Int32:
                case TypeCode.Int64:
                case TypeCode.Decimal:
                case TypeCode.Double:
                case TypeCode.Single:
                    return true;
                default:
                    return false;
            }
        }
    }
}
