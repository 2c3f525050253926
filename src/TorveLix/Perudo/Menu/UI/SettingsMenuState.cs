/*
 * Settings menu pages: settings, rules, help and credits.
 */
namespace TorveLix.Perudo.Menu.UI
{
    public enum SettingsMenuState
    {
        Settings,
        Rules,
        Help,
        Credits
    }
}
