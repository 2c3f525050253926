using TorveLix.Perudo.Game;
using Xunit;

namespace Perudo.Tests.Game
{
    public class RulesTests : TableWorld
    {
        [Fact]
        public void ARollIsAcceptedOnlyAtRoundStartWithEachHandsDiceCount()
        {
            NewGame(3, 2);

            Assert.False(Roll(new[] { 1, 2, 3 }, new[] { 4, 5, 6 }));          // player 1 holds two dice
            Assert.False(Roll(new[] { 1, 2, 3 }, new[] { 4, 5 }, new[] { 6 })); // there is no player 2
            Assert.Equal(GameState.RoundStart, game.currentState);

            Assert.True(Roll(new[] { 1, 2, 3 }, new[] { 4, 5 }));
            Assert.Equal(GameState.PlayerTurn, game.currentState);
            Assert.Equal(new[] { 4, 5 }, game[1].dices);

            Assert.False(Roll(new[] { 6, 6, 6 }, new[] { 6, 6 }));              // the round is under way
            Assert.Equal(new[] { 1, 2, 3 }, game[0].dices);
        }

        [Fact]
        public void AnOpeningBidPassesTheTurnAndWrongOnesAreRefused()
        {
            Deal(new[] { 2, 3, 4 }, new[] { 5, 5, 1 }, new[] { 6, 6, 6 });

            Assert.False(Bid(1, 1, 3)); // not player 1's turn
            Assert.False(Bid(0, 2, 1)); // pacos open a round only for a palafico player
            Assert.False(Bid(0, 2, 7)); // no such face
            Assert.False(Bid(0, 0, 3)); // fewer than one die
            Assert.False(rules.CanDudo(0, game)); // nothing to challenge yet
            Assert.False(Dudo(0, out _));
            Assert.False(rules.CanCalza(0, game));
            Assert.Null(game.lastBid);
            Assert.Equal(0, game.CurrentPlayer.id);

            Assert.True(Bid(0, 2, 3));
            Assert.Equal((0, 2, 3), (game.lastBid.playerId, game.lastBid.diceCount, game.lastBid.dieValue));
            Assert.Equal(1, game.CurrentPlayer.id);
            Assert.Equal(1, game.TurnCount);
        }

        /// <summary>
        /// Player 1 answers player 0's bid. palafico: 0 none; 1 player 2 is palafico, so the face is
        /// locked; 2 player 2 is palafico and player 1, who has been palafico, holds one die and may
        /// change the face.
        /// </summary>
        [Theory]
        [InlineData(0, 3, 4, 4, 4, true)]  // same face, more dice
        [InlineData(0, 3, 4, 3, 2, false)] // a lower face needs more dice
        [InlineData(0, 3, 4, 3, 5, true)]  // a higher face keeps the count
        [InlineData(0, 3, 4, 4, 5, false)]
        [InlineData(0, 5, 4, 3, 1, true)]  // to pacos: at least half, rounded up
        [InlineData(0, 5, 4, 2, 1, false)]
        [InlineData(0, 3, 1, 4, 1, true)]  // pacos on pacos: more
        [InlineData(0, 3, 1, 3, 1, false)]
        [InlineData(0, 3, 1, 7, 4, true)]  // from pacos: more than twice
        [InlineData(0, 3, 1, 6, 4, false)]
        [InlineData(1, 2, 4, 3, 4, true)]  // palafico: the face kept, the count raised
        [InlineData(1, 2, 4, 2, 4, false)]
        [InlineData(1, 2, 4, 2, 5, false)]
        [InlineData(2, 2, 4, 2, 5, true)]
        [InlineData(2, 2, 4, 2, 2, false)]
        public void ABidAfterAnotherFollowsTheFaceAndPacosRules(int palafico, int lastCount, int lastFace, int diceCount, int dieValue, bool accepted)
        {
            Deal(new[] { 2, 2, 3, 4, 5 }, palafico == 2 ? new[] { 6 } : new[] { 6, 6, 6, 5, 5 }, new[] { 1 });
            game[2].isPalafico = palafico > 0;
            game[2].hasBeenPalafico = true;
            game[1].hasBeenPalafico = palafico == 2;
            var last = new BidEvent { playerId = 0, diceCount = lastCount, dieValue = lastFace };
            game.lastBid = last;
            game.CurrentPlayer = game[1];

            Assert.Equal(accepted, Bid(1, diceCount, dieValue));
            Assert.Equal(accepted ? 2 : 1, game.CurrentPlayer.id);
            Assert.Equal(accepted, game.lastBid != last);
        }

        /// <summary>
        /// Player 0 bids three 4s and player 1 calls dudo. With pacos as jokers the table holds four
        /// 4s and the caller loses a die; while player 2 is palafico it holds two and the bidder loses one.
        /// </summary>
        [Theory]
        [InlineData(false, 4, 1)]
        [InlineData(true, 2, 0)]
        public void DudoCountsPacosAsJokersExceptInPalafico(bool palafico, int found, int loser)
        {
            Deal(new[] { 4, 1, 5 }, new[] { 4, 1, 6 }, new[] { 3 });
            game[2].isPalafico = palafico;
            game[2].hasBeenPalafico = true;
            Assert.True(Bid(0, 3, 4));

            Assert.False(Dudo(2, out _)); // not player 2's turn
            Assert.True(Dudo(1, out RulesEngine.DudoData dudo));

            Assert.Equal(loser == 0, dudo.dudoSuccess);
            Assert.Equal(!palafico, dudo.pacosWereJokers);
            Assert.Equal((found, 3, 4), (dudo.diceCount, dudo.lastBidCount, dudo.diceValue));
            Assert.Equal((loser, 0), (dudo.playerId, dudo.previousPlayerId));
            Assert.False(dudo.playerDead);
            Assert.Equal(2, game[loser].diceCount);
            Assert.Equal(3, game[1 - loser].diceCount);
            Assert.Equal(loser == 0 ? 1 : 0, game[1].successfulDudos);
            Assert.Equal(loser, game.CurrentPlayer.id); // the loser starts the next round
            Assert.Equal(GameState.RoundStart, game.currentState);
        }

        /// <summary>Player 0 bids n 4s and player 1 calls calza; with pacos as jokers the table holds three.</summary>
        [Theory]
        [InlineData(3, new[] { 4, 2, 2 }, true, 4)]       // exact: a die gained
        [InlineData(3, new[] { 4, 2, 2, 2, 2 }, true, 5)] // exact, but five dice already
        [InlineData(2, new[] { 4, 2, 2 }, false, 2)]      // not exact: a die lost
        public void CalzaGainsADieWhenExactAndLosesOneOtherwise(int bidCount, int[] callerHand, bool success, int diceAfter)
        {
            Deal(new[] { 4, 1, 2 }, callerHand, new[] { 6, 6, 5 });
            Assert.True(Bid(0, bidCount, 4));

            Assert.True(Calza(1, out RulesEngine.CalzaData calza));

            Assert.Equal(success, calza.calzaSuccess);
            Assert.Equal(diceAfter > callerHand.Length, calza.dieWon);
            Assert.Equal(1, calza.playerId);
            Assert.Equal(diceAfter, game[1].diceCount);
            Assert.Equal(success ? 1 : 0, game[1].successfulCalzas);
            Assert.Equal(1, game.CurrentPlayer.id);
            Assert.Equal(GameState.RoundStart, game.currentState);
        }

        [Fact]
        public void APlayerDownToOneDieMakesTheNextRoundPalafico()
        {
            Deal(new[] { 5, 5, 2 }, new[] { 3, 4 }, new[] { 6, 6, 2 });
            Assert.True(Bid(0, 2, 5));
            Assert.True(Dudo(1, out RulesEngine.DudoData dudo));
            Assert.True(dudo.newPalafico);
            Assert.Equal(1, game.CurrentPlayer.id);
            Assert.True(game[1].isPalafico);
            Assert.False(game.PacosAreJokers);

            Assert.True(Roll(new[] { 1, 3, 4 }, new[] { 1 }, new[] { 1, 1, 2 }));
            Assert.True(Bid(1, 1, 1));          // the palafico player may open with pacos
            Assert.False(Bid(2, 3, 4));         // the face is locked
            Assert.False(Bid(2, 1, 1));
            Assert.False(Calza(2, out _));
            Assert.True(Bid(2, 2, 1));
            Assert.True(Dudo(0, out dudo));     // four pacos: the caller loses

            Assert.Equal(0, dudo.playerId);
            Assert.False(dudo.newPalafico);
            Assert.False(game[1].isPalafico);   // palafico lasts one round
            Assert.True(game[1].hasBeenPalafico);
            Assert.True(game.PacosAreJokers);
            Assert.True(Roll(new[] { 2, 3 }, new[] { 4 }, new[] { 5, 5, 6 }));
            Assert.False(Bid(0, 1, 1));
        }

        [Fact]
        public void EliminatedPlayersAreRankedAndTheLastOneLeftWins()
        {
            Deal(new[] { 2 }, new[] { 3 }, new[] { 4 });
            Assert.True(Bid(0, 2, 2));
            Assert.True(Dudo(1, out RulesEngine.DudoData dudo)); // one 2: the bidder is out

            Assert.True(dudo.playerDead);
            Assert.Equal(3, game[0].rank);
            Assert.Equal(new[] { 1, 2 }, game.ActivePlayers.ConvertAll(p => p.id));
            Assert.Equal(1, game.CurrentPlayer.id);
            Assert.Equal(GameState.RoundStart, game.currentState);

            Assert.False(Roll(new[] { 6 }, new[] { 5 }, new[] { 6 })); // no hand for a player out
            Assert.True(Roll(null, new[] { 5 }, new[] { 6 }));
            Assert.Null(game.lastBid);
            Assert.True(Bid(1, 1, 5));
            Assert.False(Calza(2, out _));                       // two players left
            Assert.True(Dudo(2, out dudo));                      // one 5: the caller is out

            Assert.True(dudo.playerDead);
            Assert.Equal((3, 2, 1), (game[0].rank, game[2].rank, game[1].rank));
            Assert.Equal(1, game.CurrentPlayer.id);
            Assert.Equal(GameState.GameEnd, game.currentState);
            Assert.False(Roll(null, new[] { 5 }, null));
        }
    }
}
