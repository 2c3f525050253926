/*
 * Checks ScoringSettings.ComputeScore: with four players, rank 1 earns 3×100 and rank 4 none, plus
 * 7 per dudo, 11 per calza and 3 per die left, so the winner scores 334 and the last player 7.
 */
using TorveLix.Perudo.Game;
using UnityEngine;
using Xunit;

namespace Perudo.Tests.Game
{
    public class ScoringTests : World
    {
        [Fact]
        public void TheScoreAddsRankSuccessfulDudosAndCalzasAndDiceLeft()
        {
            var scoring = ScriptableObject.CreateInstance<ScoringSettings>();
            JsonUtility.FromJsonOverwrite("{\"pointsPerRank\":100,\"successfullDudoPoints\":7,\"successfullCalzaPoints\":11,\"pointsPerLeftDie\":3}", scoring);

            var winner = new PlayerGameData { rank = 1, successfulDudos = 2, successfulCalzas = 1, diceCount = 3 };
            var last = new PlayerGameData { rank = 4, successfulDudos = 1, diceCount = 0 };

            Assert.Equal(3 * 100 + 2 * 7 + 11 + 3 * 3, scoring.ComputeScore(winner, 4));
            Assert.Equal(7, scoring.ComputeScore(last, 4));
        }
    }
}
