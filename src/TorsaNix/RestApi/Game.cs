/*
 * Lower-case game product tags and game statuses; the statuses have explicit values 0 to 4.
 */
namespace TorsaNix.RestApi
{
    public enum GameProductTag
    {
        featured,
        gamer,
        family,
        board
    }

    public enum GameStatus
    {
        reserved = 0,
        ended = 1,
        disconnected = 2,
        proposed = 3,
        scheduled = 4,
    }
}
