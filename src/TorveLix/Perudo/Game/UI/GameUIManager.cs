/*
 * Loads the in-game HUD, options, chat and tutorial scenes additively, one after another, and
 * prepares them for a game. After that it switches between a game state and an options state
 * through the StateMachine base, whose handlers follow a State_EnterState naming pattern. The
 * options button leads to Options, and resuming from options leads back to Game. Modal popups are
 * shown with localized text for forfeit, abort, lost connection and timeouts. Chat is prepared and
 * wired only for online games.
 */
using System;
using quarefen.scenesmanagement;
using quarefen.statemachine;
using quarefen.VSS;
using quarefen.VSS.defaults;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TorveLix.Perudo.Game.UI
{
    public class GameUIManager: StateMachine<GameUIState>
    {
        /// <summary>
        /// Scene references loaded in Load, each expected to contain the view type named there.
        /// </summary>
        [Scene][SerializeField] private SceneStruct gameHUDScene;
        [Scene][SerializeField] private SceneStruct gameOptionsScene;
        [Scene][SerializeField] private SceneStruct gameChatScene;
        [Scene][SerializeField] private SceneStruct gameTutoUI;
        /// <summary>
        /// Prepared and wired only in online games.
        /// </summary>
        GameChat gameChat;

        public event Action OnQuit;
        public event Action<bool> OnChatToggle;

		public GameUI GameHUD { get; private set; }
        public GameOptionsView GameOptions { get; private set; }
        public TutoUI GameTutoUI { get; private set; }

        [SerializeField] PopupView popup;

        /// <summary>
        /// Each load starts only when the previous scene has completed. All four views are assigned
        /// together at the end, so the properties stay null until the callback fires, and Prepare
        /// must come after it.
        /// </summary>
        public void Load(Action callback)
        {
            ViewLoader.Load<GameUI>(gameHUDScene, (hud) =>
            {
                ViewLoader.Load<GameOptionsView>(gameOptionsScene, (options) =>
                {
                    ViewLoader.Load<GameChat>(gameChatScene, (chat) =>
                    {
                        ViewLoader.Load<TutoUI>(gameTutoUI, (tutoUI) =>
                        {
                            GameHUD = hud;
                            GameOptions = options;
                            gameChat = chat;
                            GameTutoUI = tutoUI;
                            if(callback != null)
                            {
                                callback();
                            }
                        }, LoadSceneMode.Additive);
                    }, LoadSceneMode.Additive);
                }, LoadSceneMode.Additive);
            }, LoadSceneMode.Additive);
        }

        /// <summary>
        /// Each handler is removed before it is added, so repeated calls don't stack duplicate
        /// subscriptions.
        /// </summary>
        public void Prepare(GameUIData uiData, GameOptionsVD optionsData)
        {
            GameHUD.Prepare(uiData);
            // show game chat only in online game
            GameHUD.ChatEnabled(optionsData.isOnlineGame);
            
            // prepare+wire the options
            GameOptions.OnResume -= ShowGame;
            GameOptions.OnResume += ShowGame;
            // Inside this class, OnQuit is the current delegate value. Adding it copies the
            // subscribers present now, so handlers added to OnQuit after Prepare are not reached.
            // If there are none yet, nothing is added.
            GameOptions.OnQuit -= OnQuit;
            GameOptions.OnQuit += OnQuit;
            GameOptions.Prepare(optionsData);

            if(optionsData.isOnlineGame)
            {
                // prepare+wire game chat only for online game
                gameChat.Prepare(uiData);
                // As with OnQuit, only OnChatToggle subscribers present at this moment are passed
                // to the chat.
                gameChat.OnShowChanged -= OnChatToggle;
                gameChat.OnShowChanged += OnChatToggle;
                // The chat's visibility also drives the HUD's chat state.
                gameChat.OnShowChanged -= GameHUD.ChatEnabled;
                gameChat.OnShowChanged += GameHUD.ChatEnabled;
                gameChat.Show();
            }

            this.ShowGame();
        }

        [ContextMenu("Toggle Chat")]
        void ToggleChat()
        {
            gameChat.Toggle();
        }

        void ShowGame()
        {
            this.SetState(GameUIState.Game);
        }

        /// <summary>
        /// The options button handler is re-added on each entry because ShowOptions removes it.
        /// </summary>
        void Game_EnterState()
        {
            GameHUD.OnOptionsButton -= this.ShowOptions;
			GameHUD.OnOptionsButton += this.ShowOptions;
            GameHUD.Show();
        }

        void Game_ExitState()
        {
        }

        /// <summary>
        /// Unsubscribes first, so pressing the button again while options are open doesn't re-enter
        /// Options.
        /// </summary>
        void ShowOptions()
        {
            GameHUD.OnOptionsButton -= this.ShowOptions;
            this.SetState(GameUIState.Options);
        }

        void Options_EnterState()
        {
            GameOptions.Show();
        }

        void Options_ExitState()
        {
            
        }

        /// <summary>
        /// Shown without callbacks, so it stays up until HidePopup is called.
        /// </summary>
        public void DisplayForfeitPopup()
        {
            var langService = Services.Instance.GetService<PerudoServices.LanguageService>();
            popup.Prepare(new PopupViewData(){
                popupType = PopupType.cancelableLoading,
                titleText = langService.GetString("forfeiting"),
                message = langService.GetString("forfeiting_game")
            }); 
            popup.Show();
        }

        /// <summary>
        /// Both the confirm and cancel paths open the main menu.
        /// </summary>
        public void DisplayAbortPopup()
        {
            var langService = Services.Instance.GetService<PerudoServices.LanguageService>();
            popup.Prepare(new PopupViewData(){
                popupType = PopupType.alert,
                titleText = langService.GetString("game_aborted"),
                message = langService.GetString("game_aborted_detail"),
                yesText = langService.GetString("quit")
            }); 
            popup.Show((result) =>
            {
                ApplicationManager.Instance.OpenMainMenu();
            }, () =>
            {
                ApplicationManager.Instance.OpenMainMenu();
            });
        }

        /// <summary>
        /// A loading popup with no callbacks, closed with HidePopup.
        /// </summary>
        public void DisplayConnectionLostPopup()
        {
            var langService = Services.Instance.GetService<PerudoServices.LanguageService>();
            popup.Prepare(new PopupViewData()
            {
                popupType = PopupType.loading,
                titleText = langService.GetString("connection_lost"),
                message = langService.GetString("reconnection_try")
            }); 
            popup.Show();
        }

        public void HidePopup()
        {
            popup.Hide();
        }

        /// <summary>
        /// The player's name fills the localized message.
        /// </summary>
        public void DisplayPlayerForfeitedPopup(PlayerGraphicData playerGraphicData)
        {
            var langService = Services.Instance.GetService<PerudoServices.LanguageService>();
            popup.Prepare(new PopupViewData(){
                popupType = PopupType.alert,
                titleText = langService.GetString("player_left"),
                message = langService.GetString("player_left_detail", playerGraphicData.name),
                yesText = langService.GetString("ok")
            });
            popup.Show();
        }

        public void DisplayPlayerTimeoutPopup(PlayerGraphicData playerGraphicData)
        {
            var langService = Services.Instance.GetService<PerudoServices.LanguageService>();
            popup.Prepare(new PopupViewData()
            {
                popupType = PopupType.alert,
                titleText = langService.GetString("player_timeout"),
                message = langService.GetString("player_timeout_detail", playerGraphicData.name),
                yesText = langService.GetString("ok")
            });
            popup.Show();
        }
        
        /// <summary>
        /// The callback runs on confirm whatever the bool result is, and the cancel path is null.
        /// </summary>
        public void DisplayGameTimeoutPopup(Action callback)
        {
            var langService = Services.Instance.GetService<PerudoServices.LanguageService>();
            popup.Prepare(new PopupViewData()
            {
                popupType = PopupType.alert,
                titleText = langService.GetString("player_timeout"),
                message = langService.GetString("local_player_timeout_detail"),
                yesText = langService.GetString("ok")
            });
            popup.Show((bool b) => callback(), null);
        }
    }
}
