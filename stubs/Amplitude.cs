// Stand-in for the Amplitude analytics SDK (not its code): records the user id, user properties and
// events it is handed, in memory; nothing leaves the process.
using System.Collections.Generic;

public class Amplitude
{
    private static Amplitude instance;

    public static Amplitude Instance => instance ??= new Amplitude();

    public string UserId { get; private set; }
    public readonly Dictionary<string, object> UserProperties = new Dictionary<string, object>();
    public readonly List<KeyValuePair<string, IDictionary<string, object>>> Events = new List<KeyValuePair<string, IDictionary<string, object>>>();

    public void setUserId(string userId) => UserId = userId;

    public void setUserProperty(string property, object value) => UserProperties[property] = value;

    public void logEvent(string eventType, IDictionary<string, object> eventProperties) =>
        Events.Add(new KeyValuePair<string, IDictionary<string, object>>(eventType, eventProperties));
}
