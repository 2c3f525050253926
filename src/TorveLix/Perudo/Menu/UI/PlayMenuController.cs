/*
 * Runs the play menu as a state machine that moves a PlayMenuView between the map, game-mode,
 * solo, pass-and-play and online screens. Load fetches the view scene, and Prepare gets the
 * profile and screen services and routes the view's game-mode choice back here; only after both
 * can Show and the state changes work. Choosing Solo or Pass and Play flips the view to a settings
 * screen, and the settings it returns start a local game through ApplicationManager. Context-menu
 * entries set the profile's map index and refresh the map view.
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
using TorveLix.Perudo.Commons;
using TorveLix.Perudo.Menu.Online;
using TorveLix.Perudo.Game;

namespace TorveLix.Perudo.Menu.UI
{
    public class PlayMenuController : StateMachine<PlayMenuState>
    {

        [Scene] [SerializeField] private SceneStruct playMenuScene;
        private PlayMenuView playMenuView;
        /// <summary>
        /// Other code sets this, and it is told of each chosen mode before this controller changes
        /// state.
        /// </summary>
        internal Action<GameMode> onGameModeSelected;

        private ProfileService profileService;
        private ScreenService screenService;

        /// <summary>
        /// The callback runs once the view scene has loaded and playMenuView is set, and Prepare
        /// depends on that.
        /// </summary>
        public void Load(Action callback)
        {
            ViewLoader.Load<PlayMenuView>(playMenuScene, menu =>
            {
                playMenuView = menu;
                if (callback != null)
                    callback();
            });
        }

        public void Prepare(PlayMenuVD data)
        {
            profileService = Services.Instance.GetService<ProfileService>();
            screenService = Services.Instance.GetService<ScreenService>();
            playMenuView.onGameModeSelected = OnGameModeSelected;
            playMenuView.Prepare(data);
        }

        public void Show(Action callback = null)
        {
            playMenuView.Show();
        }

        public void Hide()
        {
            playMenuView.Hide();
        }

        public void ShowLeft()
        {
            playMenuView.ShowLeft();
        }

        public void HideLeft()
        {
            playMenuView.HideLeft();
        }

        public void ToggleGameMode()
        {
            // Any state other than GameMode, including the play states, goes to GameMode. The
            // analytics screen is recorded before the switch.
            if (CurrentState == PlayMenuState.GameMode)
            {
                screenService.SetScreen(Analytics.Screens.map, Analytics.Context.menu, Analytics.ScreenPreviousNavAction.click_main_button);
                SetState(PlayMenuState.Map);
            }
            else
            {
                screenService.SetScreen(Analytics.Screens.gamemode_selection, Analytics.Context.menu, Analytics.ScreenPreviousNavAction.click_main_button);
                SetState(PlayMenuState.GameMode);
            }
        }

        private void OnGameModeSelected(GameMode mode)
        {
            // The outside hook runs before the state changes, so CurrentState still holds the old
            // state while it runs.
            if (onGameModeSelected != null)
                onGameModeSelected(mode);
            switch (mode)
            {
                case GameMode.Online:
                    SetState(PlayMenuState.PlayOnline);
                    break;
                case GameMode.PassAndPlay:
                    SetState(PlayMenuState.PlayPP);
                    break;
                case GameMode.Solo:
                    SetState(PlayMenuState.PlaySolo);
                    break;
                // Any other mode leaves the state unchanged.
                default:
                    break;
            }

        }

        private void Map_EnterState()
        {
            playMenuView.FlipToMap();
        }

        private void GameMode_EnterState()
        {
            playMenuView.FlipToGameMode();
        }

        private void PlaySolo_EnterState()
        {
            // The view flips to the solo screen and is given a callback that starts the game with
            // the chosen settings.
            playMenuView.FlipToSolo(soloSettings => { StartSolo(soloSettings); });
        }

        private void StartSolo(SoloGameSettings soloGameSettings)
        {
            // The first player is always index 0, and the AI difficulty comes from the solo
            // settings.
            ApplicationManager.Instance.StartLocalGame(new GameSettings()
            {
                firstPlayerIndex = 0,
                gameMode = GameMode.Solo,
                numberOfPlayers = soloGameSettings.playerCount,
                AIDifficulty = soloGameSettings.difficulty,
                playerGraphicDatas = soloGameSettings.players,
                environment = soloGameSettings.environment
            });
        }

        private void PlayPP_EnterState()
        {
            playMenuView.FlipToPP(ppSettings => { StartPP(ppSettings); });
        }

        private void StartPP(PPSettings ppSettings)
        {
            // The setup matches StartSolo, except that no AI difficulty is set.
            ApplicationManager.Instance.StartLocalGame(new GameSettings()
            {
                firstPlayerIndex = 0,
                gameMode = GameMode.PassAndPlay,
                numberOfPlayers = ppSettings.playersCount,
                playerGraphicDatas = ppSettings.players,
                environment = ppSettings.environment
            });
        }

        private void PlayOnline_EnterState()
        {
            // Online shows the same map flip as the Map state.
            playMenuView.FlipToMap();
        }

        /// <summary>
        /// Each of these entries writes a fixed index into the profile and redraws the map.
        /// </summary>
        [ContextMenu("Go to Start")]
        public void GoToStart()
        {
            SetMapIndex(0);
        }

        [ContextMenu("Go to Temple")]
        public void GoToTemple()
        {
            SetMapIndex(16);
        }

        [ContextMenu("Go to Boat")]
        public void GoToBoat()
        {
            SetMapIndex(21);
        }


        [ContextMenu("Go to Jungle")]
        public void GoToJungle()
        {
            SetMapIndex(30);
        }

        [ContextMenu("Go to Beach")]
        public void GoToBeach()
        {
            SetMapIndex(41);
        }

        [ContextMenu("Go to Jade")]
        public void GoToJade()
        {
            SetMapIndex(54);
        }

        [ContextMenu("Go to Gold")]
        public void GoToGold()
        {
            SetMapIndex(64);
        }


        [ContextMenu("Go to End")]
        public void GoToEnd()
        {
            SetMapIndex(68);
        }

        [ContextMenu("Advance 1")]
        public void GoToOneMore()
        {
            // This steps from the stored index with no bounds, so Back 1 at index 0 writes -1.
            SetMapIndex(profileService.Profile.MapIndex + 1);
        }

        [ContextMenu("Back 1")]
        public void GoToOneLess()
        {
            SetMapIndex(profileService.Profile.MapIndex - 1);
        }

        private void SetMapIndex(int index)
        {
            profileService.Profile.MapIndex = index;
            playMenuView.UpdateMap();
        }
    }
}
