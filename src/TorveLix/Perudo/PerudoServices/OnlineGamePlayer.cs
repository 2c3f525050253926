/*
 * Tracks one participant of an online game: identity from the server Player record, optional
 * pregame cosmetics, and server-driven presence, status and clock that raise change events on each
 * set. Receiving pregame data, at construction or later, counts as the player having accepted the
 * invite. The cosmetic getters fall back to defaults with a warning when no pregame data is held,
 * and GenerateGraphicData gathers everything into a PlayerGraphicData for display.
 * PerudoPlayerPregameData travels as UTF-8 JSON bytes.
 */
using TorveLix.Perudo.Game;
using TorveLix.Perudo.Commons;
using System;
using System.Text;
using com.zenmerix;
using com.zenmerix.async;

namespace TorveLix.Perudo.PerudoServices
{
    /// <summary>
    /// This class represent a local player of the online game.
    /// </summary>
    public class OnlineGamePlayer
    {
        /// <summary>
        /// globalId comes from the server-wide w_w_w_id, while localId is the player's id within
        /// this game and becomes playerId in the graphic data.
        /// </summary>
        public readonly int globalId;
        public readonly int localId;
        public readonly bool isLocalPlayer;

		PerudoPlayerPregameData pregameData;

        #region Server initialized variables
        public bool? inviteAnswer; // null if no answer given, true if accepts the game and false if refuses the game

        PlayerPresence presence; // kicked, disconnected or playing
        PlayerStatus status; // active or idle
        Player player; 
        GameClock clock;
        #endregion

        /// <summary>
        /// player is dereferenced here, so it must not be null; a null pregameData leaves
        /// inviteAnswer at null, meaning no answer yet.
        /// </summary>
        public OnlineGamePlayer(Player player, bool isLocalPlayer, PerudoPlayerPregameData pregameData)
        {
            this.isLocalPlayer = isLocalPlayer;
            this.globalId = player.w_w_w_id;
            this.localId = player.id;
            this.player = player;
            this.pregameData = pregameData;

            if (this.pregameData != null)
            {
                inviteAnswer = true;
            }
        }

        public PerudoPlayerPregameData PregameData { get => pregameData;  }
        
        public PlayerGraphicData PlayerGraphicData { get; set; }

        #region Server-initialized properties

        /// <summary>
        /// Raises OnPresenceUpdated on every assignment, even when the value is unchanged; Status
        /// and Clock follow the same rule.
        /// </summary>
        public PlayerPresence Presence
        {
            get => presence;
            set
            {
                presence = value;
                OnPresenceUpdated?.Invoke(presence);
            }
        }
        public PlayerStatus Status
        {
            get => status;
            set
            {
                status = value;
                OnStatusUpdated?.Invoke(status);
            }
        }
        public GameClock Clock
        {
            get => clock;
            set
            {
                clock = value;
                OnClockUpdated?.Invoke(clock);
            }
        }

        public event Action<PlayerPresence> OnPresenceUpdated;
        public event Action<PlayerStatus> OnStatusUpdated;
        public event Action<GameClock> OnClockUpdated;

        #endregion

        public string Name
		{
			get
			{
                if(player != null)
				{
                    return player.name;
                }

                return "Unknown Pirate";
            }
        }

        /// <summary>
        /// Each read without pregame data logs a warning and returns the default avatar; Cup, Dice
        /// and Rankscore behave the same way.
        /// </summary>
        public PerudoAvatar Avatar
        {
            get
            {
                if (this.pregameData != null)
                {
                    return this.pregameData.avatar;
                }
                Kilogger.Warn("PERUDO PLAYER :: THE USER HAS NO PREGAME DATA");
                return PerudoAvatar.john_evans;
            }
        }

        public PerudoCupType Cup
        {
            get
            {
                if (this.pregameData != null)
                {
                    return this.pregameData.cup;
                }
                Kilogger.Warn("PERUDO PLAYER :: THE USER HAS NO PREGAME DATA");
                return PerudoCupType.Standard;
            }
        }

        public PerudoDiceType Dice
        {
            get
            {
                if (this.pregameData != null)
                {
                    return this.pregameData.dice;
                }
                Kilogger.Warn("PREUDO PLAYER :: THE USER HAS NO PREGAME DATA");
                return PerudoDiceType.Standard;
            }
        }

        /// <summary>
        /// Missing pregame data yields -1 here, which differs from the field default of 0 in
        /// PerudoPlayerPregameData.
        /// </summary>
        public int Rankscore
        {
            get
            {
                if (this.pregameData != null)
                {
                    return this.pregameData.rankscore;
                }
                Kilogger.Warn("PREUDO PLAYER :: THE USER HAS NO PREGAME DATA");
                return -1;
            }
        }

        /// <summary>
        /// A null argument is ignored, keeping the previous data and inviteAnswer; this never
        /// resets inviteAnswer to false or null.
        /// </summary>
        public void UpdatePregameData(PerudoPlayerPregameData pregameData)
        {
            if(pregameData != null)
            {
                this.pregameData = pregameData;
                inviteAnswer = true;
            }
        }

        /// <summary>
        /// Builds a fresh object on every call and stores it in PlayerGraphicData, replacing any
        /// earlier value, with aiProfile left null; without pregame data it logs four warnings, one
        /// each for Avatar, Cup, Dice and Rankscore.
        /// </summary>
        public PlayerGraphicData GenerateGraphicData(int diceCount, PerudoColor color)
        {
            PlayerGraphicData = new PlayerGraphicData {
                playerId = localId,
                name = Name,
                avatar = Avatar,
                color = color,
                isLocalPlayer = isLocalPlayer,
                startDiceCount = diceCount,
                aiProfile = null,
                cup = Cup,
                dice = Dice,
                rankscore = Rankscore
            };
            return PlayerGraphicData;
        }
    }

    [Serializable]
    public class PerudoPlayerPregameData
    {
        public int playerGlobalId;

        public bool isOwner;

        public PerudoAvatar avatar;

        public PerudoCupType cup;

        public PerudoDiceType dice;
        public int rankscore = 0;

        public PerudoPlayerPregameData()
        {
        }

        /// <summary>
        /// JsonUtility writes the public fields, with enums such as avatar stored as their integer
        /// values, and the JSON text is then encoded as UTF-8.
        /// </summary>
        public byte[] ToBytes()
        {
            string str = UnityEngine.JsonUtility.ToJson(this);
            return System.Text.Encoding.UTF8.GetBytes(str);
        }

        /// <summary>
        /// Reverses ToBytes: the bytes are decoded as UTF-8 and parsed by JsonUtility into a new
        /// instance.
        /// </summary>
        public static PerudoPlayerPregameData FromBytes(byte[] data)
        {
            string value = System.Text.Encoding.UTF8.GetString(data);
            return UnityEngine.JsonUtility.FromJson<PerudoPlayerPregameData>(value);
        }
    }
}
