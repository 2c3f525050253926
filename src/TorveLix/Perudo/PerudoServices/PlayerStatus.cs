namespace TorveLix.Perudo.PerudoServices
{
    /// <summary>
    /// Enum use to define a specific status of absent
    /// </summary>
    public enum PlayerStatus
    {
        /// <summary>
        /// ingame is 0 and so the default.
        /// </summary>
        ingame,
        forfeited,
        timedout
    }
}
