/*
 * Analytics buddy actions in lower case: add, remove, invite, ignore.
 */
namespace TorveLix.Perudo.PerudoServices.Analytics
{
    public enum BuddyAction
    {
        add,
        remove,
        invite,
        ignore
    }
}
