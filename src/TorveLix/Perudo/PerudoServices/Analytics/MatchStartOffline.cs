/*
 * Analytics MATCH_START event for offline matches. The caller fills the public fields, and Values
 * builds a fresh dictionary on each read, sending enums by name. The human and AI player counts
 * are derived from totalPlayerCount and the mode, not stored.
 */
using System.Collections.Generic;
using TorveLix.Perudo.Game;
using TorveLix.Perudo.PerudoServices;
using quarefen.services.analytics;

namespace TorveLix.Perudo.PerudoServices.Analytics
{
    public class MatchStartOffline : AnalyticsEvent
    {
        private const string MATCH_SESSION_ID = "match_session_id";
        public string matchSessionId;
        private const string LOBBY_SESSION_ID = "lobby_session_id";
        public string lobbySessionId;
        private const string MODE = "mode";
        public GameMode mode;
        private const string MAP_ID = "map_id";
        public int mapID;
        private const string PLAYER_COUNT_HUMAN = "player_count_human";
        private const string PLAYER_COUNT_AI = "player_count_ai";
        /// <summary>
        /// Read only through HumanPlayerCount and AIPlayerCount, never sent directly.
        /// </summary>
        public int totalPlayerCount;
        private const string PLAYER_PLAYORDER = "player_playorder";
        public int playerPlayOrder;
        private const string LAUNCH_METHOD = "launch_method";
        public MatchLaunchMethod launchMethod;
        private const string PLAYER_CLOCK_SEC = "player_clock_sec";
        public int playerClockSec;
        private const string DIFFICULTY = "difficulty";
        public PerudoDifficulty difficulty;
        private const string IS_ONLINE = "is_online";
        public bool isOnline;
        private const string IS_TUTORIAL = "is_tutorial";
        public bool isTutorial;
        private const string CUP_SKIN = "cup_skin";
        public string cupSkin;
        private const string DICE_SKIN = "dice_skin";
        public string diceSkin;


        public override string EventKey => "MATCH_START";

        public override Dictionary<string, object> Values => new Dictionary<string, object>
        {
            {MATCH_SESSION_ID, matchSessionId},
            {LOBBY_SESSION_ID, lobbySessionId},
            {MODE, mode.ToString()},
            {MAP_ID, mapID},
            {PLAYER_COUNT_HUMAN, HumanPlayerCount() },
            {PLAYER_COUNT_AI, AIPlayerCount() },
            {PLAYER_PLAYORDER, playerPlayOrder},
            {LAUNCH_METHOD, launchMethod.ToString()},
            {PLAYER_CLOCK_SEC, playerClockSec},
            {DIFFICULTY, difficulty.ToString()},
            {IS_ONLINE, isOnline},
            {IS_TUTORIAL, isTutorial},
            {CUP_SKIN, cupSkin},
            {DICE_SKIN, diceSkin},
        };


        /// <summary>
        /// In Solo or Tutorial one player is human and the rest are AI: four players give human 1
        /// and AI 3. In any other mode four players give human 4 and AI 0.
        /// </summary>
        private int HumanPlayerCount()
        {
            if (mode == GameMode.Solo || mode == GameMode.Tutorial)
            {
                return 1;
            }
            else
            {
                return totalPlayerCount;
            }
        }
        
        private int AIPlayerCount()
        {
            if (mode == GameMode.Solo || mode == GameMode.Tutorial)
            {
                return totalPlayerCount - 1;
            }
            else
            {
                return 0;
            }
        }
    }
}
