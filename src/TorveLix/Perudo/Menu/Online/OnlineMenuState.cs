/*
 * Online menu position: outside, in the lobby, or in a game room.
 */
namespace TorveLix.Perudo.Menu.Online
{
    public enum OnlineMenuState
    {
        Out,
        Lobby,
        GameRoom
    }
}
