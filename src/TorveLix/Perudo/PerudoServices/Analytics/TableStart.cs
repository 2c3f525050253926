/*
 * Reports a table being launched and links the lobby session to the match session id. Values
 * builds a ten-entry dictionary on every read. It sends the launch method as its enum name, and
 * the slot, human and AI counts, clock and table flags as given.
 */
namespace TorveLix.Perudo.PerudoServices.Analytics
{
    using System.Collections.Generic;
    using quarefen.services.analytics;

    public class TableStart : AnalyticsEvent
    {
        public override string EventKey
        {
            get { return "TABLE_START"; }
        }

        public override Dictionary<string, object> Values
        {
            get
            {
                Dictionary<string, object> data = new Dictionary<string, object>();

                data.Add(LOBBY_SESSION_ID, lobbySessionId);

                data.Add(MATCH_SESSION_ID, matchSessionId);

                data.Add(LAUNCH_METHOD, launchMethod.ToString());

                // Slots, humans and AI are separate fields copied as given; nothing here checks
                // that humans plus AI fit within the slots.
                data.Add(PLAYER_COUNT_SLOTS, playerCountSlots);

                data.Add(PLAYER_COUNT_HUMAN, playerCountHuman);

                data.Add(PLAYER_COUNT_AI, playerCountAI);

                data.Add(PLAYER_CLOCK_SEC, playerClockSec);

                // The three table flags go out as booleans under the same keys TableStop and
                // MatchStopOnline use.
                data.Add(IS_ASYNCHRONOUS, isAsynchronous);

                data.Add(IS_PRIVATE, isPrivate);

                data.Add(IS_RANKED, isRanked);

                return data;
            }
        }

        private const string LOBBY_SESSION_ID = "lobby_session_id";
        public string lobbySessionId;

        private const string MATCH_SESSION_ID = "match_session_id";
        /// <summary>
        /// long, the same type MatchStopOnline and TableStop use for this key, so ids from the
        /// three events carry one numeric type.
        /// </summary>
        public long matchSessionId;

        private const string LAUNCH_METHOD = "launch_method";
        public TableLaunchMethod launchMethod;

        private const string PLAYER_COUNT_SLOTS = "player_count_slots";
        public int playerCountSlots;

        private const string PLAYER_COUNT_HUMAN = "player_count_human";
        public int playerCountHuman;

        private const string PLAYER_COUNT_AI = "player_count_ai";
        public int playerCountAI;

        private const string PLAYER_CLOCK_SEC = "player_clock_sec";
        /// <summary>
        /// int here, while TableStop and MatchStopOnline store the same key as long.
        /// </summary>
        public int playerClockSec;

        private const string IS_ASYNCHRONOUS = "is_asynchronous";
        public bool isAsynchronous;

        private const string IS_PRIVATE = "is_private";
        public bool isPrivate;

        private const string IS_RANKED = "is_ranked";
        public bool isRanked;
    }
}
