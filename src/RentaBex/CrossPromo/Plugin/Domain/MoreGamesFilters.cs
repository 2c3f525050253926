/*
 * Cross-promo game filters; None is -1, so Featured is zero.
 */
namespace RentaBex.CrossPromo.Plugin.Domain
{
    public enum MoreGamesFilters
    {
        None = -1,
        Featured = 0,
        Gamer = 1,
        Family = 2,
        Board = 3,
    }
}
