/*
 * Starts the OneSignal SDK during service init with the app id held in the data asset, and reports
 * the SDK's player id to analytics as the push_user_id user property once OneSignal supplies it.
 */
namespace TorveLix.Perudo.PerudoServices
{
    using UnityEngine;
    using quarefen.VSS;
    using quarefen.services.analytics;


    public class OneSignalService : Service<OneSignalServiceData>
    {
        public OneSignalService()
        {
        }

        protected override void DoInit()
        {
            OneSignal.StartInit(data.OneSignalID, null)
              .HandleNotificationOpened(HandleNotificationOpened)
              .EndInit();

            OneSignal.IdsAvailable(OnIdsAvailable);

            // Notifications that arrive while the app is in focus are still shown as system
            // notifications.
            OneSignal.inFocusDisplayType = OneSignal.OSInFocusDisplayOption.Notification;
        }

        /// <summary>
        /// Looks up the analytics service at callback time rather than holding it in a field.
        /// </summary>
        void OnIdsAvailable(string playerID, string pushToken)
        {
            AnalyticsService analytics = Services.Instance.GetService<AnalyticsService>();
            analytics.SetUserProperty("push_user_id", playerID);
        }
        // Gets called when the player opens the notification.
        private void HandleNotificationOpened(OSNotificationOpenedResult result)
        {
        }
    }


    [CreateAssetMenu(menuName = "Perudo/Services/OneSignal Data")]
    public class OneSignalServiceData : ServiceData
    {
        [SerializeField] string oneSignalId = "YOUR_ONESIGNAL_APP_ID";

        public string OneSignalID { get => oneSignalId; }
        public OneSignalServiceData()
        {
        }
    }
}
