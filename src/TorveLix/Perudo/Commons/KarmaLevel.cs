namespace TorveLix.Perudo.Commons
{
    /// <summary>
    /// Karma level of perudo player. Affect the chance to have some unplanned emote
    /// </summary>
    public enum KarmaLevel
    {
        /// <summary>
        /// Values 0 to 4 rise with karma, so levels can be compared numerically.
        /// </summary>
        VeryLow = 0,
        Low = 1,
        Medium = 2,
        High = 3,
        VeryHigh = 4
    }
}
