/*
 * Builds Leaderboard objects and fills them page by page from two REST endpoints: one for the
 * all-time global leaderboard and one for provisional rankings. GetNewLeaderboard stores each
 * endpoint's Execute as the first pending request. Each Load call runs the pending request,
 * appends the returned players and stores the result's Next as the following request. Both loaders
 * append to the same player list of the Leaderboard they are given.
 */
using System;
using TorsaNix.RestApi;
using TorsaNix.RestApi.GameLeaderboard;
using TorsaNix.Web;
using quarefen.VSS;

namespace TorveLix.Perudo.PerudoServices.Leaderboards
{
    public class LeaderboardService : Service
    {
        public LeaderboardService() { }

        protected override void DoInit()
        {
        }

        /// <summary>
        /// Nothing is fetched here. The first call to either Load method sends that source's first
        /// request.
        /// </summary>
        public Leaderboard GetNewLeaderboard()
        {
            Kilogger.Info("LEADERBOARD SERVICE :: GET LEADERBOARD");
            Leaderboard leaderboard = new Leaderboard();

            LeaderboardRequestGivenGameEndpoint leaderboardEndpoint = new LeaderboardRequestGivenGameEndpoint(TorsaNix.Foundation.CoreApplication.Instance.OAuthGate, TorsaNix.Foundation.CoreApplication.Instance.NetworkParameters, PerudoConstants.GAME_ID, PerudoConstants.GLOBAL_LEADERBOARD, Period.ever, 0, 20);
            FetchGameRankEndpoint rankingsEndpoint = new FetchGameRankEndpoint(TorsaNix.Foundation.CoreApplication.Instance.OAuthGate, TorsaNix.Foundation.CoreApplication.Instance.NetworkParameters, PerudoConstants.GAME_ID, RankingType.provisional, 0, 20);
            leaderboard.nextRankingPlayersRequest = rankingsEndpoint.Execute;
            leaderboard.nextLeaderboardPlayersRequest = leaderboardEndpoint.Execute;

            return leaderboard;
        }

        /// <summary>
        /// Reports true when nothing is left to fetch, so a caller can treat a full list like a
        /// loaded page. The callback may be null.
        /// </summary>
        public void LoadNewLeaderboardPlayersBatch(Leaderboard leaderboard, Action<bool> callback)
        {
            if (leaderboard.IsLeaderboardFull)
            {
                if (callback != null)
                {
                    callback(true);
                }
                return;
            }

            leaderboard.nextLeaderboardPlayersRequest(delegate (PaginatedResult<Player> leaderboardResult, WebError error)
            {
                if (error != null)
                {
                    Kilogger.Error("LEADERBOARD SERVICE :: AN ERROR OCCURED DURING LEADERBOARD LOADING");
                    // Clearing the pending request on error makes IsLeaderboardFull true. Later
                    // calls then report true without trying again.
                    leaderboard.nextLeaderboardPlayersRequest = null;

                    if (callback != null)
                    {
                        callback(false);
                    }
                }
                else
                {
                    // Next becomes the pending request before the elements are added. When Next is
                    // null, IsLeaderboardFull turns true and paging stops.
                    leaderboard.nextLeaderboardPlayersRequest = leaderboardResult.Next;
                    foreach (Player leaderboardPlayer in leaderboardResult.Elements)
                    {
                        // Each element is copied field by field into a new LeaderboardPlayer and
                        // added after the players from earlier pages.
                        leaderboard.Add(new LeaderboardPlayer()
                        {
                            globalId = leaderboardPlayer.Id,
                            name = leaderboardPlayer.Name,
                            rank = leaderboardPlayer.Rank,
                            score = leaderboardPlayer.Score
                        });
                    }

                    if (callback != null)
                    {
                        callback(true);
                    }
                }
            });
        }

        /// <summary>
        /// Uses the same paging as LoadNewLeaderboardPlayersBatch, but is driven by
        /// nextRankingPlayersRequest and IsRankingsFull. It adds to the same player list.
        /// </summary>
        public void LoadNewRankingPlayersBatch(Leaderboard leaderboard, Action<bool> callback)
        {
            if (leaderboard.IsRankingsFull)
            {
                if (callback != null)
                {
                    callback(true);
                }
                return;
            }

            leaderboard.nextRankingPlayersRequest(delegate (PaginatedResult<FetchGameRank> leaderboardResult, WebError error)
            {
                if (error != null)
                {
                    Kilogger.Error("LEADERBOARD SERVICE :: AN ERROR OCCURED DURING LEADERBOARD LOADING");
                    // As with the leaderboard, an error clears the pending request, so
                    // IsRankingsFull stays true from then on.
                    leaderboard.nextRankingPlayersRequest = null;

                    if (callback != null)
                    {
                        callback(false);
                    }
                }
                else
                {
                    leaderboard.nextRankingPlayersRequest = leaderboardResult.Next;
                    foreach (FetchGameRank leaderboardPlayer in leaderboardResult.Elements)
                    {
                        leaderboard.Add(new LeaderboardPlayer()
                        {
                            globalId = leaderboardPlayer.Id,
                            name = leaderboardPlayer.Name,
                            rank = leaderboardPlayer.Rank,
                            score = leaderboardPlayer.Score
                        });
                    }

                    if (callback != null)
                    {
                        callback(true);
                    }
                }
            });
        }
    }
}
