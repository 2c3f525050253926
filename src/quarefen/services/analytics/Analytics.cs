// In-house framework: analytics. An event names itself and its values; the service sends each event
// with the session header's values to the analytics SDK.
using System.Collections.Generic;
using quarefen.VSS;

namespace quarefen.services.analytics
{
    public abstract class AnalyticsEvent
    {
        public abstract string EventKey { get; }

        public abstract Dictionary<string, object> Values { get; }

        /// <summary>Refreshes the event's fields just before its values are read.</summary>
        public virtual void UpdateEvent()
        {
        }
    }

    public class AnalyticsService : Service
    {
        /// <summary>Sent with every event; none until the app sets it.</summary>
        public AnalyticsEvent Header { get; set; }

        /// <summary>Refreshes header and event, then sends the header's values with the event's (the event's win on a shared key).</summary>
        public void SendEvent(AnalyticsEvent analyticsEvent)
        {
            var values = new Dictionary<string, object>();
            if (Header != null)
            {
                Header.UpdateEvent();
                foreach (KeyValuePair<string, object> pair in Header.Values) values[pair.Key] = pair.Value;
            }
            analyticsEvent.UpdateEvent();
            foreach (KeyValuePair<string, object> pair in analyticsEvent.Values) values[pair.Key] = pair.Value;
            Amplitude.Instance.logEvent(analyticsEvent.EventKey, values);
        }

        public void SetUserProperty(string name, object value)
        {
            Amplitude.Instance.setUserProperty(name, value);
        }
    }
}
