/*
 * Analytics reasons for an unlock: account connection, achievement, shop, or map.
 */
namespace TorveLix.Perudo.PerudoServices.Analytics
{
    public enum UnlockReason
    {
        connect_facebook,
        connect_torsanix,
        achievement_unlocked,
        shop,
        map
    }
}
