/*
 * A lobby entry built from either a SmallPlayer or a Player record, whose globalId and name are
 * fixed at construction. The buddy, ignored and connected flags each raise their own change event
 * on every set, even when the value is unchanged, so listeners can refresh the view. The stat
 * getters read the SmallPlayer record when present, otherwise the Player record, and fall back to
 * a default when neither is set.
 */
using TorveLix.Perudo.Commons;
using System;
using quarefen.VSS;
using com.zenmerix;
using com.zenmerix.async;

namespace TorveLix.Perudo.PerudoServices
{
    public class LobbyPlayer: Model
    {
        public readonly int globalId;

        public readonly string name;


        /// <summary>
        /// Each constructor fills one of these two sources; the stat getters check smallplayer
        /// first.
        /// </summary>
        SmallPlayer smallplayer;
        Player player;

        bool isBuddy = false;

		bool isIgnored = false;

		bool isConnected = false;

        public LobbyPlayer(SmallPlayer player)
        {
            this.globalId = player.w_w_w_id;
            this.smallplayer = player;
            this.name = this.smallplayer.name;
        }

        public LobbyPlayer(Player player)
		{
            this.globalId = player.w_w_w_id;
            this.player = player;
            this.name = this.player.name;
        }

        public event Action<LobbyPlayer> OnToggleInfos;
        public void ToggleInfos()
        {
            OnToggleInfos?.Invoke(this);
        }

        public event Action OnBuddyChange;
        public bool IsBuddy
        {
            get => isBuddy;
            set
            {
                isBuddy = value;
                OnBuddyChange?.Invoke();
            }
        }
		
		public event Action OnIgnoredChange;

        public bool IsIgnored
        {
            get => isIgnored;
            set
            {
                isIgnored = value;
                OnIgnoredChange?.Invoke();
            }
        }

		public event Action OnConnectedChange;

        public bool IsConnected
        {
            get => isConnected;
            set
            {
                isConnected = value;
                OnConnectedChange?.Invoke();
            }
        }

        public int GamesCount
		{
            get
            {
                if (smallplayer != null)
                {
                    return smallplayer.nb_games;
                }

                else if (player != null)
                {
                    return player.nb_games;
                }

                return 0;
            }
        }

        /// <summary>
        /// With no source record this yields -1, unlike GamesCount which yields 0.
        /// </summary>
        public int Rank
		{
            get
            {
                if(smallplayer != null)
                {
                    return smallplayer.rank;
                }

                else if(player != null)
                {
                    return player.rank;
                }

                return -1;
            }
        }

        /// <summary>
        /// The int cast drops any fractional part before the value is widened back to double, so a
        /// score of 1234.9 is returned as 1234.
        /// </summary>
        public double Score
		{
            get
            {
                if (smallplayer != null)
                {
                    return (int)smallplayer.rank_score;
                }

                else if (player != null)
                {
                    return (int)player.rank_score;
                }

                return -1;
            }
        }

        /// <summary>
        /// Swaps in both source records from newData but keeps this object's globalId, name and
        /// flags, so listeners holding this instance stay attached.
        /// </summary>
        public void UpdateDatas(LobbyPlayer newData)
        {
            smallplayer = newData.smallplayer;
            player = newData.player;
        }
    }
}
