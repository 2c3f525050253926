/*
 * Runs the app's lifecycle as a state machine over ApplicationState. Startup shows the loading
 * scene, logs in, sets up analytics and moves to Intro. Intro loads the main UI and intro video,
 * then goes to MainMenu if the FTUE key exists, or to Tuto if it does not. Scene-load callbacks
 * fill shared fields (loading, videoView, mainMenu) that later steps read, so a field must be set
 * before the step that uses it. The main menu appears only after the video ends and the online
 * resume check replies; the game states replace the menu scenes through the loading scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorveLix.Perudo.Audio;
using TorveLix.Perudo.Game;
using TorveLix.Perudo.Menu;
using TorveLix.Perudo.Menu.UI;
using TorveLix.Perudo.PerudoServices;
using TorveLix.Perudo.PerudoServices.Analytics;
using TorveLix.Perudo.PerudoServices.Invite;
using com.zenmerix.async;
using quarefen.scenesmanagement;
using quarefen.services.analytics;
using quarefen.statemachine;
using quarefen.tools;
using quarefen.VSS;
using quarefen.VSS.defaults;
using UnityEngine;
using UnityEngine.SceneManagement;
using Screen = UnityEngine.Screen;

namespace TorveLix.Perudo
{
    public class ApplicationManager : StateMachine<ApplicationState>
    {
        /// <summary>
        /// Set by Awake for the first instance, or found lazily through Instance.
        /// </summary>
        private static ApplicationManager instance;

        [Header("Main")] public PopupView popupTemplate;

        //INITIALIZATION SCENES
        [SerializeField] [Scene] private SceneStruct mainUIScene;
        /// <summary>
        /// Main UI, main menu and video load additively, and the game scene loads additively on top
        /// of the loading scene. The loading scene loads with Single, which drops every other
        /// scene.
        /// </summary>
        [SerializeField] [Scene] private SceneStruct mainMenuScene;
        [SerializeField] [Scene] private SceneStruct gameStateScene;
        [SerializeField] [Scene] private SceneStruct loadingScene;
        [SerializeField] [Scene] private SceneStruct videoScene;

        /// <summary>
        /// Scene-load callbacks set these. ShowLoading fills loading for HideLoading, and Intro
        /// fills videoView. Once its scene is unloaded, the Unity null check on videoView is false,
        /// so the waits below stop blocking on the video.
        /// </summary>
        private MainMenuAppState mainMenu;
        private Scene loading;
        private VideoView videoView;

        /// <summary>
        /// Looks the object up once if no Awake has run yet. If none exists it logs a warning and
        /// returns null, so callers get null.
        /// </summary>
        public static ApplicationManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<ApplicationManager>();
                    if (instance == null)
                        Kilogger.Warn("There is no ApplicationManager but a script is trying to access it");
                }

                return instance;
            }
        }


        /// <summary>
        /// DontDestroyOnLoad keeps this object alive through the Single-mode loads of the loading
        /// scene, which would otherwise destroy it together with its state.
        /// </summary>
        private void Awake()
        {
            DontDestroyOnLoad(gameObject);
            if (instance == null)
                instance = this;
            else if (instance != this)
                Destroy(this);
        }

        /// <summary>
        /// With the key removed, the next Intro sends the player to the tutorial instead of the
        /// main menu.
        /// </summary>
        [ContextMenu("Reset FTUE")]
        private void ResetFTUE()
        {
            PlayerPrefs.DeleteKey("FTUE");
        }

        /// <summary>
        /// The seed is the millisecond part of the current time, a value from 0 to 999.
        /// </summary>
        private void Start()
        {
            Input.multiTouchEnabled = false;
            UnityEngine.Random.InitState(DateTime.Now.Millisecond);
            SetState(ApplicationState.Startup);
        }

        /// <summary>
        /// Single mode clears every other loaded scene. The loaded scene is kept so HideLoading can
        /// unload it. The callback may be null.
        /// </summary>
        public void ShowLoading(Action callback)
        {
            SceneLoader.Load(loadingScene, (ls) =>
            {
                loading = ls;
                if (callback != null) callback();
            }, LoadSceneMode.Single);
        }

        /// <summary>
        /// Unloads whatever the last ShowLoading stored, so ShowLoading must have completed first.
        /// </summary>
        public void HideLoading()
        {
            SceneManager.UnloadSceneAsync(loading);
        }

        /// <summary>
        /// Nothing else runs until the loading scene has loaded and the login callback has fired.
        /// Intro follows on every login result, because the authenticated flag is never read.
        /// </summary>
        void Startup_EnterState()
        {
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
            ShowLoading(() =>
            {
                ProfileService ps = Services.Instance.GetService<ProfileService>();
                ps.LoginAndGetProfile((authenticated) =>
                {
                    IAPService ias = Services.Instance.GetService<IAPService>();
                    if (!Debug.isDebugBuild)
                    {
                        HelpshiftService hss = Services.Instance.GetService<HelpshiftService>();
                    }

                    InvitationService iss = Services.Instance.GetService<InvitationService>();
                    AnalyticsService analyticsService = Services.Instance.GetService<AnalyticsService>();
                    ApplicationBackGroundService abs = Services.Instance.GetService<ApplicationBackGroundService>();
                    Services.Instance.GetService<ScreenService>().totalChrono.Start();
                    AnalyticsService service = Services.Instance.GetService<AnalyticsService>();
                    service.SetUserProperty("app_boot_session_id", PerudoConstants.SESSION_ID);
                    // Minutes that UTC is ahead of local time. At UTC+2 this gives −120, and at
                    // UTC−5 it gives 300.
                    service.SetUserProperty("timezone_client", (DateTime.UtcNow - DateTime.Now).TotalMinutes);

                    // The resolution is sent as width*height, for example "1080*1920". The local
                    // time uses the sortable "s" format.
                    service.Header = new AnalyticsHeader
                    {
                        clientLocalTime = DateTime.Now.ToString("s"),
                        firstParty = AnalyticsHeader.FirstParty.GooglePlay,
                        screenResolution = Screen.width + "*" + Screen.height,
                        connectionType = AnalyticsHeader.GetConnectionType()
                    };

                    service.SendEvent(new AppBoot
                    {
                        launchMethod = AppBootLaunchMethod.boot
                    });

                    SetState(ApplicationState.Intro);
                }, ConnectPath.automatic, false);
            });
        }

        /// <summary>
        /// The loads are nested, so the video scene starts only after the main UI is in place. The
        /// menu scene loads only after the video view exists.
        /// </summary>
        void Intro_EnterState()
        {
            SceneLoader.Load(mainUIScene, () =>
            {
                Camera cam = GetComponentInChildren<Camera>();
                Destroy(cam.gameObject);
                SceneLoader.Load<VideoView>(videoScene, (VideoView videoView) =>
                {
                    this.videoView = videoView;
                    this.videoView.Play(()=> { },null);
                    
                    // MainMenu_EnterState writes this key, so only a first run with no key goes to
                    // the tutorial.
                    if (PlayerPrefs.HasKey("FTUE"))
                    {
                        SceneLoader.Load<MainMenuAppState>(mainMenuScene, (mmas) =>
                        {
                            mainMenu = mmas;
                            SetState(ApplicationState.MainMenu);
                        }, LoadSceneMode.Additive);
                    }
                    else
                    {
                        SetState(ApplicationState.Tuto);
                    }
                }, LoadSceneMode.Additive);
            }, LoadSceneMode.Additive);
        }


        /// <summary>
        /// Waits for the intro video to finish, or for no video to exist, before it leaves. The
        /// Single load of the loading scene then removes the main UI, menu and video scenes. The
        /// tutorial's ready callback unloads that loading scene through the local ls, not through
        /// the loading field.
        /// </summary>
        void Tuto_EnterState()
        {
            MonobehaviourTools.WaitUntil(this, () =>
            {
                if (videoView)
                {
                    return videoView.IsFinished;
                }
                return true;
            }, () =>
            {
                AudioManager.Instance.ExitMainMenu();
                SceneLoader.Load(loadingScene, (ls) =>
                {
                    SceneLoader.Load<GameAppState>(gameStateScene, (gas) =>
                    {
                        gas.CreateAndStartTuto(() => { SceneManager.UnloadSceneAsync(ls); });
                    }, LoadSceneMode.Additive);
                }, LoadSceneMode.Single);
            });
        }

        public void OpenTuto()
        {
            SetState(ApplicationState.Tuto);
        }

        /// <summary>
        /// The loading scene clears the game scenes first. Main UI and menu are then reloaded
        /// additively; the video scene is not, so the later video waits pass at once.
        /// </summary>
        public void OpenMainMenu()
        {
            ShowLoading(() =>
            {
                SceneLoader.Load(mainUIScene, () =>
                {
                    SceneLoader.Load<MainMenuAppState>(mainMenuScene, (mmas) =>
                    {
                        mainMenu = mmas;
                        SetState(ApplicationState.MainMenu);
                    }, LoadSceneMode.Additive);
                }, LoadSceneMode.Additive);
            });
        }

        /// <summary>
        /// mainMenu must already have been set by a load callback before this state is entered.
        /// Setting FTUE here stops later launches from routing to the tutorial.
        /// </summary>
        void MainMenu_EnterState()
        {
            PlayerPrefs.SetInt("FTUE", 1);
            mainMenu.Load(DisplayMainMenu);
        }

        /// <summary>
        /// The two locals are shared with the lambdas. The resume check may answer at once or
        /// later, and the second wait polls the flag it sets.
        /// </summary>
        private void DisplayMainMenu()
        {
            bool gameToResumeChecked = false;
            Dictionary<StatusReport, GameToResumeHandler> gameToResumeHandlers = null;

            CheckOnlineGameToResume((gameHandlers) =>
            {
                gameToResumeChecked = true;
                gameToResumeHandlers = gameHandlers;
            });

            // Menu music starts as soon as the video ends, without waiting for the resume check.
            MonobehaviourTools.WaitUntil(this, () =>
            {
                if (videoView)
                {
                    return videoView.IsFinished;
                }

                return true;
            }, () => { AudioManager.Instance.EnterMainMenu(); });
            // The loading screen stays up until both the video and the resume check are done.
            // Pending games are offered only after the menu is shown, starting with forceDrop
            // false.
            MonobehaviourTools.WaitUntil(this, () =>
            {
                if (videoView)
                {
                    return videoView.IsFinished && gameToResumeChecked;
                }

                return gameToResumeChecked;
            }, () =>
            {
                HideLoading();
                mainMenu.Show();
                HandleGamesToResume(gameToResumeHandlers, false);

                OneSignalService os = Services.Instance.GetService<OneSignalService>();
            });
        }

        /// <summary>
        /// The callback gets null when the profile is not authenticated to REST or the server login
        /// fails. Only a successful connection reaches the online game service.
        /// </summary>
        private void CheckOnlineGameToResume(Action<Dictionary<StatusReport, GameToResumeHandler>> callback)
        {
            ProfileService ps = Services.Instance.GetService<ProfileService>();

            if (ps.Profile.IsAuthenticatedToRest)
            {
                ps.LoginToScalableServer((connected) =>
                {
                    if (connected)
                    {
                        OnlineGameService ogs = Services.Instance.GetService<OnlineGameService>();
                        ogs.CheckGameToResume(callback);
                    }
                    else
                    {
                        if (callback != null) callback(null);
                    }
                }, ConnectPath.automatic);
            }
            else
            {
                if (callback != null) callback(null);
            }
        }

        /// <summary>
        /// Takes one entry at a time and removes it before calling its handler, so the recursion
        /// ends when the dictionary is empty. The caller's dictionary is emptied as it goes. A null
        /// handler ends the chain and leaves the later entries unprocessed.
        /// </summary>
        void HandleGamesToResume(Dictionary<StatusReport, GameToResumeHandler> handlers, bool forceDrop)
        {
            if (handlers == null || handlers.Count == 0)
            {
                return;
            }

            StatusReport status = handlers.Keys.First();
            GameToResumeHandler handler = handlers[status];
            handlers.Remove(status);
            
            if(handler!=null) handler(forceDrop, (gameAccepted) =>
            {
                // Once any handler reports acceptance, every later handler gets forceDrop true.
                // For three games where the second is accepted, the third gets true.
                forceDrop = gameAccepted || forceDrop;
                HandleGamesToResume(handlers, forceDrop);
            });
        }

        /// <summary>
        /// Leaving the menu state quits any open lobby.
        /// </summary>
        void MainMenu_ExitState()
        {
            LobbyService lobbyService = Services.Instance.GetService<LobbyService>();

            if (lobbyService.IsInLobby)
            {
                lobbyService.ExitLobby(LobbyEndReason.quit);
            }
        }

        /// <summary>
        /// The loading scene's Single load drops the menu scenes. The game scene then loads
        /// additively, and its start callback unloads the loading scene.
        /// </summary>
        public void StartLocalGame(GameSettings gameSettings)
        {
            SetState(ApplicationState.Game);
            AudioManager.Instance.ExitMainMenu();
            SceneLoader.Load(loadingScene, (ls) =>
            {
                SceneLoader.Load<GameAppState>(gameStateScene, (gas) =>
                {
                    gas.CreateAndStartGame(gameSettings, () => { SceneManager.UnloadSceneAsync(ls); });
                }, LoadSceneMode.Additive);
            }, LoadSceneMode.Single);
        }

        public void StartOnlineGame()
        {
            SetState(ApplicationState.Game);

            OnlineGameService ogs = Services.Instance.GetService<OnlineGameService>();
            // The service is switched to the current game before any scene loads.
            ogs.SwitchIntoCurrentGame();
            
            AudioManager.Instance.ExitMainMenu();
            SceneLoader.Load(loadingScene, (ls) =>
            {
                SceneLoader.Load<GameAppState>(gameStateScene, (gas) =>
                {
                    gas.CreateAndStartOnlineGame(() => { SceneManager.UnloadSceneAsync(ls); });
                }, LoadSceneMode.Additive);
            }, LoadSceneMode.Single);
        }

        public void Game_EnterState()
        {
        }
    }
}
