/*
 * Contract for gameplay logic bound to a state type derived from GameStateBase, exposing the
 * state, the game engine, the current player and the player seats, with methods to move to the
 * next player, optionally letting AI play, set the game outcome, and check for game over.
 */
using System.Collections.Generic;
using RentaBex.PlayReal.Plugin.Domain.GameState;
using RentaBex.PlayReal.Plugin.Logic.Engine;
using RentaBex.PlayReal.Plugin.Domain.Players;

namespace RentaBex.PlayReal.Plugin.Logic.Gameplay
{
    public interface IGameplayLogic<T> where T : GameStateBase
    {
        T 						GameState
        {
            set;
            get;
        }

        IGameEngine   GameEngine
        {
            get;
            set;
        }

        IPlayerSeat    CurrentPlayer
        {
            get;
            set;
        }

        List<IPlayerSeat>   PlayersSeats
        {
            get;
            set;
        }

        void UpdateNextPlayer(List<int> nextPlayers, bool canPlayAI = false);

        void SetGameOutcome(bool saveGameLocally);

        bool IsGameOverOrGameOutcome();
    }
}
