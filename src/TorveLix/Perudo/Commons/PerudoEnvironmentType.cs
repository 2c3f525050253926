namespace TorveLix.Perudo.Commons
{
    /// <summary>
    /// Video available for pad
    /// </summary>
    public enum PerudoEnvironmentType
    {
        /// <summary>
        /// Implicit values 0 to 6 follow declaration order. Inserting a member shifts every later
        /// value.
        /// </summary>
        Tavern, Boat, Beach, Jungle, Temple, TempleJade, TempleGold
    }
}
