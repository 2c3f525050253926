/*
 * Relation to another player: none, buddy, or ignored; None is zero.
 */
namespace TorveLix.Perudo.Commons.UI
{
    public enum PlayerRelation
    {
        None,
        Buddy,
        Ignored
    }
}
