/*
 * Captures lobby population figures when a lobby session begins. Each read of Values copies the
 * session id and four counts into a new dictionary. Its five keys match the first five of
 * LobbyStop, so the two events can be joined on lobby_session_id and their counts compared.
 */
namespace TorveLix.Perudo.PerudoServices.Analytics
{
    using System.Collections.Generic;
    using quarefen.services.analytics;

    public class LobbyStart : AnalyticsEvent
    {
        public override string EventKey
        {
            get { return "LOBBY_START"; }
        }

        public override Dictionary<string, object> Values
        {
            get
            {
                Dictionary<string, object> data = new Dictionary<string, object>();
                data.Add(LOBBY_SESSION_ID, lobbySessionId);
                // Counts are copied as given; nothing here checks that the available count stays
                // at or below the total.
                data.Add(ONLINE_PLAYER_COUNT_AVAILABLE, onlinePlayerCountAvailable);
                data.Add(ONLINE_PLAYER_COUNT_TOTAL, onlinePlayerCountTotal);
                data.Add(ONLINE_OPEN_TABLE_COUNT, onlineOpenTableCount);
                data.Add(ONLINE_ONGOING_MATCH_COUNT, onlineOngoingMatchCount);

                return data;
            }
        }

        private const string LOBBY_SESSION_ID = "lobby_session_id";
        /// <summary>
        /// Copied unchanged; a null id is sent as a null value.
        /// </summary>
        public string lobbySessionId;

        private const string ONLINE_PLAYER_COUNT_AVAILABLE = "online_player_count_available";
        public int onlinePlayerCountAvailable;

        private const string ONLINE_PLAYER_COUNT_TOTAL = "online_player_count_total";
        public int onlinePlayerCountTotal;

        private const string ONLINE_OPEN_TABLE_COUNT = "online_open_table_count";
        public int onlineOpenTableCount;

        private const string ONLINE_ONGOING_MATCH_COUNT = "online_ongoing_match_count";
        public int onlineOngoingMatchCount;
    }
}
