/*
 * Holds a User beside a LogEvent method shaped like the one in ClipLogModel, which returns
 * immediately when User is null.
 */
using System.Collections;
using System.Collections.Generic;
using Welratra.Analytics;



public class UserLogModel
{
    public User User;

    public void LogEvent(string eventString, IDictionary<string, string> payload = null, long? playTime = null, long? duration = null, bool sendNow = false)
    {

        if (User == null)
        {
            return;
        }
    }
}
