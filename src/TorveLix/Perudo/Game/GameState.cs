/*
 * Coarse game phases: round start, player turn, game end.
 */
namespace TorveLix.Perudo.Game
{
    public enum GameState
    {
        RoundStart,
        PlayerTurn,
        GameEnd
    }
}
