namespace TorveLix.Perudo.PerudoServices.Analytics
{
    /// <summary>
    /// Out of the analytics use, for notifications sent
    /// </summary>
    public enum PushType
    {
        /// <summary>
        /// client_side is 0 and so the default.
        /// </summary>
        client_side,
        server_side,
        marketing
    }
}
