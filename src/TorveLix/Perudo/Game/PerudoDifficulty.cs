/*
 * Difficulty levels easy, medium and hard, numbered zero to two.
 */
namespace TorveLix.Perudo.Game
{
    public enum PerudoDifficulty
    {
        Easy,
        Medium,
        Hard
    }
}
