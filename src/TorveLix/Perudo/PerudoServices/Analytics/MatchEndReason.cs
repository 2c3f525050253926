/*
 * Analytics reasons a match ended, from quitting to completion.
 */
namespace TorveLix.Perudo.PerudoServices.Analytics
{
    public enum MatchEndReason
    {
        quit,
        restart,
        network_error,
        match_completed
    }
}
