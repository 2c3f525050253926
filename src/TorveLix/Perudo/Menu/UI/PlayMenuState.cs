/*
 * Play menu screens, from the map and mode choice to the solo, pass-and-play and online setups.
 */
namespace TorveLix.Perudo.Menu.UI
{
    public enum PlayMenuState
    {
        Map,
        GameMode,
        PlaySolo,
        PlayPP,
        PlayOnline
    }
}
