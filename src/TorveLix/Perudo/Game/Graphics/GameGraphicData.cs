using System.Collections.Generic;

namespace TorveLix.Perudo.Game.Graphics
{
    public class GameGraphicData
    {
        /// <summary>
        /// Seats are laid out in this list order, and the activePlayers rotation follows it.
        /// </summary>
        public List<PlayerGraphicData> players; //The START order of the players IS relevant. Connection state also Matters !
        public int firstPlayerId;
    }
}
