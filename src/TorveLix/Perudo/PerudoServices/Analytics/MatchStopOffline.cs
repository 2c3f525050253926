/*
 * Reports the end of a match played offline. Values assembles seventeen entries from the public
 * fields and derives the human and AI player counts from mode and totalPlayerCount through two
 * helper methods. It shares the MATCH_STOP key and most payload keys with MatchStopOnline, but its
 * match session id is a string and its clock is an int.
 */
namespace TorveLix.Perudo.PerudoServices.Analytics
{
    using System.Collections.Generic;
    using TorveLix.Perudo.Game;
    using quarefen.services.analytics;

    public class MatchStopOffline : AnalyticsEvent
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

                // Computed at read time, so changing mode or totalPlayerCount after the fields are
                // set changes both counts in the next payload.
                data.Add(PLAYER_COUNT_HUMAN, HumanPlayerCount());

                data.Add(PLAYER_COUNT_AI, AIPlayerCount());

                data.Add(PLAYER_PLAYORDER, playerPlayOrder);

                data.Add(TIME_ACTIVE_SEC, timeActiveSec);

                data.Add(END_REASON, endReason.ToString());

                data.Add(PLAYER_RESULT, playerResult.ToString());

                data.Add(PLAYER_CLOCK_SEC, playerClockSec);

                data.Add(DIFFICULTY, difficulty.ToString());

                data.Add(IS_ONLINE, isOnline);

                // Copied from its own field and independent of mode, so Tutorial mode with
                // isTutorial left false is sent that way.
                data.Add(IS_TUTORIAL, isTutorial);

                data.Add(TURN_COUNT, turnCount);

                data.Add(CUP_SKIN, cupSkin);

                data.Add(DICE_SKIN, diceSkin);

                return data;
            }
        }

        /// <summary>
        /// Solo and Tutorial count a single human, and any other mode counts every player as human.
        /// For example, Solo with totalPlayerCount 4 gives 1, and any other mode with 4 gives 4.
        /// </summary>
        private int HumanPlayerCount()
        {
            return mode == GameMode.Solo || mode == GameMode.Tutorial ? 1 : totalPlayerCount;
        }

        /// <summary>
        /// The counterpart of HumanPlayerCount, so the two add up to totalPlayerCount. Solo or
        /// Tutorial with 4 players gives 3 AI, and any other mode gives 0 AI.
        /// </summary>
        private int AIPlayerCount()
        {
            return mode == GameMode.Solo || mode == GameMode.Tutorial ? totalPlayerCount - 1 : 0;
        }

        private const string MATCH_SESSION_ID = "match_session_id";
        public string matchSessionId;

        private const string LOBBY_SESSION_ID = "lobby_session_id";
        public string lobbySessionId;

        private const string MODE = "mode";
        public GameMode mode;

        private const string MAP_ID = "map_id";
        public int mapID;

        /// <summary>
        /// No field backs this key; its value comes from HumanPlayerCount.
        /// </summary>
        private const string PLAYER_COUNT_HUMAN = "player_count_human";

        private const string PLAYER_COUNT_AI = "player_count_ai";
        /// <summary>
        /// Total seats including the human. Only the two count helpers read it, and it is never
        /// sent under its own key.
        /// </summary>
        public int totalPlayerCount;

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
        /// int here, while MatchStopOnline stores the same key as long.
        /// </summary>
        public int playerClockSec;

        private const string DIFFICULTY = "difficulty";
        public PerudoDifficulty difficulty;

        private const string IS_ONLINE = "is_online";
        public bool isOnline;

        private const string IS_TUTORIAL = "is_tutorial";
        public bool isTutorial;

        private const string TURN_COUNT = "turn_count";
        public int turnCount;

        private const string CUP_SKIN = "cup_skin";
        public string cupSkin;

        private const string DICE_SKIN = "dice_skin";
        public string diceSkin;
    }
}
