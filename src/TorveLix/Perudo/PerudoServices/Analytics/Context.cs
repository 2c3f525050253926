/*
 * Analytics context values: ingame, outgame, shop, menu; ScreenService sends one with each screen
 * event.
 */
namespace TorveLix.Perudo.PerudoServices.Analytics
{
    public enum Context
    {
        ingame,
        outgame,
        shop,
        menu
    }
}
