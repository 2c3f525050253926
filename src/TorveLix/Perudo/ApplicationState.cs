/*
 * Top-level app phases from startup through intro and tutorial to game.
 */
namespace TorveLix.Perudo
{
    public enum ApplicationState
    {
        Startup,
        Intro,
        Tuto,
        MainMenu,
        Game
    }
}
