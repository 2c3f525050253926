/*
 * Thirteen avatar identifiers in snake case, numbered from zero in declaration order, so
 * reordering changes every later value.
 */
namespace TorveLix.Perudo.Commons
{
    public enum PerudoAvatar
    {
        john_evans,
        anne_bonnie,
        jean_laffite,
        elisabeth_alort,
        mary_read,
        adewale,
        logaird,
        short_tom_cooper,
        atahualpa,
        blackbeard,
        fallen_corsair,
        quint_jones,
        shing_shi
    }
}
