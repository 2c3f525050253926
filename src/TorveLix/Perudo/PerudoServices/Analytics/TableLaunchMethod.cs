/*
 * Analytics ways a table was opened: create, automatch, join, or a received invite.
 */
namespace TorveLix.Perudo.PerudoServices.Analytics
{
    public enum TableLaunchMethod
    {
        create,
        create_automatch,
        join,
        inviteReceived
    }
}
