/*
 * Game event kinds: roll, bid, dudo and calza.
 */
namespace TorveLix.Perudo.Game
{
    public enum GameEventType
    {
        Roll,
        Bid,
        Dudo,
        Calza
    }
}
