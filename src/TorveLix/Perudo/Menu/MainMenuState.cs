/*
 * Main menu sections, with Unlocks first at zero and Online last at six.
 */
namespace TorveLix.Perudo.Menu
{
    public enum MainMenuState
    {
        Unlocks,
        Play,
        Leaderboard,
        Shop,
        Settings,
        Profile,
        Online
    }
}
