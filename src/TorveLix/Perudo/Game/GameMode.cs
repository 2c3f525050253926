/*
 * Ways to play: pass and play, solo, online, or tutorial.
 */
namespace TorveLix.Perudo.Game
{
    public enum GameMode
    {
        PassAndPlay,
        Solo,
        Online,
        Tutorial
    }
}
