/*
 * Profile menu tabs: badge, profile, achievements, cups, dice, avatars.
 */
namespace TorveLix.Perudo.Menu.UI
{
    public enum ProfileMenuState
    {
        Badge,
        Profile,
        Achievements,
        Cups,
        Dices,
        Avatars
    }
}
