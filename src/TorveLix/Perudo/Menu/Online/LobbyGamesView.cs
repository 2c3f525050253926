/*
 * Lists open lobby games, keeps the list filtered and turns clicks into join requests for the
 * caller. Show subscribes to the lobby service's game-list event, binds the create and quick-play
 * buttons, and builds the filter through LobbyGameFilter.Init, subscribing to its change event;
 * Hide and OnDestroy remove both subscriptions. Each game-list update destroys every row and
 * rebuilds it with the current filter applied, while a filter change re-applies the filter to the
 * existing rows. Private games ask for a password through the input popup before
 * OnSelectGameButton is raised.
 */
namespace TorveLix.Perudo.Menu.Online
{
    using TorveLix.Perudo.Audio;
    using TorveLix.Perudo.Commons;
    using TorveLix.Perudo.Menu.UI;
    using TorveLix.Perudo.PerudoServices;
    using com.zenmerix.async;
    using quarefen;
    using quarefen.tools;
    using quarefen.VSS;
    using quarefen.VSS.defaults;
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;
    

    /// <summary>
    /// View data must be set before Show, which dereferences lobbyService and playerCountPopup;
    /// JoinRequest later uses inputPopup.
    /// </summary>
    public class LobbyGamesVD
    {
        public PlayerCountPopup playerCountPopup;
        public LobbyService lobbyService;
        public PopupView popupView;
        public PopupInputView inputPopup;
    }

    public class LobbyGamesView : View<LobbyGamesVD>
    {

        [SerializeField]
        LobbyGameView lobbyGamePanelTemplate;
        [SerializeField]
        Transform lobbyGamesListParent;
        [SerializeField]
        GameObject lobbyLoading;

        [SerializeField]
        GameObject noGamesPanel;
        [SerializeField]
        GameObject noGamesText;
        [SerializeField]
        GameObject noGamesFilterText;
        [SerializeField]
        Button noGamesCreateButton;

        [SerializeField]
        GameObject actionsPanel;
        [SerializeField]
        Button quickPlayButton;
        [SerializeField]
        Button createGameButton;

        [SerializeField]
        LobbyGameFilter filters;
        [SerializeField]
        AudioClip buttonClip;

        public event Action<GameDetails, string> OnSelectGameButton;
        public event Action OnCreateGameButton;

        GameFilterData filterData;

        List<LobbyGameView> lobbyGamePanels = new List<LobbyGameView>();
        
        /// <summary>
        /// Set by UpdateGames and read by SetNoGameInfos, including calls from OnFilterChanged, so
        /// the empty-list panels follow the last received list.
        /// </summary>
        bool emptyGameList;

        /// <summary>
        /// Both panels start hidden until the first game list reaches SetNoGameInfos.
        /// </summary>
        void Awake()
        {
            this.actionsPanel.SetActive(false);
            this.noGamesPanel.SetActive(false);
        }


        public override void Show()
        {
            gameObject.SetActive(true);

            viewData.lobbyService.GameListUpdated += UpdateGames;
            
            createGameButton.onClick.RemoveAllListeners();
            noGamesCreateButton.onClick.RemoveAllListeners();

            createGameButton.onClick.AddListener(() =>
            {
                if (OnCreateGameButton != null)
                    this.OnCreateGameButton();
            });

            noGamesCreateButton.onClick.AddListener(() =>
            {
                if (OnCreateGameButton != null)
                    this.OnCreateGameButton();
            });
                        
            // Init returns a new filter object on every Show; Hide and OnDestroy remove the
            // handler from the current one.
            filterData = filters.Init(viewData.playerCountPopup);
            filterData.OnFilterChanged += OnFilterChanged;

            quickPlayButton.onClick.RemoveAllListeners();
            quickPlayButton.onClick.AddListener(() =>
           {
               // Joins the first row, in list order, whose game passes the filter, which is the
               // first visible row; if none passes, the click does nothing.
               foreach (LobbyGameView gameView in lobbyGamePanels)
               {
                   if (gameView.FitFilters(filterData))
                   {
                       JoinRequest(gameView.GameDetails);
                       break;
                   }
               }
            });
        }

        public override void Hide()
        {
            if (filterData != null)
                filterData.OnFilterChanged -= OnFilterChanged;
            if (viewData != null)
            {
                viewData.lobbyService.GameListUpdated -= UpdateGames;
            
            }

            gameObject.SetActive(false);
        }

        private void OnDestroy()
        {
            if (filterData != null)
                filterData.OnFilterChanged -= OnFilterChanged;
            if (viewData != null)
            {
                viewData.lobbyService.GameListUpdated -= UpdateGames;
            }
        }

        public void Toggle(bool state)
        {
            if (state)
            {
                Show();
                AudioManager.Instance.PlayShortOneShot(buttonClip);
            }
            else
                Hide();
        }

        void UpdateGames(List<GameDetails> gameList)
        {
            Kilogger.Debug("LOBBY GAMES VIEW :: UPDATING GAME LIST ");
            ShowLoading();

            // Rows are destroyed before the activity check, so an update arriving while the view
            // is inactive leaves the list empty until the next update.
            ClearGamePanels();

            // Affichage list des games
            if (!this.gameObject.activeInHierarchy)
                return;

            // A null list counts as empty; an empty list shows the no-games panel with its create
            // button and hides the actions panel.
            emptyGameList = (gameList == null) || (gameList.Count == 0);
            if (emptyGameList)
            {
                Kilogger.Warn("LOBBY GAMES VIEW :: RECEIVED AN EMPTY GAME LIST");
                gameList = new List<GameDetails>();

                SetNoGameInfos();
                return;
            }
                        
            CreateGamePanels(gameList);

        }

        void CreateGamePanels(List<GameDetails> gameList)
        {
            bool areGamesWithFilters = false;
            foreach (GameDetails gameDetails in gameList)
            {
                LobbyGameView lobbyGamePanel = CreateGamePanel(gameDetails);
                lobbyGamePanels.Add(lobbyGamePanel);
                // The filter call sits left of the OR so every row is filtered; with the operands
                // swapped, rows after the first match would skip ApplyGameFilter and stay visible.
                areGamesWithFilters = lobbyGamePanel.ApplyGameFilter(filterData) || areGamesWithFilters;
            }

            SetNoGameInfos(areGamesWithFilters);
        }

        /// <summary>
        /// Example: a non-empty list where no row passes turns on the actions panel and the
        /// no-games panel with its filter text, and hides the general text and create button. The
        /// default true is used only for the empty list, where emptyGameList settles every panel.
        /// </summary>
        void SetNoGameInfos(bool areGamesWithFilters=true)
        {
            actionsPanel.SetActive(!emptyGameList);

            noGamesPanel.SetActive(emptyGameList || !areGamesWithFilters);
            noGamesText.SetActive(emptyGameList);
            noGamesFilterText.SetActive(!emptyGameList && !areGamesWithFilters);
            noGamesCreateButton.gameObject.SetActive(emptyGameList);
        }

        LobbyGameView CreateGamePanel(GameDetails game)
        {
            LobbyGameView lobbyGamePanel = Instantiate(lobbyGamePanelTemplate, lobbyGamesListParent, false);
            lobbyGamePanel.Prepare(game);
            lobbyGamePanel.Show();
            // Row clicks route to this view's JoinRequest, which adds the password step.
            lobbyGamePanel.JoinRequest += JoinRequest;
            return lobbyGamePanel;
        }
        void ClearGamePanels()
        {
            foreach (LobbyGameView lgv in this.lobbyGamePanels)
            {
                Destroy(lgv.gameObject);
            }

            this.lobbyGamePanels.Clear();
        }

        /// <summary>
        /// Cancelling the password popup raises nothing; public games pass an empty password.
        /// </summary>
        void JoinRequest(GameDetails game)
        {
            if (game.configuration.@private)
            {
                InputPopupViewData data = new InputPopupViewData()
                {
                    message = "Please enter the game password to join",
                    placeholder = "Password",
                    titleText = "Game locked",
                    validateText = "Join"
                };

                viewData.inputPopup.Prepare(data);
                viewData.inputPopup.Show(
                    (password) =>
                    {
                        if (OnSelectGameButton != null)
                        {
                            OnSelectGameButton(game, password);
                        }
                    },
                    () => { });
            }
            else if (OnSelectGameButton != null)
            {
                OnSelectGameButton(game, string.Empty);
            }
        }

        void OnFilterChanged(GameFilterData filterData)
        {
            // Keeps the object passed by the event, which quick play then reads.
            this.filterData = filterData;
            bool areGamesWithFilters = false;
            foreach (LobbyGameView lobbyGamePanel in lobbyGamePanels)
            {
                areGamesWithFilters = lobbyGamePanel.ApplyGameFilter(filterData) || areGamesWithFilters;
            }

            SetNoGameInfos(areGamesWithFilters);
        }
        
        void HideLoading()
        {
            lobbyLoading.SetActive(false);
        }
        void ShowLoading()
        {
            // The spinner appears only while the view is active; HideLoading goes to DelayInvoke
            // with 0.7, so hiding is timed rather than tied to when the rows finish building.
            if (this.gameObject.activeInHierarchy)
            {
                lobbyLoading.SetActive(true);
                MonobehaviourTools.DelayInvoke(this, HideLoading, 0.7f);
            }
        }
    }
}
