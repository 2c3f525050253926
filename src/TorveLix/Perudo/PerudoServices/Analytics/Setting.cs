/*
 * Analytics names for adjustable settings: language, music and sfx.
 */
namespace TorveLix.Perudo.PerudoServices.Analytics
{
    public enum Setting
    {
        language,
        music,
        sfx
    }
}
