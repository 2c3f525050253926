/*
 * Holds the lobby's game filter: player count, minimum karma, ranked filter and privacy filter.
 * Each property setter ignores a write of the current value. A real change stores the value, logs
 * all four fields through Kilogger and raises OnFilterChanged with this instance, so listeners
 * read the complete, updated filter.
 */
using TorveLix.Perudo.PerudoServices;
using quarefen.VSS;
using System;
using TorveLix.Perudo.Audio;
using TorveLix.Perudo.Commons;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace TorveLix.Perudo.Menu.Online
{
    public class GameFilterData
    {
        private int playerCount;
        private KarmaLevel minKarma;
        private RankedLevelFilter ranked;
        private PrivacyLevelFilter privateGame;

        /// <summary>
        /// Handlers receive the whole filter, not the changed field, so they must read whichever
        /// properties they need.
        /// </summary>
        public event Action<GameFilterData> OnFilterChanged;

        public GameFilterData(int playerCount, KarmaLevel minKarma, RankedLevelFilter ranked, PrivacyLevelFilter privacyLevel)
        {
            this.playerCount = playerCount;
            this.minKarma = minKarma;
            this.ranked = ranked;
            this.privateGame = privacyLevel;
            if (OnFilterChanged != null) OnFilterChanged(this);
        }

        public int PlayerCount
        {
            get
            {
                return playerCount;
            }
            set
            {
                // Example: with playerCount 4, setting 4 again does nothing, while setting 6
                // stores 6, logs and notifies once.
                if (playerCount != value)
                {
                    playerCount = value;
                    // The log line is built after the assignment, so it shows the filter as it now
                    // stands.
                    Kilogger.Info("GAME FILTER :: Player count : " + playerCount + ", min karma : " + minKarma + ", ranked : " + ranked + ", private : " + privateGame);

                    if (OnFilterChanged != null) OnFilterChanged(this);
                }
            }
        }

        public KarmaLevel MinKarma
        {
            get
            {
                return minKarma;
            }
            set
            {
                // Same pattern as PlayerCount: only a differing KarmaLevel is stored, logged and
                // announced.
                if (minKarma != value)
                {
                    minKarma = value;
                    Kilogger.Info("GAME FILTER :: Player count : " + playerCount + ", min karma : " + minKarma + ", ranked : " + ranked + ", private : " + privateGame);
                    if (OnFilterChanged != null) OnFilterChanged(this);
                }
            }
        }

        public RankedLevelFilter Ranked
        {
            get
            {
                return ranked;
            }
            set
            {
                if (ranked != value)
                {
                    ranked = value;
                    Kilogger.Info("GAME FILTER :: Player count : " + playerCount + ", min karma : " + minKarma + ", ranked : " + ranked + ", private : " + privateGame);
                    if (OnFilterChanged != null) OnFilterChanged(this);
                }
            }
        }

        public PrivacyLevelFilter Private
        {
            get
            {
                return privateGame;
            }
            set
            {
                if (privateGame != value)
                {
                    privateGame = value;
                    Kilogger.Info("GAME FILTER :: Player count : " + playerCount + ", min karma : " + minKarma + ", ranked : " + ranked + ", private : " + privateGame);
                    if (OnFilterChanged != null) OnFilterChanged(this);
                }
            }
        }
    }
}
