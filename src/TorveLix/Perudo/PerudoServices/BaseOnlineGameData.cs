/*
 * Serializable container holding the first player's id plus per-player game data and pregame data
 * lists for an online game.
 */
using System;
using System.Collections.Generic;
using TorveLix.Perudo.Commons;
using TorveLix.Perudo.Game;

namespace TorveLix.Perudo.PerudoServices
{
    [Serializable]
    public class BaseOnlineGameData
    {
        public int firstPlayerId;
        public List<PlayerGameData> players;
        public List<PerudoPlayerPregameData> pregameDatas;
    }
}
