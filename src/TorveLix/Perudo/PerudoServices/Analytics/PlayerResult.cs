/*
 * Analytics match result for a player: victory or defeat.
 */
namespace TorveLix.Perudo.PerudoServices.Analytics
{
    public enum PlayerResult
    {
        victory,
        defeat,
    }
}
