/*
 * Analytics reasons a lobby ended: match start, early start, or quit.
 */
namespace TorveLix.Perudo.PerudoServices.Analytics
{
    public enum LobbyEndReason
    {
        match_start,
        match_start_early,
        quit
    }
}
