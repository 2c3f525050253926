/*
 * Starts a match by loading scenes and then wiring the game manager, UI and graphics together, for
 * offline games, the tutorial and online games. Each entry point runs the same chain, with each
 * step started from the previous step's callback. First LoadScenes loads the environment scene,
 * the graphics scene and the UI. Next a Prepare step fills UI and graphics data from the
 * GameManager, and then a Start step hands control to it. The settings and the loaded graphic and
 * sound managers are kept in fields shared by these steps.
 */
using TorveLix.Perudo.Commons;
using quarefen.scenesmanagement;
using System;
using UnityEngine.SceneManagement;
using TorveLix.Perudo.Game.Graphics;
using UnityEngine;
using TorveLix.Perudo.PerudoServices;
using quarefen.VSS;
using TorveLix.Perudo.PerudoServices.Analytics;
using TorveLix.Perudo.Game.UI;
using TorveLix.Perudo.Game.Sound;
using quarefen.services.analytics;

namespace TorveLix.Perudo.Game
{
    public class GameAppState : MonoBehaviour
    {
        [Header("Data")]
        [SerializeField]
        PerudoEnvironments environments = null;

        [Header("Scenes")]
        [Scene]
        [SerializeField]
        SceneStruct gameGraphicScene = null;

        [Header("Managers")]
        [SerializeField]
        GameManager gameManager = null;

        [SerializeField]
        GameUIManager gameUIManager = null;

        [Header("Settings")]
        [SerializeField]
        GameSettings gameSettings = null;

        [Header("Tuto Settings")]
        [SerializeField]
        GameSettings tutoGameSettings = null;

        GameGraphicManager gameGraphic = null;
        GameSoundManager gameSoundManager = null;

        public void Start()
        {
            // Without an ApplicationManager the scene was opened on its own, so this object
            // survives scene changes and a game starts in single load mode with the serialized
            // settings and no completion callback.
            if (!ApplicationManager.Instance)
            {
                DontDestroyOnLoad(gameObject);
                CreateAndStartGame(null, LoadSceneMode.Single);
            }
        }

        /// <summary>
        /// Overwrites the stored settings and loads additively, keeping the calling scene.
        /// </summary>
        public void CreateAndStartGame(GameSettings gameSettings, Action onGameStarted)
        {
            this.gameSettings = gameSettings;
            CreateAndStartGame(onGameStarted, LoadSceneMode.Additive);
            Services.Instance.GetService<ScreenService>().SetScreen(Screens.ingame, Context.ingame, ScreenPreviousNavAction.click_game_button);
        }

        private void CreateAndStartGame(Action onGameStarted, LoadSceneMode loadMode)
        {
            LoadScenes(() => {
                PrepareGame(() => {
                    StartGame(onGameStarted);
                });
            }, loadMode);
        }

        private void PrepareGame(Action callback)
        {
            GameGraphicData graphicData;
            GameUIData uiData;
            // Offline games get a new random id on each start.
            string gameId = Guid.NewGuid().ToString();
            gameManager.PrepareGame(gameId, gameSettings, out graphicData, out uiData);

            uiData.soundManager = gameSoundManager;

            // Removing before adding keeps exactly one subscription when several games are
            // prepared on the same instance.
            gameUIManager.OnChatToggle -= gameGraphic.SetGameChatSpace;
            gameUIManager.OnChatToggle += gameGraphic.SetGameChatSpace;

            gameUIManager.Prepare(uiData, new GameOptionsVD() { isOnlineGame = false });

            // Graphics preparation completes asynchronously and then calls callback, which starts
            // the game.
            gameGraphic.Prepare(graphicData, callback);
        }

        private void StartGame(Action callback)
        {
            gameManager.StartGame(gameGraphic, gameUIManager, callback);
        }

        [ContextMenu("End Game")]
        void EndGame()
        {
            gameManager.EndGame();
        }

        public void CreateAndStartOnlineGame(Action onGameStarted)
        {
            Services.Instance.GetService<ScreenService>().SetScreen(Screens.ingame, Context.ingame, ScreenPreviousNavAction.click_game_button);

            OnlineGame currentGame = Services.Instance.GetService<OnlineGameService>().CurrentGame;

            // A game that is not READY is only logged, and it is still marked running and started.
            if (currentGame.AppGameState != AppGameState.READY)
            {
                Kilogger.Warn("GAME APP STATE :: STARTING A GAME THAT IS NOT READY");
            }

            currentGame.SetRunning();

            LoadScenes(() => {
                PrepareOnlineGame(() => {
                    StartOnlineGame(onGameStarted);
                });
            }, LoadSceneMode.Additive);
        }

        private void PrepareOnlineGame(Action callback)
        {
            GameGraphicData graphicData;
            GameUIData uiData;
            OnlineGame currentGame = Services.Instance.GetService<OnlineGameService>().CurrentGame;

            gameManager.PrepareOnlineGame(currentGame, out graphicData, out uiData);

            uiData.soundManager = gameSoundManager;

            gameUIManager.OnChatToggle -= gameGraphic.SetGameChatSpace;
            gameUIManager.OnChatToggle += gameGraphic.SetGameChatSpace;

            gameUIManager.Prepare(uiData, new GameOptionsVD() { isOnlineGame = true });

            gameGraphic.Prepare(graphicData, callback);
        }

        private void StartOnlineGame(Action callback)
        {
            gameManager.StartOnlineGame(gameGraphic, gameUIManager, callback);
        }

        public void CreateAndStartTuto(Action callback)
        {
            // The tutorial reuses the offline path with the tutorial settings swapped in.
            gameSettings = tutoGameSettings;
            Services.Instance.GetService<ScreenService>().SetScreen(Screens.ingame, Context.ingame, ScreenPreviousNavAction.click_game_button);
            CreateAndStartGame(callback, LoadSceneMode.Additive);

            var profileService = Services.Instance.GetService<ProfileService>();
            var analytics = Services.Instance.GetService<AnalyticsService>();

            // Scene loading continues through callbacks, so this start event is sent right away,
            // before the tutorial game has loaded.
            analytics.SendEvent(new TutorialStep
            {
                stepId = StepId.tuto_start,
                stepSequenceNumber = 0,
                stepStatus = StepStatus.completed,
                timeOnStep = 0f,
                isTutoComplete = profileService.Profile.IsTutoComplete
            });
            
            TutoAdvancement.currentTutoStep = StepId.bid_mechanics;
        }

        /// <summary>
        /// The environment is looked up from gameSettings.environment, so the field must already
        /// hold settings. loadMode applies only to the environment scene, which is made active
        /// before the graphics scene loads additively. gameGraphic and gameSoundManager are
        /// assigned only after the UI has loaded, just before callback, and the Prepare steps rely
        /// on them.
        /// </summary>
        private void LoadScenes(Action callback, LoadSceneMode loadMode)
        {
            SceneLoader.Load(environments[gameSettings.environment].scene, (Scene lv) => {
                SceneManager.SetActiveScene(lv);
                SceneLoader.Load<GameGraphicManager>(gameGraphicScene, (ggm) => {
                    gameUIManager.Load(() => {
                        gameGraphic = ggm;
                        gameSoundManager = gameGraphic.GetComponent<GameSoundManager>();
                        callback();
                    });
                }, LoadSceneMode.Additive);
            }, loadMode);
        }
    }
}
