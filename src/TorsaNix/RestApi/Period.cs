/*
 * Lower-case time periods: day, week, or ever.
 */
namespace TorsaNix.RestApi
{
    public enum Period
    {
        day,
        week,
        ever
    }
}
