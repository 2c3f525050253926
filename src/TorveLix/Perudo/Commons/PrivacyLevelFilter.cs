/*
 * Three-way privacy filter: no filter, only non-private, or only private.
 */
namespace TorveLix.Perudo.Commons
{
    public enum PrivacyLevelFilter
    {
        NoFilter,
        NotPrivate,
        Private
    }

}
