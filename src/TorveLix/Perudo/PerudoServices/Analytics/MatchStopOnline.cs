/*
 * Reports the end of an online match under the same MATCH_STOP key as MatchStopOffline. Values
 * builds a twenty-entry dictionary on each read. Unlike the offline event, it takes the human
 * count straight from a field, fixes the AI count at zero, uses a long match session id, and adds
 * asynchronous, private and ranked flags.
 */
namespace TorveLix.Perudo.PerudoServices.Analytics
{
    using System.Collections.Generic;
    using TorveLix.Perudo.Game;
    using quarefen.services.analytics;

    public class MatchStopOnline : AnalyticsEvent
    {
        public override string EventKey
        {
            get { return "MATCH_STOP"; }
        }

        public override Dictionary<string, object> Values
        {
            get
            {
                Dictionary<string, object> data = new Dictionary<string, object>();

                data.Add(MATCH_SESSION_ID, matchSessionId);

                data.Add(LOBBY_SESSION_ID, lobbySessionId);

                data.Add(MODE, mode.ToString());

                data.Add(MAP_ID, mapID);

                // Taken as the caller set it; nothing here derives it from mode.
                data.Add(PLAYER_COUNT_HUMAN, playerCountHuman);

                // A literal 0 boxed as int, so every online match reports no AI players whatever
                // the mode.
                data.Add(PLAYER_COUNT_AI, 0);

                data.Add(PLAYER_PLAYORDER, playerPlayOrder);

                data.Add(TIME_ACTIVE_SEC, timeActiveSec);

                data.Add(END_REASON, endReason.ToString());

                data.Add(PLAYER_RESULT, playerResult.ToString());

                data.Add(PLAYER_CLOCK_SEC, playerClockSec);

                // Sent for online matches too; an unset field sends the name of the
                // PerudoDifficulty zero member.
                data.Add(DIFFICULTY, difficulty.ToString());

                data.Add(IS_ONLINE, isOnline);

                data.Add(IS_TUTORIAL, isTutorial);

                data.Add(IS_ASYNCHRONOUS, isAsynchronous);

                data.Add(IS_PRIVATE, isPrivate);

                data.Add(IS_RANKED, isRanked);

                data.Add(TURN_COUNT, turnCount);

                data.Add(CUP_SKIN, cupSkin);

                data.Add(DICE_SKIN, diceSkin);

                return data;
            }
        }

        private const string MATCH_SESSION_ID = "match_session_id";
        /// <summary>
        /// long here rather than string as in MatchStopOffline, so readers of MATCH_STOP get a
        /// boxed long for this key from online matches. It has the same type TableStart and
        /// TableStop use.
        /// </summary>
        public long matchSessionId;

        private const string LOBBY_SESSION_ID = "lobby_session_id";
        public string lobbySessionId;

        private const string MODE = "mode";
        public GameMode mode;

        private const string MAP_ID = "map_id";
        public int mapID;

        private const string PLAYER_COUNT_HUMAN = "player_count_human";
        public int playerCountHuman;

        /// <summary>
        /// No field backs this key; Values always sends 0 for it.
        /// </summary>
        private const string PLAYER_COUNT_AI = "player_count_ai";

        private const string PLAYER_PLAYORDER = "player_playorder";
        public int playerPlayOrder;

        private const string TIME_ACTIVE_SEC = "time_active_sec";
        public float timeActiveSec;

        private const string END_REASON = "end_reason";
        public MatchEndReason endReason;

        private const string PLAYER_RESULT = "player_result";
        public PlayerResult playerResult;

        private const string PLAYER_CLOCK_SEC = "player_clock_sec";
        /// <summary>
        /// long here, while MatchStopOffline uses int for the same key.
        /// </summary>
        public long playerClockSec;

        private const string DIFFICULTY = "difficulty";
        public PerudoDifficulty difficulty;

        private const string IS_ONLINE = "is_online";
        public bool isOnline;

        private const string IS_TUTORIAL = "is_tutorial";
        public bool isTutorial;

        private const string IS_ASYNCHRONOUS = "is_asynchronous";
        public bool isAsynchronous;

        private const string IS_PRIVATE = "is_private";
        public bool isPrivate;

        private const string IS_RANKED = "is_ranked";
        public bool isRanked;

        private const string TURN_COUNT = "turn_count";
        public int turnCount;

        private const string CUP_SKIN = "cup_skin";
        public string cupSkin;

        private const string DICE_SKIN = "dice_skin";
        public string diceSkin;
    }
}
