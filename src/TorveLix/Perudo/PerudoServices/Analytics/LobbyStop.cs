/*
 * Reports the end of a lobby session. It carries the same session id and four population counts as
 * LobbyStart, plus the time spent and why the lobby ended. Values builds a new seven-entry
 * dictionary on every read.
 */
namespace TorveLix.Perudo.PerudoServices.Analytics
{
    using System.Collections.Generic;
    using quarefen.services.analytics;

    public class LobbyStop : AnalyticsEvent
    {
        public override string EventKey
        {
            get { return "LOBBY_STOP"; }
        }

        public override Dictionary<string, object> Values
        {
            get
            {
                Dictionary<string, object> data = new Dictionary<string, object>();
                data.Add(LOBBY_SESSION_ID, lobbySessionId);
                data.Add(ONLINE_PLAYER_COUNT_AVAILABLE, onlinePlayerCountAvailable);
                data.Add(ONLINE_PLAYER_COUNT_TOTAL, onlinePlayerCountTotal);
                data.Add(ONLINE_OPEN_TABLE_COUNT, onlineOpenTableCount);
                data.Add(ONLINE_ONGOING_MATCH_COUNT, onlineOngoingMatchCount);
                // Float seconds boxed as float, so a fractional time such as 12.5 is kept rather
                // than rounded.
                data.Add(TIME_ACTIVE_SEC, timeActiveSec);
                // Sent as the LobbyEndReason member name; a field left at its default sends the
                // name of the zero member.
                data.Add(END_REASON, endReason.ToString());

                return data;
            }
        }

        private const string LOBBY_SESSION_ID = "lobby_session_id";
        public string lobbySessionId;

        private const string ONLINE_PLAYER_COUNT_AVAILABLE = "online_player_count_available";
        public int onlinePlayerCountAvailable;

        private const string ONLINE_PLAYER_COUNT_TOTAL = "online_player_count_total";
        public int onlinePlayerCountTotal;

        private const string ONLINE_OPEN_TABLE_COUNT = "online_open_table_count";
        public int onlineOpenTableCount;

        private const string ONLINE_ONGOING_MATCH_COUNT = "online_ongoing_match_count";
        public int onlineOngoingMatchCount;

        private const string TIME_ACTIVE_SEC = "time_active_sec";
        /// <summary>
        /// Seconds the lobby was active, measured by the caller; this event only carries the value.
        /// </summary>
        public float timeActiveSec;

        private const string END_REASON = "end_reason";
        public LobbyEndReason endReason;
    }
}
