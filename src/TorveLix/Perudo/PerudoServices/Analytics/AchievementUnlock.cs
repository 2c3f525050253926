/*
 * Reports an achievement unlock as an analytics event. The event has a fixed key and a one-entry
 * payload, which the Values getter builds new from the public field each time it is read.
 */
namespace TorveLix.Perudo.PerudoServices.Analytics
{
    using System.Collections.Generic;
    using quarefen.services.analytics;

    public class AchievementUnlock : AnalyticsEvent
    {
        public override string EventKey
        {
            get { return "ACHIEVEMENT_UNLOCK"; }
        }

        public override Dictionary<string, object> Values
        {
            get
            {
                Dictionary<string, object> data = new Dictionary<string, object>();
                data.Add(ACHIEVEMENT_ID, achievementId);

                return data;
            }
        }

        private const string ACHIEVEMENT_ID = "achievement_id";
        /// <summary>
        /// Sent as a boxed int under achievement_id; an unset field sends 0.
        /// </summary>
        public int achievementId;
    }
}
