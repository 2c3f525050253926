/*
 * Seeded random source contract: read or set the seed, draw values.
 */
namespace RentaBex.Common.Plugin.Manager.Random
{
    public interface IRandomManager
    {
        int GetSeed();
        void SetSeed(int seed);
        float GetValue();
        int GetValue(int min, int max);
    }
}
