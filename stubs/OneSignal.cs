// Stand-in for the OneSignal push SDK (not its code), written from OneSignalService: initialised with
// the app id through a builder that takes the opened-notification handler, it hands out this device's
// push ids (generated once per process) on the next frame, and keeps how in-focus notifications show.
// It sends and receives no notification; it records what it is asked, in memory.
using System;
using UnityEngine;

public static class OneSignal
{
    public enum OSInFocusDisplayOption
    {
        Notification
    }

    public class Builder
    {
        internal string appId;
        internal Action<OSNotificationOpenedResult> notificationOpened;

        public Builder HandleNotificationOpened(Action<OSNotificationOpenedResult> handler)
        {
            notificationOpened = handler;
            return this;
        }

        public void EndInit()
        {
            AppId = appId;
            NotificationOpened = notificationOpened;
        }
    }

    /// <summary>The app id of the last completed init (EndInit); null before any.</summary>
    public static string AppId { get; private set; }

    /// <summary>The handler registered for opened notifications by the last completed init.</summary>
    public static Action<OSNotificationOpenedResult> NotificationOpened { get; private set; }

    /// <summary>The ids handed out by IdsAvailable: this device's player id and push token.</summary>
    public static readonly string PlayerId = Guid.NewGuid().ToString();
    public static readonly string PushToken = Guid.NewGuid().ToString("N");

    public static OSInFocusDisplayOption inFocusDisplayType { get; set; }

    public static Builder StartInit(string appId, string googleProjectNumber)
    {
        return new Builder { appId = appId };
    }

    public static void IdsAvailable(Action<string, string> onIdsAvailable)
    {
        Host.NextFrame(() => onIdsAvailable(PlayerId, PushToken));
    }
}

/// <summary>What the user opened; OneSignalService's handler reads nothing of it.</summary>
public class OSNotificationOpenedResult
{
}
