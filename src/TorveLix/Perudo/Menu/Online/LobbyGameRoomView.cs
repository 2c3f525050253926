/*
 * Runs the pre-game room of one online game. It shows the game's settings through lobbyGameView,
 * one GameRoomPlayerPanel per seat and an info line with how many players are still needed.
 * Prepare moves the event handlers from the previous game to the new one, reacts to the game's
 * current AppGameState, and then refreshes the seats. Player added and removed events rerun the
 * info line and the seats. When the game is ready, the leave button is hidden and OnReadyToPlay is
 * raised after a delay. Leaving, readiness and abort are only reported to the owner through the
 * three events.
 */
using quarefen.VSS;
using System;
using System.Collections.Generic;
using System.Text;
using TorveLix.Perudo.Commons;
using TorveLix.Perudo.Commons.UI;
using DG.Tweening;
using quarefen.tools;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using TorveLix.Perudo.PerudoServices;
using com.zenmerix.async;

namespace TorveLix.Perudo.Menu.Online
{
    public class LobbyGameRoomView : View<OnlineGame>
    {
        [SerializeField]
        private SlideablePanel gameInfosPanel;
        [SerializeField]
        private LobbyGameView lobbyGameView;

        [SerializeField]
        private SlideablePanel mainPanel;
        
        [SerializeField]
        private ScrollRect scrollView;
        [SerializeField]
        private ContentSizeFitter scrollContentFitter;
        [SerializeField]
        private Button leaveButton;
        [SerializeField]
        private TextMeshProUGUI infoText;

        [SerializeField]
        private List<GameRoomPlayerPanel> playerPanels;

        OnlineGameService gameService;

        public event Action OnLeaveGameButton;
        public event Action OnReadyToPlay;
        public event Action OnGameAborted;

        void Awake()
        {
            // Added once in Awake rather than in Prepare, so a reused room does not stack click
            // handlers.
            leaveButton.onClick.AddListener(() => { OnLeaveGameButton?.Invoke(); });
        }

        public override void Prepare(OnlineGame data)
        {
            // Unsubscribe from the previous game first, so a second Prepare, on the same game or
            // another, leaves the handlers on this game only.
            if (viewData != null)
            {
                viewData.Pregame_OnGameReady -= OnGameReadyToStart;
                viewData.Pregame_OnPlayerAdded -= OnPlayerAdded;
                viewData.Pregame_OnPlayerRemoved -= OnPlayerRemoved;
                viewData.OnGameAborted -= GameAborted;
            }

            base.Prepare(data);

            // Shown again in a room reused after a ready game, and re-enabled only when the info
            // panel finishes entering in Show.
            leaveButton.gameObject.SetActive(true);
            leaveButton.interactable = false;

            // Only the configuration is filled in the GameDetails passed to the settings view.
            lobbyGameView.Prepare(new GameDetails
            {
                configuration = data.gameConfiguration
            });
            lobbyGameView.Show();

            // SETUP and READY count as already ready, so the starting-soon path runs at once.
            // RUNNING only logs a fatal message, and Prepare still subscribes and fills the seats.
            switch(viewData.AppGameState)
            {
                case AppGameState.CREATING:
                case AppGameState.PREGAME:
                    UpdateRemainingPlayersInfo();
                    break;
                case AppGameState.SETUP:
                case AppGameState.READY:
                    OnGameReadyToStart();
                    break;
                case AppGameState.RUNNING:
                    Kilogger.Fatal("LOBBY GAME ROOM :: GAME SHOULD NOT BE RUNNING IN GAME ROOM");
                    break;
                default:
                    break;
            }

            // The handlers are attached after the switch, so the state handling above is the only
            // ready handling this Prepare call performs directly.
            viewData.Pregame_OnGameReady += OnGameReadyToStart;
            viewData.Pregame_OnPlayerAdded += OnPlayerAdded;
            viewData.Pregame_OnPlayerRemoved += OnPlayerRemoved;
            viewData.OnGameAborted += GameAborted;

            UpdatePlayerPanels();
        }

        void OnGameReadyToStart()
        {
            leaveButton.gameObject.SetActive(false);

            LanguageService localizationService = Services.Instance.GetService<LanguageService>();
            infoText.text = localizationService.GetString("game_starting_soon");

            // OnReadyToPlay is raised by DelayInvoke after a delay of 2, scheduled on this
            // component, not at once.
            MonobehaviourTools.DelayInvoke(this, () =>
            {
                OnReadyToPlay?.Invoke();
            } , 2);
        }

        //Player Added/Removed
        void OnPlayerRemoved(OnlineGamePlayer player)
        {
            UpdateRemainingPlayersInfo();
            UpdatePlayerPanels();
        }

        void OnPlayerAdded(OnlineGamePlayer player)
        {
            UpdateRemainingPlayersInfo();
            UpdatePlayerPanels();
        }

        /// <summary>
        /// Manual and other aborts are reported to the owner in the same way.
        /// </summary>
        void GameAborted(bool manualAbort)
        {
            OnGameAborted?.Invoke();
        }

        //UI
        void UpdateRemainingPlayersInfo()
        {
            // Example: with min_players 4 and 1 player, 3 remain, so "waiting_x_players" gets "3".
            // Any result of 1 or less, including 0 or negatives once the minimum is met, uses
            // "waiting_1_player".
            int remainingPlayers = viewData.gameConfiguration.min_players - viewData.players.Count;
            LanguageService localizationService = Services.Instance.GetService<LanguageService>();
            if(remainingPlayers > 1)
                infoText.text = localizationService.GetString("waiting_x_players", remainingPlayers.ToString());
            else
                infoText.text = localizationService.GetString("waiting_1_player");
        }

        /// <summary>
        /// Example: with 6 panels, max_players 4 and 2 players, panels 0 and 1 show the players, 2
        /// and 3 show waiting seats, and 4 and 5 are hidden. playerPanels must hold at least
        /// max_players panels and at least as many as there are players.
        /// </summary>
        void UpdatePlayerPanels()
        {
            int i = 0;
            foreach(OnlineGamePlayer player in viewData.players)
            {
                playerPanels[i].Show(player);
                ++i;
            }

            for(; i < viewData.gameConfiguration.max_players; ++i)
            {
                playerPanels[i].Show();
            }

            for(; i < playerPanels.Count; ++i)
            {
                playerPanels[i].Hide();
            }

            // Scrolling is turned on only for games with more than 3 seats. The content size is
            // reset to zero, and with the fitter enabled it is then recomputed from the visible
            // panels.
            bool setScrollActive = viewData.gameConfiguration.max_players > 3;
            scrollView.verticalScrollbar.gameObject.SetActive(setScrollActive);
            scrollView.vertical = setScrollActive;
            scrollContentFitter.enabled = setScrollActive;
            scrollView.content.sizeDelta = Vector2.zero;
        }

        //SHOW
        public override void Show()
        {
            gameObject.SetActive(true);
            mainPanel.gameObject.SetActive(true);
            gameInfosPanel.EnterFrom(Vector3.down, () => { }, () => { leaveButton.interactable = true; });
        }
        
        public override void Hide()
        {
            // The object is deactivated in ExitTo's last callback, so it stays visible while the
            // info panel slides out. mainPanel is not exited here.
            gameInfosPanel.ExitTo(Vector3.left, null, () => gameObject.SetActive(false));
        }

        void OnDestroy()
        {
            // The handlers are removed from the game most recently passed to Prepare.
            if (viewData != null)
            {
                viewData.Pregame_OnPlayerAdded -= OnPlayerAdded;
                viewData.Pregame_OnPlayerRemoved -= OnPlayerRemoved;
                viewData.Pregame_OnGameReady -= OnGameReadyToStart;
                viewData.OnGameAborted -= GameAborted;
            }
        }
    }
}
