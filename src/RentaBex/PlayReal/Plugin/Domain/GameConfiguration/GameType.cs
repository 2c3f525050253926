/*
 * Game kinds: none, local, distant or replay; None is zero.
 */
namespace RentaBex.PlayReal.Plugin.Domain.GameConfiguration
{
    public enum GameType
    {
        None,
        Local, 
        Distant,
        Replay
    }
}
