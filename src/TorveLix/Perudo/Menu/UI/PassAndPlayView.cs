/*
 * Pass-and-play setup form. A player-count panel controls how many of a fixed set of player panels
 * are shown, a map-or-environment picker chooses the environment, and Play submits the collected
 * settings. Prepare creates a new PPSettings, initializes every panel with its index, color and
 * alternating avatar, and applies the initial count. Show stores the submit callback. OnPlayButton
 * copies the data of the first playersCount panels in order and passes the settings to that
 * callback.
 */
using System.Collections.Generic;
using TorveLix.Perudo.Commons;
using TorveLix.Perudo.Game;
using TorveLix.Perudo.Menu;
using quarefen.VSS;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorveLix.Perudo.Menu.UI
{
    public class PPViewData
    {
        public PlayerCountPopup playerCountPopup;
        public PerudoEnvironmentType initialEnvironment;
        /// <summary>
        /// Used when the caller does not set a count; PlayMenuView relies on this default of 4.
        /// </summary>
        public int initialPlayerCount = 4;
    }
    public class PPSettings
    {
        public int playersCount;
        public List<PlayerGraphicData> players;
        public PerudoEnvironmentType environment;
    }
    public class PassAndPlayView : FormView<PPViewData,PPSettings>
    {
        [SerializeField] private PlayersCountPanel playersCountPanel;
        [SerializeField] private Button playButton;
        [SerializeField] private Transform ppPlayerParent;
        [SerializeField] private PPPlayerPanel ppPlayerTemplate;
        [SerializeField] private PPPlayerPanel[] ppPlayerPanels;
        [SerializeField] private PerudoColors colors;
        [SerializeField] private MapOrEnvironmentView mapOrEnvironment;
        
        private PPSettings gameSettings;
        private System.Action<PPSettings> onSubmit;

        private void Awake()
        {

            playButton.onClick.AddListener(() =>
            {
                OnPlayButton();

            });
        }
        public override void Prepare(PPViewData data)
        {
            // A new settings object on each Prepare; its players list stays null until Play is
            // pressed.
            gameSettings = new PPSettings();
            mapOrEnvironment.Prepare(data.initialEnvironment);
            playersCountPanel.Init(data.playerCountPopup, data.initialPlayerCount);
            playersCountPanel.onCountChanged += UpdatePPPlayers;
            InitPPPlayers();

            UpdatePPPlayers(data.initialPlayerCount);

        }
        public override void Show(System.Action<PPSettings> onSubmit, System.Action onCancel)
        {
            this.onSubmit = onSubmit;
            gameObject.SetActive(true);
            // Written whenever the picker reports an environment choice.
            mapOrEnvironment.Show((environment) =>
            {
                gameSettings.environment = environment;
            });
        }
        public override void Hide()
        {
            gameObject.SetActive(false);
        }
        private void InitPPPlayers()
        {
            for (int i = 0; i < ppPlayerPanels.Length; i++)
            {
                ppPlayerPanels[i].gameObject.SetActive(false);
                // i%2 alternates between the first two avatar values: panels 0, 2, 4 get value 0
                // and panels 1, 3, 5 get value 1. Colors are taken by panel index.
                ppPlayerPanels[i].Init(i, colors[i], (PerudoAvatar)(i%2));
            }
        }
        private void UpdatePPPlayers(int newPlayersCount)
        {
            gameSettings.playersCount = newPlayersCount;
            for (int i = 0; i < ppPlayerPanels.Length; i++)
            {
                // Panels with an index below the count are active; a count of 3 shows panels 0 to
                // 2. Every panel, hidden or not, moves its name field for the new count.
                ppPlayerPanels[i].gameObject.SetActive(gameSettings.playersCount > i);
                ppPlayerPanels[i].UpdateNameLinePos(gameSettings.playersCount);
            }
        }
        private void OnPlayButton()
        {
            gameSettings.players = new List<PlayerGraphicData>();
            for (int i = 0; i < gameSettings.playersCount; i++)
            {
                gameSettings.players.Add(ppPlayerPanels[i].PlayerGraphicData);
            }

            // onSubmit is stored by Show, so Show must run before Play is pressed.
            onSubmit(gameSettings);


        }

        
    }
}
