/*
 * Achievement lifecycle states with explicit values; Null is a separate value, 3.
 */
namespace TorsaNix.RestApi
{
    public enum AchievementStatus
    {
        New = 0,
        Active = 1,
        Retired = 2,
        Null = 3
    }
}
