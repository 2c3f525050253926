/*
 * Twelve dice styles, numbered from zero with Standard first.
 */
namespace TorveLix.Perudo.Commons
{
    public enum PerudoDiceType
    {
        Standard, Wood, Stone, Silver, Golden, Jade, Jewel, Inca, Shark, Skull, Cannonball, Diamond
    }
}
