/*
 * A list of leaderboard players, together with one pending page request for each of two sources.
 */
using quarefen.VSS;
using System;

namespace TorveLix.Perudo.PerudoServices
{
    public class Leaderboard : ListModel<LeaderboardPlayer>
    {
        public LeaderboardType type;

        /// <summary>
        /// Each of these fields holds the call that fetches the next page. Null means no page is
        /// left for that source.
        /// </summary>
        public Action<Action<TorsaNix.RestApi.PaginatedResult<TorsaNix.RestApi.GameLeaderboard.Player>, TorsaNix.Web.WebError>> nextLeaderboardPlayersRequest;
        public Action<Action<TorsaNix.RestApi.PaginatedResult<TorsaNix.RestApi.FetchGameRank>, TorsaNix.Web.WebError>> nextRankingPlayersRequest;

        public Leaderboard()
        {
        }

        public bool IsLeaderboardFull
        {
            get { return nextLeaderboardPlayersRequest == null; }
        }

        public bool IsRankingsFull
        {
            get { return nextRankingPlayersRequest == null; }
        }
    }
}
