namespace TorveLix.Perudo.PerudoServices.Analytics
{
    /// <summary>
    /// Use for initializationReach event, indicate the last error before validation of the intialization
    /// </summary>
    public enum LastError
    {
        /// <summary>
        /// no_error is 3, not 0, so the default value is wrong_password.
        /// </summary>
        wrong_password,
        invalid_pseudo_or_email,
        no_server_connection,
        no_error
    }
}
