/*
 * Wraps a diagnostic message as an analytics event. Values copies visibility, message type, error
 * code, message text and the current screen into a new dictionary, sending enum fields as their
 * names and strings as given.
 */
namespace TorveLix.Perudo.PerudoServices.Analytics
{
    using System.Collections.Generic;
    using quarefen.services.analytics;

    public class DebugAnalytics : AnalyticsEvent
    {
        public override string EventKey
        {
            get { return "DEBUG"; }
        }

        public override Dictionary<string, object> Values
        {
            get
            {
                Dictionary<string, object> data = new Dictionary<string, object>();
                data.Add(IS_VISIBLE, isVisible);
                data.Add(MESSAGE_TYPE, messageType.ToString());
                data.Add(ERROR_CODE, errorCode);
                data.Add(MESSAGE_CONTENT, messageContent);
                // Sent as the Screens member name, the same form ScreenDisplay uses for its
                // screen_current key.
                data.Add(SCREEN_CURRENT, screenCurrent.ToString());

                return data;
            }
        }

        private const string IS_VISIBLE = "is_visisble";
        public bool isVisible;

        private const string MESSAGE_TYPE = "message_type";
        public MessageType messageType;

        private const string ERROR_CODE = "error_code";
        /// <summary>
        /// Kept as a string, so a code goes out exactly as the caller formatted it, and null stays
        /// null.
        /// </summary>
        public string errorCode;

        private const string MESSAGE_CONTENT = "message_content";
        /// <summary>
        /// Free text copied unchanged, with no length limit applied here.
        /// </summary>
        public string messageContent;

        private const string SCREEN_CURRENT = "screen_current";
        public Screens screenCurrent;
    }
}
