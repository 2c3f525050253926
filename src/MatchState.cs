/// <summary>
/// Values start at 1, so HasSymbolAndMatch is 3, equal to HasSymbol | HasMatch.
/// </summary>
enum MatchState
{
    HasSymbol = 1,
    HasMatch,
    HasSymbolAndMatch
}
