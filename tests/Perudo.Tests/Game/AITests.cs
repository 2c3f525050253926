using System.Collections.Generic;
using System.Linq;
using TorveLix.Perudo.Game;
using UnityEngine;
using Xunit;

namespace Perudo.Tests.Game
{
    public class AITests : TableWorld
    {
        /// <summary>A profile asset with these tendency ranges (JSON objects {"min":..,"max":..}).</summary>
        private static AIProfile NewProfile(string risk, string aggressivity, string trust)
        {
            var profile = ScriptableObject.CreateInstance<AIProfile>();
            JsonUtility.FromJsonOverwrite("{\"nickName\":\"Bot\",\"risksTakingTendency\":" + risk + ",\"aggressivity\":" + aggressivity + ",\"trustTendency\":" + trust + "}", profile);
            return profile;
        }

        /// <summary>
        /// AI seats play whole four-player games: every decision, an opening bid or an answer to a
        /// bid, is one the rules accept for the player on turn.
        /// </summary>
        [Theory]
        [InlineData("{\"min\":0.25,\"max\":0.75}")]
        public void ProfilesPlayWholeGamesWithLegalDecisions(string aggressivity)
        {
            Random.InitState(4);
            var kinds = new HashSet<string>();
            int openings = 0;
            for (int round = 0; round < 10; round++)
            {
                NewGame(5, 5, 5, 5);
                List<AIPlayerManager> seats = game.players.Select(p =>
                {
                    var seat = new GameObject("Seat").AddComponent<AIPlayerManager>();
                    seat.Profile = NewProfile("{\"min\":0.25,\"max\":0.75}", aggressivity, "{\"min\":0.25,\"max\":0.75}");
                    seat.Init(p, new PlayerGraphicData { playerId = p.id }, game, rules);
                    seat.PrepareGame(false);
                    return seat;
                }).ToList();

                for (int turn = 0; game.currentState != GameState.GameEnd; turn++)
                {
                    Assert.True(turn < 1000);
                    AIPlayerManager seat = seats[game.CurrentPlayer.id];
                    if (game.currentState == GameState.RoundStart)
                        seat.Roll(roll => Assert.True(rules.ProcessEvent(roll, ref game)));

                    bool opening = game.lastBid == null;
                    GameEvent decision = seat.Profile.MakeDecision();
                    Assert.Equal(seat.Id, decision.playerId);
                    Assert.True(Play(decision));
                    if (opening)
                    {
                        Assert.IsType<BidEvent>(decision);
                        openings++;
                    }
                    else kinds.Add(decision.GetType().Name);
                }
                Assert.Single(game.players, p => p.rank == 1);
            }
            Assert.True(openings > 0);
            Assert.Equal(new[] { "BidEvent", "CalzaEvent", "DudoEvent" }, kinds.OrderBy(k => k));
        }

        /// <summary>
        /// Late in a game the profile holds three 3s and player 0 bids two: an exact call cannot
        /// win, so the profile raises instead.
        /// </summary>
        [Fact]
        public void AProfileMakesNoCalzaItsOwnHandRulesOut()
        {
            Deal(new[] { 2 }, new[] { 3, 3, 3 }, new[] { 5 });
            AIProfile profile = NewProfile("{\"min\":0.5,\"max\":0.5}", "{\"min\":0.5,\"max\":0.5}", "{\"min\":0.5,\"max\":0.5}");
            profile.Init(1, rules, game);
            Assert.True(Bid(0, 2, 3));

            BidEvent bid = Assert.IsType<BidEvent>(profile.MakeDecision());
            Assert.True(Play(bid));
        }
    }
}
