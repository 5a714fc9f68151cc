/*
 * Formats timestamps as strings: one in UTC with a fixed +0000 suffix and milliseconds, one in
 * local time using the round-trip pattern with the colon removed from its offset.
 */
using System;
using System.Collections.Generic;

namespace Norvanor.Welratra.Util
{
    public class WelratraDateTimeFormatter
    {
        public static string GetUTCDateFormat(DateTime date)
        {
            return date.ToUniversalTime().ToString("yyyy-MM-ddTHH\\:mm\\:ss.fff+0000");
        }

        public static string GetLocalDateFormat(DateTime date)
        {
            var str = date.ToLocalTime().ToString("o");
            return str.Remove(str.Length - 3,1);
        }
    }
}
