/*
 * Ranking kinds, kept lower case: established or provisional.
 */
namespace TorsaNix.RestApi
{
    public enum RankingType
    {
        established,
        provisional
    }
}
