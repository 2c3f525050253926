/*
 * An asset of point weights that turns one player's end-of-game data into a score.
 */
using UnityEngine;

namespace TorveLix.Perudo.Game
{
    [CreateAssetMenu(menuName = "Perudo/Scoring")]
    public class ScoringSettings : ScriptableObject
    {
        public int pointsPerRank = 50;
        public int successfullDudoPoints = 10;
        public int successfullCalzaPoints = 10;
        public int pointsPerLeftDie = 5;

        public int ComputeScore(PlayerGameData playerGameData, int playersCount)
        {
            // A lower rank number earns more points. For example, with 4 players, rank 1, 2 dudos,
            // 1 calza and 3 dice left: (4-1)*50=150, +20, +10, +15, for a total of 195.
            int score = (playersCount - playerGameData.rank) * pointsPerRank;
            score += playerGameData.successfulDudos * successfullDudoPoints;
            score += playerGameData.successfulCalzas * successfullCalzaPoints;
            score += playerGameData.diceCount * pointsPerLeftDie;
            return score;
        }
    }
}
