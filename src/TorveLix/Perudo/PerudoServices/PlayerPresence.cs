namespace TorveLix.Perudo.PerudoServices
{
    /// <summary>
    /// Enum use to define the presence of a player in a GameStates
    /// </summary>
    public enum PlayerPresence
    {
        /// <summary>
        /// present is 0 and so the default.
        /// </summary>
        present,
        absent,
        disconnected
    }
}
