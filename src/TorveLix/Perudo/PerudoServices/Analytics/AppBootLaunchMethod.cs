namespace TorveLix.Perudo.PerudoServices.Analytics
{
    /// <summary>
    /// How app has been launched
    /// </summary>
    public enum AppBootLaunchMethod
    {
        /// <summary>
        /// boot is 0 and so the default.
        /// </summary>
        boot,
        resume,
        notification
    }
}
