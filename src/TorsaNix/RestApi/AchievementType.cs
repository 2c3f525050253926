/*
 * Achievement categories with explicit numbers; Null is the last value, 4.
 */
namespace TorsaNix.RestApi
{
    public enum AchievementType
    {
        Normal = 0,
        Officer = 1,
        Event = 2,
        Community = 3,
        Null = 4
    }
}
