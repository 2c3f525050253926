using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System;

namespace TorveLix.Perudo.Game
{
    /// <summary>
    /// Data describing a game in progress.
    /// </summary>
	public class GameData
	{
        /// <summary>
        /// The current game state.
        /// </summary>
		public GameState currentState;

        /// <summary>
        /// Starts at -1 so no round is current before the first one starts.
        /// </summary>
        private int currentRound = -1;
        /// <summary>
        /// The round number.
        /// </summary>
        public int CurrentRound { get { return currentRound; } set { currentRound = value; } }

        /// <summary>
        /// The player data.
        /// </summary>
		public List<PlayerGameData> players;

		/// <summary>
		/// Gets the player data for a given player id.
		/// </summary>
		/// <value>The player data corresponding to the player id.</value>
		public PlayerGameData this [int playerId] {
				
			get {
				return players.Find (p => p.id == playerId);
			}
		}

		/// <summary>
		/// Gets the remaining number of dices still on the table/in players hands.
		/// </summary>
		/// <value>The dice count.</value>
		public int DiceCount {
			get{
				int diceCount = 0;
				// Only active players' dice are summed.
				ActivePlayers.ForEach (p => diceCount +=p.diceCount);
				return diceCount;
			}
		}

		private List<PlayerGameData> activePlayers;
		/// <summary>
		/// The players still in game (they still have dices left).
		/// </summary>
		/// <value>The active players.</value>
		public List<PlayerGameData> ActivePlayers {
			get {
				// Built once and cached: players eliminated later stay in this list until the
				// cache is cleared, which nothing in this class does.
				if (activePlayers == null)
					activePlayers = players.Where (p => p.IsStillInGame).ToList ();
				return activePlayers;
			}
		}

		private List<PlayerGameData> deadPlayers;
		/// <summary>
		/// The players that have been eliminated from the game.
		/// </summary>
		/// <value>The dead players.</value>
		public List<PlayerGameData> DeadPlayers {
			get {
				// Rebuilt on every call, unlike ActivePlayers, so it always reflects current dice
				// counts.
				deadPlayers = players.Where (p => !p.IsStillInGame).ToList ();
				return deadPlayers;
			}
		}

		private int currentPlayerId;
		/// <summary>
		/// Gets or sets the data of the current player (the one that has to play during the current turn).
		/// </summary>
		/// <value>The current player.</value>
		public PlayerGameData CurrentPlayer {
			get {
				// Returns null if the stored id has no matching player.
				return this[currentPlayerId];
			}
			set {
				currentPlayerId = value.id;
			}
		}

		/// <summary>
		/// Gets the previous player.
		/// </summary>
		/// <value>The previous player.</value>
		public PlayerGameData PreviousPlayer {
			get {
				int currentPlayerIndex = ActivePlayers.IndexOf (CurrentPlayer);
				// Wraps around: the first active player's previous player is the last one. If the
				// current player is not in the list, IndexOf gives -1 and the last player is
				// returned.
				return currentPlayerIndex>0?ActivePlayers [currentPlayerIndex - 1]:ActivePlayers.Last ();
			}
		}

		/// <summary>
		/// Gets the next player.
		/// </summary>
		/// <value>The next player.</value>
		public PlayerGameData NextPlayer {
			get {
				int currentPlayerIndex = ActivePlayers.IndexOf (CurrentPlayer);
				// Wraps to the first active player after the last. If the current player is
				// missing, IndexOf gives -1 and the first player is returned.
				return currentPlayerIndex < ActivePlayers.Count - 1 ? ActivePlayers [currentPlayerIndex + 1] : ActivePlayers.First ();
			}
		}

		/// <summary>
		/// Gets a list  containing all players sorted by turn, all active players first in next turn order and then
		/// all remaining players.
		/// </summary>
		/// <value>The players list in order.</value>
		public List<int> PlayersListInOrder {

				get {
					int currentPlayerIndex = ActivePlayers.IndexOf (CurrentPlayer);
					
					List<int> playerInOrders = new List<int> ();
					
					for (int i = 0; i < ActivePlayers.Count; i ++) {
						// Starts at the current player and wraps with the modulo, e.g. 4 active
						// players with current index 2 gives order 2,3,0,1.
						playerInOrders.Add (ActivePlayers [(currentPlayerIndex + i)%(ActivePlayers.Count)].id);
					}

				    foreach (PlayerGameData dead in DeadPlayers)
					{
						playerInOrders.Add (dead.id);
					}


				    return playerInOrders;

				}
		}
		/// <summary>
		/// The last bid.
		/// </summary>
		public BidEvent lastBid;
		
		/// <summary>
		/// Gets all active players'dices and returns the amount of dices with a given value.
		/// </summary>
		/// <returns>The dice count for the value.</returns>
		/// <param name="value">Value.</param>
		public int GetDiceCount(int value, bool pacoAreJokers){
			int n = 0;
			
			foreach (PlayerGameData player in ActivePlayers) {
				n+=player.GetDiceCount(value, pacoAreJokers);
			}
			
			return n;
		}

		/// <summary>
		/// Gets the value of every dice for each player,
		/// </summary>
		/// <returns>The last roll.</returns>
		public TableRoll GetLastRoll ()
		{
			List<HandRoll> handRolls = new List<HandRoll> ();
			// Includes eliminated players too, and copies each dice list so later rolls do not
			// change the snapshot.
			foreach (var playerData in players) {
				handRolls.Add (new HandRoll {
					id = playerData.id,
					dices = new List<int> (playerData.dices)
				});
			}
			
			return new TableRoll {
				handRolls = handRolls
			};

		}

		/// <summary>
		/// Switch for 1 acting as jokers, depending on whether a player is palafico.
		/// </summary>
		/// <value><c>true</c> if paco are jokers; otherwise, <c>false</c>.</value>
		public bool PacosAreJokers {
			get {
				// Ones are wild except while some active player is palafico.
				return !IsAPlayerPalafico;
			}
		}

		public bool IsAPlayerPalafico {
			get {

				foreach (var player in ActivePlayers) {
					if (player.isPalafico)
						return true;
				}

				return false;

			}
		}

		public PlayerGameData PalaficoPlayer {
			get {

				foreach (var player in ActivePlayers) {
					if (player.isPalafico)
						return player;
				}

				return null;

			}
		}

		/// <summary>
		/// The turn count.
		/// </summary>
		public int TurnCount;

	
	}

    /// <summary>
    /// Data needed by gfx to display game over data.
    /// </summary>
	public class PlayerGameOverData
	{
		public int id;
		public int rank;
		public PlayerGraphicData playerSettings;

		public int successfullDudos;
		public int successfullCalzas;
		public int leftDices;
		public int score;
	}
}
