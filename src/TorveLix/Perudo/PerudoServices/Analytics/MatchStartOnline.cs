/*
 * Analytics MATCH_START event for online matches. It uses the same key and shared field names as
 * the offline event, but the match session id is a long, and it adds asynchronous, private, ranked
 * and observable flags. The human count is set by the caller, and the AI count is always sent as
 * 0.
 */
using System.Collections.Generic;
using TorveLix.Perudo.Game;
using TorveLix.Perudo.PerudoServices;
using quarefen.services.analytics;

namespace TorveLix.Perudo.PerudoServices.Analytics
{
    public class MatchStartOnline : AnalyticsEvent
    {
        private const string MATCH_SESSION_ID = "match_session_id";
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
        /// This key has no field; Values sends a fixed 0 under it.
        /// </summary>
        private const string PLAYER_COUNT_AI = "player_count_ai";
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
        private const string IS_ASYNCHRONOUS = "is_asynchronous";
        public bool isAsynchronous;
        private const string IS_PRIVATE = "is_private";
        public bool isPrivate;
        private const string IS_RANKED = "is_ranked";
        public bool isRanked;
        private const string CUP_SKIN = "cup_skin";
        public string cupSkin;
        private const string DICE_SKIN = "dice_skin";
        public string diceSkin;
        private const string IS_OBSERVABLE = "is_observable";
        public bool isObservable;

        /// <summary>
        /// Same key as the offline match-start event, so the two are told apart by their values,
        /// such as is_online.
        /// </summary>
        public override string EventKey => "MATCH_START";

        public override Dictionary<string, object> Values => new Dictionary<string, object>
        {
            {MATCH_SESSION_ID, matchSessionId},
            {LOBBY_SESSION_ID, lobbySessionId},
            {MODE, mode.ToString()},
            {MAP_ID, mapID},
            {PLAYER_COUNT_HUMAN, playerCountHuman},
            {PLAYER_COUNT_AI, 0},
            {PLAYER_PLAYORDER, playerPlayOrder},
            {LAUNCH_METHOD, launchMethod.ToString()},
            {PLAYER_CLOCK_SEC, playerClockSec},
            {DIFFICULTY, difficulty.ToString()},
            {IS_ONLINE, isOnline},
            {IS_TUTORIAL, isTutorial},
            {IS_ASYNCHRONOUS, isAsynchronous},
            {IS_PRIVATE, isPrivate},
            {IS_RANKED, isRanked},
            {CUP_SKIN, cupSkin},
            {DICE_SKIN, diceSkin},
            {IS_OBSERVABLE, isObservable},

        };


    }
}
