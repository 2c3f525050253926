/*
 * Game manager phases from round start through turns to end, outcome, error.
 */
namespace TorveLix.Perudo.Game
{
    public enum GameManagerState
    {
        StartRound,
        Roll,
        PlayerTurn,
        ChangeTurn,
        End,
        Outcome,
        Error
    }
}
