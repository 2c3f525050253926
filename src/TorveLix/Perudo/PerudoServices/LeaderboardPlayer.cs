/*
 * One listed player's global id, rank, score and name, stored as a model.
 */
using quarefen.VSS;

namespace TorveLix.Perudo.PerudoServices
{
    public class LeaderboardPlayer : Model
    {
        public int globalId;
        public int rank;
        public int score;
        public string name;
    }
}
