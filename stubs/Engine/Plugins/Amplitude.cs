// Stand-in for the Amplitude Unity SDK (global-namespace Amplitude): keeps the events it is given, for the .NET build.
using System.Collections.Generic;
using System.Linq;
using StandIn;

public class Amplitude
{
    public struct Event { public string Name; public string UserId; public Dictionary<string, object> Properties; }

    static Amplitude s_Instance;
    public static Amplitude Instance => s_Instance ??= new Amplitude();
    static Amplitude() => Plugins.OnReset += () => s_Instance = null;

    public readonly List<Event> LoggedEvents = new List<Event>();
    public bool logging { get; set; }
    public string ApiKey { get; private set; }
    public string UserId { get; private set; }
    public bool TrackingSessionEvents { get; private set; }

    public void init(string apiKey) => ApiKey = apiKey;
    public void trackSessionEvents(bool enabled) => TrackingSessionEvents = enabled;
    public void setUserId(string userId) => UserId = userId;

    public void logEvent(string eventType, IDictionary<string, object> eventProperties = null)
    {
        var props = eventProperties == null ? new Dictionary<string, object>() : new Dictionary<string, object>(eventProperties);
        LoggedEvents.Add(new Event { Name = eventType, UserId = UserId, Properties = props });
        if (logging) Plugins.Log($"[Amplitude] event {eventType} {string.Join(" ", props.Select(p => p.Key + "=" + p.Value))}");
    }
}
