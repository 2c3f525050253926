/*
 * Runs the lobby screen, with three tabs for the games list, the player list and game creation.
 * Each tab toggle drives its content view's Toggle, as wired in Awake. Prepare hands the lobby
 * service and popups to the games view and passes its game selection, and the create view's
 * OnCreate, to this view's owner. The games view's create button switches to the create tab. Show
 * resets the tabs to the games list and slides both panels in from the left, and Hide slides them
 * out the same way.
 */
using TorveLix.Perudo.PerudoServices;
using quarefen.VSS;
using quarefen.VSS.defaults;
using System;
using com.zenmerix.async;
using UnityEngine;
using UnityEngine.UI;

namespace TorveLix.Perudo.Menu.Online
{
    /// <summary>
    /// Bundles the lobby service and popups that Prepare hands on to the child views.
    /// </summary>
    public class LobbyVD
    {
        public UI.PlayerCountPopup playerCountPopup;
        public LobbyService lobbyService;
        public PopupView popupView;
        public PopupInputView inputPopup;
    }

    public class LobbyView : View<LobbyVD>
    {
        [SerializeField]
        private SlideablePanel tabsPanel;
        [SerializeField]
        private SlideablePanel mainPanel;

        [SerializeField]
        private Button backButton;

        [Header("Tabs toggles")]
        [SerializeField]
        private Toggle gamesToggle;
        [SerializeField]
        private Toggle playersToggle;
        [SerializeField]
        private Toggle createToggle;

        [Header("Content Views")]
        [SerializeField]
        private LobbyGamesView lobbyGamesView;
        [SerializeField]
        private LobbyPlayersView lobbyPlayersView;
        [SerializeField]
        private LobbyCreateGameView lobbyCreateView;

        public event Action<GameDetails, string> OnSelectGameButton;
        public event Action<OnlineGameSettings> OnCreateGame;
        /// <summary>
        /// A plain delegate field rather than an event. The back button's lambda reads it at click
        /// time, so an owner may assign it after Prepare.
        /// </summary>
        public Action OnBackButton;

        protected void Awake()
        {
            gamesToggle.onValueChanged.AddListener(lobbyGamesView.Toggle);
            playersToggle.onValueChanged.AddListener(lobbyPlayersView.Toggle);
            createToggle.onValueChanged.AddListener(lobbyCreateView.Toggle);

            // Both panels start inactive until Show slides them in.
            tabsPanel.gameObject.SetActive(false);
            mainPanel.gameObject.SetActive(false);
        }

        public override void Show()
        {
            gameObject.SetActive(true);

            // Setting isOn raises onValueChanged when the value changes, so the content views
            // follow the tab reset.
            gamesToggle.isOn = true;
            playersToggle.isOn = false;
            createToggle.isOn = false;

            tabsPanel.EnterFrom(Vector3.left, null, null);
            mainPanel.EnterFrom(Vector3.left, null, null);
        }

        public override void Hide()
        {
            tabsPanel.ExitTo(Vector3.left, null, null);
            mainPanel.ExitTo(Vector3.left, null, null);
        }

        public void HideTabs()
        {
            tabsPanel.ExitTo(Vector3.up, null, null);
        }

        public void ShowTabs()
        {
            tabsPanel.EnterFrom(Vector3.up, null, null);
        }

        public override void Prepare(LobbyVD lobbyVD)
        {
            base.Prepare(lobbyVD);

            // Clearing first leaves a single back listener after repeated Prepare calls.
            backButton.onClick.RemoveAllListeners();
            backButton.onClick.AddListener(() => { OnBackButton?.Invoke(); });

            lobbyGamesView.Prepare(new LobbyGamesVD {
                lobbyService = lobbyVD.lobbyService,
                popupView = lobbyVD.popupView,
                playerCountPopup = lobbyVD.playerCountPopup,
                inputPopup = lobbyVD.inputPopup
            });
            // This adds the handlers on OnSelectGameButton at this moment, so handlers attached to
            // this view's event after Prepare are not forwarded.
            lobbyGamesView.OnSelectGameButton += OnSelectGameButton;
            // Turning the create toggle on opens the create tab through its onValueChanged
            // listener.
            lobbyGamesView.OnCreateGameButton += () => createToggle.isOn = true;

            lobbyPlayersView.Prepare();

            // The same timing holds as for OnSelectGameButton: OnCreate gets the handlers present
            // now.
            lobbyCreateView.OnCreate += OnCreateGame;
            ProfileService profile = Services.Instance.GetService<ProfileService>();
            // The create view gets fresh default settings on every Prepare.
            lobbyCreateView.Prepare(new OnlineGameSettings(), viewData.playerCountPopup, lobbyVD.popupView);
        }
    }
}
