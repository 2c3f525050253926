/*
 * Logs a move from one screen to another. Each read of Values puts into a new dictionary the
 * previous and current screens, context and navigation action by enum name, the screen count, and
 * the time spent on the previous screen.
 */
namespace TorveLix.Perudo.PerudoServices.Analytics
{
    using System.Collections.Generic;
    using quarefen.services.analytics;

    public class ScreenDisplay : AnalyticsEvent
    {
        public override string EventKey
        {
            get { return "SCREEN_DISPLAY"; }
        }

        public override Dictionary<string, object> Values
        {
            get
            {
                Dictionary<string, object> data = new Dictionary<string, object>();
                data.Add(SCREEN_PREVIOUS, screenPrevious.ToString());
                data.Add(SCREEN_CURRENT, screenCurrent.ToString());
                // An int counter passed through unchanged. The event does not increment it, so the
                // caller keeps the running count.
                data.Add(SCREEN_COUNT, screenCount);
                data.Add(CONTEXT, context.ToString());
                // Describes how the user left the previous screen and is sent as its enum name.
                data.Add(SCREEN_PREVIOUS_NAV_ACTION, screenPreviousNavAction.ToString());
                // Float seconds spent on the previous screen, so it belongs with screen_previous
                // rather than the current screen.
                data.Add(TIME_SCREEN_PREVIOUS_SEC, timeScreenPreviousSec);

                return data;
            }
        }

        private const string SCREEN_PREVIOUS = "screen_previous";
        public Screens screenPrevious;

        private const string SCREEN_CURRENT = "screen_current";
        public Screens screenCurrent;

        private const string SCREEN_COUNT = "screen_count";
        public int screenCount;

        private const string CONTEXT = "context";
        public Context context;

        private const string SCREEN_PREVIOUS_NAV_ACTION = "screen_previous_nav_action";
        public ScreenPreviousNavAction screenPreviousNavAction;

        private const string TIME_SCREEN_PREVIOUS_SEC = "time_screen_previous_sec";
        public float timeScreenPreviousSec;
    }
}
