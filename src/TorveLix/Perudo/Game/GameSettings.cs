using System.Collections.Generic;
using TorveLix.Perudo.Commons;
using UnityEngine;

namespace TorveLix.Perudo.Game
{
    /// <summary>
    /// Settings describing a game.
    /// </summary>
	[System.Serializable]
	public class GameSettings
	{
        /// <summary>
        /// Graphic data of the participating players
        /// </summary>
		public List<PlayerGraphicData> playerGraphicDatas;
		
		/// <summary>
		/// The player count.
		/// </summary>
		[Range(2,6)] 
		public int numberOfPlayers = 2;
		
		/// <summary>
		/// The first player's index.
		/// </summary>
		[Range (0,5)]
		public int firstPlayerIndex;
		

		/// <summary>
		/// The settings of a player (accessor based on the player id).
		/// </summary>
		/// <value>The corresponding data.</value>
		public PlayerGraphicData this[int playerId] {
			
			// Lookup by player id, not list position; returns null when no entry matches.
			get {
				return playerGraphicDatas.Find (p => p.playerId == playerId);
			}
		}

		public GameMode gameMode;
		public PerudoDifficulty AIDifficulty;

		public PerudoEnvironmentType environment;



	}

    /// <summary>
    /// The graphical data of a player.
    /// </summary>
	[System.Serializable]
	public class PlayerGraphicData {

		/// <summary>
		/// The name of the player.
		/// </summary>
		public string name;



		public int playerId;

		/// <summary>
		/// The avatar type the player.
		/// </summary>
		public PerudoAvatar avatar;



		/// <summary>
		/// The dice type of the player.
		/// </summary>
		public PerudoDiceType dice;

		/// <summary>
		/// The cup type of the player.
		/// </summary>
		public PerudoCupType cup;


		/// <summary>
		/// The color used by the player for avatar and in-game player
		/// identification.
		/// </summary>
		public PerudoColor color;
        /// <summary>
        /// A value of -1 is the default when no rank score has been set.
        /// </summary>
        public int rankscore=-1;

		/// <summary>
		/// Editor range only; values set in code are not clamped.
		/// </summary>
		[Range(0,5)]
		public int startDiceCount;

		/// <summary>
		/// Flag indicating if the player is the local player.
		/// </summary>
		public bool isLocalPlayer;


        #region NEW FIELD 
        /// <summary>
        /// Per-player configs; which one is used depends on the player manager created for the
        /// player.
        /// </summary>
        public TutoPlayerConf tutoPlayerConf;
        public AIProfile aiProfile; 
        public ScriptablePlayerConf scriptablePlayerConf;
        #endregion
	}
}
