/*
 * Analytics reasons a table ended, including a kick and time running out.
 */
namespace TorveLix.Perudo.PerudoServices.Analytics
{
    public enum TableEndReason
    {
        quit,
        kick,
        network_error,
        time_up,
        match_completed
    }
}
