/*
 * Shared string and number constants, plus a per-run session id.
 */
using System;

namespace TorveLix.Perudo
{
    public static class PerudoConstants
    {
        public const string CREATE_ASSET_MENU = "Perudo";
        public const string CREATE_SERVICE_ASSET_MENU = "Perudo/Services";
        public const string GAME_ID = "PeruBlack";

        public const string GLOBAL_LEADERBOARD = "Global";
        public const float FAST_FORWARD_TIMESCALE = 2.0f;
        public const string UNKNOWN_PIRATE = "Unknown Pirate";
        
        public const string VERSION_NUMBER = "version_number";
        /// <summary>
        /// Same key that ApplicationManager checks and writes for the first-run tutorial.
        /// </summary>
        public const string FTUE = "FTUE";

        private static string sessionId;
        /// <summary>
        /// Created on first read and reused for the rest of the run.
        /// </summary>
        public static string SESSION_ID
        {
            get
            {
                if (string.IsNullOrEmpty(sessionId))
                {
                    sessionId = Guid.NewGuid().ToString();
                }

                return sessionId;
            }
        }

        /// <summary>
        /// Replaces the id at once instead of waiting for the next read.
        /// </summary>
        public static void ResetSessionId()
        {
            sessionId = Guid.NewGuid().ToString();
        }
    }
}
