/*
 * Analytics PUSH_NOTIFICATION event recording the push type by enum name, whether the push was
 * opened, and its two titles and message.
 */
using System.Collections.Generic;

namespace TorveLix.Perudo.PerudoServices.Analytics
{
    public class PushNotification : quarefen.services.analytics.AnalyticsEvent
    {
        private const string PUSH_TYPE = "push_type";
        public PushType pushType;
        private const string PUSH_OPEN = "push_open";
        public bool pushOpen;
        private const string TITLE = "title";
        public string title;
        private const string TITLE_2 = "title_2";
        public string title2;
        private const string MESSAGE = "message";
        public string message;

        public override string EventKey => "PUSH_NOTIFICATION";

        /// <summary>
        /// The dictionary is built anew on each read, so field changes made after creation are
        /// reflected.
        /// </summary>
        public override Dictionary<string, object> Values => new Dictionary<string, object>
        {
            {PUSH_TYPE, pushType.ToString()},
            {PUSH_OPEN, pushOpen},
            {TITLE, title},
            {TITLE_2, title2},
            {MESSAGE, message},
        };
    }
}
