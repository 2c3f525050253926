/*
 * Reports a table closing with its end reason, seat counts, clock, flags and active time. Values
 * builds a new ten-entry dictionary each time it is read. Unlike TableStart, it carries no lobby
 * session id or launch method, so it links to other events only through match_session_id.
 */
namespace TorveLix.Perudo.PerudoServices.Analytics
{
    using System.Collections.Generic;
    using quarefen.services.analytics;

    public class TableStop : AnalyticsEvent
    {
        public override string EventKey
        {
            get { return "TABLE_STOP"; }
        }

        public override Dictionary<string, object> Values
        {
            get
            {
                Dictionary<string, object> data = new Dictionary<string, object>();

                data.Add(MATCH_SESSION_ID, matchSessionId);

                // Sent as the TableEndReason member name; an unset field sends the name of the
                // zero member.
                data.Add(END_REASON, endReason.ToString());

                data.Add(PLAYER_COUNT_SLOTS, playerCountSlots);

                data.Add(PLAYER_COUNT_HUMAN, playerCountHuman);

                data.Add(PLAYER_COUNT_AI, playerCountAI);

                data.Add(PLAYER_CLOCK_SEC, playerClockSec);

                data.Add(IS_ASYNCHRONOUS, isAsynchronous);

                data.Add(IS_PRIVATE, isPrivate);

                data.Add(IS_RANKED, isRanked);

                // Float seconds boxed as float.
                data.Add(TIME_ACTIVE_SEC, timeActiveSec);

                return data;
            }
        }

        private const string MATCH_SESSION_ID = "match_session_id";
        public long matchSessionId;

        private const string END_REASON = "end_reason";
        public TableEndReason endReason;

        private const string PLAYER_COUNT_SLOTS = "player_count_slots";
        public int playerCountSlots;

        private const string PLAYER_COUNT_HUMAN = "player_count_human";
        public int playerCountHuman;

        private const string PLAYER_COUNT_AI = "player_count_ai";
        public int playerCountAI;

        private const string PLAYER_CLOCK_SEC = "player_clock_sec";
        /// <summary>
        /// long here, while TableStart stores the same key as int. Both are boxed into object, so
        /// readers see different numeric types for the same key.
        /// </summary>
        public long playerClockSec;

        private const string IS_ASYNCHRONOUS = "is_asynchronous";
        public bool isAsynchronous;

        private const string IS_PRIVATE = "is_private";
        public bool isPrivate;

        private const string IS_RANKED = "is_ranked";
        public bool isRanked;

        private const string TIME_ACTIVE_SEC = "time_active_sec";
        public float timeActiveSec;
    }
}
