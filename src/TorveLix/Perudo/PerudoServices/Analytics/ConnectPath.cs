/*
 * Analytics values for how a connection started, in lower snake case.
 */
namespace TorveLix.Perudo.PerudoServices.Analytics
{
    public enum ConnectPath
    {
        organic,
        incentive,
        incentive_challenge_hiscore,
        enter_online,
        automatic
    }
}
