using System.Collections.Generic;

namespace TorveLix.Perudo.Game
{
    /// <summary>
    /// Data describing a player's status in a game in progress.
    /// </summary>
	[System.Serializable]
	public class PlayerGameData
	{
		/// <summary>
		/// The player's id.
		/// </summary>
		public int id;
	
		/// <summary>
		/// The amount of dices still available for the player.
		/// </summary>
		public int diceCount;
		
		/// <summary>
		/// Get the value of the currently available dices.
		/// </summary>
		public List<int> dices = new List<int>{1,1,1,1,1};

		/// <summary>
		/// The player's number of successful dudos.
		/// </summary>
		public int successfulDudos;

		/// <summary>
		/// The player's number of successful calzas.
		/// </summary>
		public int successfulCalzas;

		/// <summary>
		/// The player 's palafico status.
		/// </summary>
		public bool isPalafico;
		/// <summary>
		/// The 'has been palafico' status.
		/// </summary>
		public bool hasBeenPalafico;

		/// <summary>
		/// Toggle used to check if the player can change its dice value during palafico.
		/// </summary>
		/// <value><c>true</c> if can change die value; otherwise, <c>false</c>.</value>
		public bool CanChangeDieValueInPalafico {
			get {
				// True only for a player down to one die who was palafico before and is not now.
				return hasBeenPalafico && !isPalafico && diceCount==1;
			}
		}


		/// <summary>
		/// Flag indicating if the player has been eliminated from the game.
		/// </summary>
		public bool IsStillInGame {
			get {
				// A player with zero dice counts as eliminated.
				return diceCount>0;
			}
		}

		public int rank= -1;

		/// <summary>
		/// Counts dice showing the value, with ones added as jokers when allowed. E.g. dice
		/// {1,3,3,5} for value 3 give 3 with jokers and 2 without. Asking for value 1 counts ones
		/// once, whether or not jokers apply.
		/// </summary>
		public int GetDiceCount (int value, bool pacoAreJokers)
		{
			int diceCount = 0;

			foreach (int diceValue in dices) {
				if (diceValue==value)
					diceCount ++;
				else if (diceValue==1 && pacoAreJokers){
					diceCount++;
				}
			}

			return diceCount;
		
		}

		#region Object override
		public override string ToString ()
		{
			return "Player data : "+id;
		}
		#endregion
	}
}
