/*
 * App game states in upper case, from CREATING through SETUP and READY to RUNNING.
 */
namespace TorveLix.Perudo.PerudoServices
{
    /// <summary>
    /// States app
    /// </summary>
    public enum AppGameState
    {
        CREATING,
        PREGAME,
        SETUP,
        READY,
        RUNNING
    }

}
