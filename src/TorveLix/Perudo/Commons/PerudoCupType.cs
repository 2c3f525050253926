/*
 * Twelve cup styles, numbered from zero with Standard first.
 */
namespace TorveLix.Perudo.Commons
{
    public enum PerudoCupType
    {
        Standard, Cannonball, Captain, Inca, Corsaire, Kraken, Leviathan, Shark, Skull, Vaudou, Pirate, Official
    }
}
