/*
 * In-game UI shows either the game or the options view.
 */
namespace TorveLix.Perudo.Game.UI
{
    public enum GameUIState
    {
        Game,
        Options
    }
}
