/*
 * Achievement uniqueness modes numbered 0 to 3, with Null last.
 */
namespace TorsaNix.RestApi
{
    public enum AchievementUnicity
    {
        All = 0,
        First = 1, 
        Float = 2,
        Null = 3
    }
}
