/*
 * Eight analytics ways a match was launched; some names use camelCase.
 */
namespace TorveLix.Perudo.PerudoServices.Analytics
{
    public enum MatchLaunchMethod
    {
        create,
        join,
        resume,
        matchmaking,
        inviteSent,
        inviteReceived,
        previousMap,
        restart
    }
}
