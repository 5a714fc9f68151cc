// Stand-in for the Amplitude Unity SDK (global-namespace Amplitude): says what events it is given, for the .NET build.
using System.Collections.Generic;
using System.Linq;
using StandIn;

public class Amplitude
{
    static Amplitude s_Instance;
    public static Amplitude Instance => s_Instance ??= new Amplitude();
    static Amplitude() => Plugins.OnReset += () => s_Instance = null;

    public bool logging { get; set; }
    public string UserId { get; private set; }

    /// <summary>
    /// In this stub init and trackSessionEvents ignore their arguments, and nothing is sent to
    /// Amplitude's service.
    /// </summary>
    public void init(string apiKey) { }
    public void trackSessionEvents(bool enabled) { }
    public void setUserId(string userId) => UserId = userId;

    public void logEvent(string eventType, IDictionary<string, object> eventProperties = null)
    {
        var props = eventProperties == null ? new Dictionary<string, object>() : new Dictionary<string, object>(eventProperties);
        if (logging) Plugins.Log($"[Amplitude] event {eventType} user {UserId} {string.Join(" ", props.Select(p => p.Key + "=" + p.Value))}");
    }
}
