/*
 * Drives the online part of the menu as a state machine with Lobby, GameRoom and Out states,
 * linking the lobby, lobby-chat and game-room views to the lobby, online-game and scalable-server
 * services. Load must finish before Prepare, since Prepare subscribes to lobbyView events, and
 * Prepare must run before Show, which enters the lobby and switches to Lobby. Joining a game, or
 * creating an open one, leads through ShowGameRoom into GameRoom. Leaving, an abort or a server
 * disconnect returns to Lobby. The Lobby_, GameRoom_ and Out_ methods match the states passed to
 * SetState and are not called directly in this class.
 */
using System;
using UnityEngine;
using Analytics = TorveLix.Perudo.PerudoServices.Analytics;
using quarefen.VSS;
using quarefen.VSS.defaults;
using quarefen.scenesmanagement;
using UnityEngine.UI;
using DG.Tweening;
using quarefen.statemachine;
using TorveLix.Perudo.PerudoServices;
using com.zenmerix.async;
using TorveLix.Perudo.PerudoServices.Invite;
using TorveLix.Perudo.Menu.UI;

namespace TorveLix.Perudo.Menu.Online
{
    public class OnlineMenuController : StateMachine<OnlineMenuState>
    {
        [Scene] [SerializeField] private SceneStruct lobbyScene;
        private LobbyView lobbyView;
        [Scene] [SerializeField] private SceneStruct lobbyChatScene;
        private LobbyChatView lobbyChatView;
        [Scene] [SerializeField] private SceneStruct gameRoomScene;

        private LobbyGameRoomView gameRoomView;
        private LobbyService lobbyService;
        private OnlineGameService gameService;
        private PopupView popupView;
        private LanguageService ls;
        private Action OnQuit;
        private ScalableServerService ssService;


        /// <summary>
        /// The three view scenes load one after another, and the fields are assigned only after the
        /// last one has loaded, so none of them is set before callback runs.
        /// </summary>
        public void Load(Action callback)
        {
            ViewLoader.Load<LobbyView>(lobbyScene, lgv =>
            {
                ViewLoader.Load<LobbyChatView>(lobbyChatScene, chat =>
                {
                    ViewLoader.Load<LobbyGameRoomView>(gameRoomScene, grv =>
                    {
                        lobbyChatView = chat;
                        lobbyView = lgv;
                        gameRoomView = grv;
                        if (callback != null)
                            callback();
                    });
                });
            });
        }

        public void Prepare(PopupView popupView, PlayerCountPopup playerCountPopup, PopupInputView inputPopup)
        {
            ls = Services.Instance.GetService<LanguageService>();
            lobbyService = Services.Instance.GetService<LobbyService>();
            gameService = Services.Instance.GetService<OnlineGameService>();
            ssService = Services.Instance.GetService<ScalableServerService>();
            this.popupView = popupView;
            lobbyView.OnSelectGameButton += Lobby_OnSelectGame;
            lobbyView.OnCreateGame += Lobby_OnCreateGame;
            lobbyView.OnBackButton += Hide;
            // The lobby view receives the same shared popupView that this controller uses for join
            // and abort messages.
            lobbyView.Prepare(new LobbyVD() { lobbyService = lobbyService, popupView = popupView, playerCountPopup = playerCountPopup, inputPopup = inputPopup });

        }

        public void Show(Action onQuitOnline)
        {
            // OnQuit is stored here, and Hide runs it unless the hide is forced.
            OnQuit = onQuitOnline;
            lobbyService.EnterLobby();
            lobbyChatView.Prepare();
            lobbyChatView.Show();
            SetState(OnlineMenuState.Lobby);
        }

        /// <summary>
        /// This overload is wired to lobbyView.OnBackButton. Inside this class a bare Hide() binds
        /// to it, so the back button always runs OnQuit when one is set.
        /// </summary>
        private void Hide()
        {
            Hide(false);
        }

        public void Hide(bool force = false)
        {
            lobbyService.ExitLobby(Analytics.LobbyEndReason.quit);
            lobbyView.Hide();
            lobbyChatView.Hide();
            SetState(OnlineMenuState.Out);
            // force lets a caller leave the online menu without running the quit callback stored
            // by Show.
            if (!force && OnQuit != null)
                OnQuit();
        }

        #region Lobby
        private void Lobby_EnterState()
        {
            Services.Instance.GetService<ScreenService>().SetScreen(Analytics.Screens.lobby, Analytics.Context.menu, Analytics.ScreenPreviousNavAction.click_online_button);
            lobbyView.Show();
        }

        private void Lobby_OnSelectGame(GameDetails gameDetails, string password)
        {
            // The loading popup offers only a cancel label and stays up until JoinGame reports
            // back.
            popupView.Prepare(new PopupViewData() { titleText = ls.GetString("joining_game"), message = ls.GetString("wait"), noText = ls.GetString("cancel"), popupType = PopupType.loading });
            popupView.Show();
            lobbyService.JoinGame(gameDetails, password, (joinSuccess, perudoGame) =>
            {
                if (joinSuccess)
                {
                    // The game room is prepared and the state switches before the loading popup is
                    // hidden.
                    ShowGameRoom(perudoGame);
                    popupView.Hide();
                }
                else
                {
                    popupView.Hide();
                    // On failure the same popup is hidden, prepared again as an alert with only an
                    // OK button, and shown again.
                    popupView.Prepare(new PopupViewData() { titleText = ls.GetString("joining_game"), message = ls.GetString("joining_game_fail"), popupType = PopupType.alert, yesText = ls.GetString("ok") });
                    popupView.Show(null, null);
                }
            });
        }

        /// <summary>
        /// The disconnect handler is subscribed here and unsubscribed in GameRoom_ExitState, or here
        /// when the creation ends without entering the game room.
        /// </summary>
        private void Lobby_OnCreateGame(OnlineGameSettings gameSettings)
        {
            ssService.OnDisconnectedToSS += OnDisconnected;
            // This uses its own popup from UIUtils rather than the shared popupView, so a failure
            // can turn that same popup into an alert through Prepare alone, without calling Show
            // again.
            PopupView loaderPopup = UIUtils.Instance.CreatePopup(new PopupViewData() { popupType = PopupType.loading, titleText = ls.GetString("creating_game"), message = ls.GetString("wait") });
            loaderPopup.Show();

            switch (gameSettings.gameType)
            {
                case OnlineGameSettings.GameType.Invite:
                    InvitationService iservice = Services.Instance.GetService<InvitationService>();
                    iservice.CreateInvitationalGame(gameSettings, success =>
                    {
                        // An invitational game never enters the game room here, so the disconnect
                        // handler is dropped whatever the result.
                        ssService.OnDisconnectedToSS -= OnDisconnected;
                        if (success)
                        {
                            loaderPopup.Hide();
                        }
                        else
                        {
                            loaderPopup.Prepare(new PopupViewData() { popupType = PopupType.cancelableAlert, titleText = ls.GetString("error"), message = ls.GetString("game_creation_fail"), yesText = ls.GetString("ok") });
                        }
                    });
                    break;
                case OnlineGameSettings.GameType.Open:
                    lobbyService.CreateGame(gameSettings, (success, game) =>
                {
                    if (success)
                    {
                        loaderPopup.Hide();
                        ShowGameRoom(game);
                    }
                    else
                    {
                        ssService.OnDisconnectedToSS -= OnDisconnected;
                        loaderPopup.Prepare(new PopupViewData() { popupType = PopupType.cancelableAlert, titleText = ls.GetString("error"), message = ls.GetString("game_creation_fail"), yesText = ls.GetString("ok") });
                    }
                });
                    break;
            }
        }

        /// <summary>
        /// The lobby tabs stay hidden while the game room is up; GameRoom_ExitState shows them
        /// again.
        /// </summary>
        private void Lobby_ExitState()
        {
            lobbyView.HideTabs();
        }
        #endregion

 
        #region GameRoom

        private void ShowGameRoom(OnlineGame game)
        {
            Services.Instance.GetService<ScreenService>().SetScreen(Analytics.Screens.lobby_game_room, Analytics.Context.menu, Analytics.ScreenPreviousNavAction.click_game_button);
            gameRoomView.Prepare(game);
            SetState(OnlineMenuState.GameRoom);
        }

        private void GameRoom_EnterState()
        {
            // Each entry subscribes these three handlers once, and GameRoom_ExitState removes the
            // same three, so repeated visits do not stack handlers.
            gameRoomView.OnGameAborted += GameRoom_OnGameAborted;
            gameRoomView.OnLeaveGameButton += GameRoom_Leave;
            gameRoomView.OnReadyToPlay += GameRoom_OnGameReady;
            gameRoomView.Show();

        }

        private void GameRoom_OnGameReady()
        {
            // Starting the game is handed to ApplicationManager, and the state is not changed
            // here.
            ApplicationManager.Instance.StartOnlineGame();
        }

        private void GameRoom_Leave()
        {
            // The service leaves the game before the state goes back to Lobby.
            gameService.GameRoomLeaveGame();
            SetState(OnlineMenuState.Lobby);
        }

        private void GameRoom_OnGameAborted()
        {
            Kilogger.Info("GAME ROOM :: GAME WAS ABORTED");
            // This uses the shared popupView with only an OK button and attaches no callback.
            popupView.Prepare(new PopupViewData()
            {
                popupType = PopupType.alert,
                titleText = ls.GetString("game_aborted"),
                message = ls.GetString("game_aborted_detail"),
                yesText = ls.GetString("ok")
            });
            popupView.Show();
            SetState(OnlineMenuState.Lobby);
        }

        private void GameRoom_ExitState()
        {
            // This removes the handler added in Lobby_OnCreateGame. A room joined through
            // Lobby_OnSelectGame never added one, and removing a delegate that is not subscribed
            // has no effect.
            ssService.OnDisconnectedToSS -= OnDisconnected;
            gameRoomView.OnGameAborted -= GameRoom_OnGameAborted;
            gameRoomView.OnLeaveGameButton -= GameRoom_Leave;
            gameRoomView.OnReadyToPlay -= GameRoom_OnGameReady;
            gameRoomView.Hide();
            lobbyView.ShowTabs();
        }

        private void OnDisconnected()
        {
            // Sends the menu back to Lobby from whatever state it is in, without showing a popup.
            SetState(OnlineMenuState.Lobby);
        }

        #endregion

        #region Out
        /// <summary>
        /// Nothing happens on entering Out, because Hide does the cleanup before it switches to
        /// this state.
        /// </summary>
        private void Out_EnterState()
        {
        }
        #endregion
    }
}
