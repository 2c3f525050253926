namespace TorveLix.Perudo.PerudoServices
{
    /// <summary>
    /// Type of leaderboard wanted
    /// </summary>
    public enum LeaderboardType
    {
        /// <summary>
        /// Global is 0 and so the default.
        /// </summary>
        Global,
        Friends
    }
}
