/*
 * Runs the main menu as a state machine over MainMenuState. Load brings in every menu view and
 * popup additively, one after another. Prepare then wires their events and calls the caller's
 * callback. Show enters Unlocks, which presents pending unlocked items before moving to Play. Nav
 * clicks map to states, and each state's enter handler chooses which panels are visible. Settings,
 * leaderboard and shop return to Play when closed. The Online state logs in to the server, and any
 * failure, disconnection or quit leads back through Show.
 */
using TorveLix.Perudo.Commons;
using TorveLix.Perudo.Game;
using TorveLix.Perudo.Menu.Online;
using TorveLix.Perudo.Menu.UI;
using TorveLix.Perudo.PerudoServices;
using DG.Tweening;
using quarefen.scenesmanagement;
using quarefen.statemachine;
using quarefen.tools;
using quarefen.VSS;
using quarefen.VSS.defaults;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Analytics = TorveLix.Perudo.PerudoServices.Analytics;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace TorveLix.Perudo.Menu
{
    public class MainMenuAppState : StateMachine<MainMenuState>
    {
        [SerializeField]
        private Canvas backgroundCanvas;

        [Header("Common Views")]
        [Scene]
        [SerializeField]
        private SceneStruct profileScene;
        private ProfileController profileController;

        [Scene]
        [SerializeField]
        private SceneStruct mainNavScene;
        private MainNavView mainNavView;

        [Scene]
        [SerializeField]
        private SceneStruct settingsScene;
        private SettingsController settingsController;

        [Scene]
        [SerializeField]
        private SceneStruct logbookScene;
        private LogBookView logbookView;

        [Scene]
        [SerializeField]
        private SceneStruct leaderboardScene;
        private LeaderboardPanel leaderboardPanel;

        [Scene]
        [SerializeField]
        private SceneStruct shopScene;
        private ShopPanelView shopPanel;

        [Header("Popups")]
        [Scene]
        [SerializeField]
        private SceneStruct unlockedItemPopupScene;
        private UnlockedItemPopup unlockedItemPopup;

        [Scene]
        [SerializeField]
        private SceneStruct playerCountPopupScene;
        private PlayerCountPopup playerCountPopup;

        [Scene]
        [SerializeField]
        private SceneStruct difficultyPopupScene;
        private DifficultyPopup difficultyPopup;

        [SerializeField]
        private PopupView popupView;

        public PopupView Popup { get { return popupView; } }

        [SerializeField]
        private PopupInputView inputPopup;

        [Header("Play")]
        [SerializeField]
        private PlayMenuController playMenu;
        [Header("Lobby")]
        [SerializeField]
        private OnlineMenuController onlineMenu;

        [SerializeField]
        [Range(0, 3.0f)]
        private float startDelay = 1f;

        /// <summary>
        /// False from the start of Load until Prepare has finished wiring every view.
        /// </summary>
        private bool isLoaded = false;

        private ProfileService profileService;

        public bool IsLoaded { get { return isLoaded; } }

        /// <summary>
        /// When ApplicationManager.Instance is absent, the menu loads and shows itself. Otherwise
        /// nothing here calls Load, and Show depends on fields that only Load and Prepare assign.
        /// </summary>
        private void Start()
        {
            if (!ApplicationManager.Instance)
            {
                Load(() =>
                {
                    Show();
                });
            }

            backgroundCanvas.worldCamera = UIUtils.Instance.uiCamera;
        }

        /// <summary>
        /// Each load begins only inside the previous load's callback, so the order is fixed: play
        /// menu, online menu, nav, profile, settings, logbook, shop, leaderboard, then the three
        /// popups. If any step never calls back, Prepare and the callback never run and IsLoaded
        /// stays false.
        /// </summary>
        public void Load(Action callback)
        {
            isLoaded = false;

            playMenu.Load(() =>
            {
                onlineMenu.Load(() =>
                {
                    //Nav
                    ViewLoader.Load<MainNavView>(mainNavScene, (MainNavView nav) =>
                    {
                        //Profile
                        SceneLoader.Load<ProfileController>(profileScene, (ProfileController profile) =>
                        {
                            //Settings
                            SceneLoader.Load<SettingsController>(settingsScene, (SettingsController settings) =>
                            {
                                //LOGBOOK
                                ViewLoader.Load<LogBookView>(logbookScene, (LogBookView logbook) =>
                                {
                                    ViewLoader.Load<ShopPanelView>(shopScene, (ShopPanelView shop) =>
                                    {
                                        ViewLoader.Load<LeaderboardPanel>(leaderboardScene, (LeaderboardPanel leaderboard) =>
                                        {
                                            //Difficulty popup
                                            ViewLoader.Load<DifficultyPopup>(difficultyPopupScene, (DifficultyPopup dp) =>
                                            {
                                                //Player count popup
                                                ViewLoader.Load<PlayerCountPopup>(playerCountPopupScene, (PlayerCountPopup pcp) =>
                                                {
                                                    ViewLoader.Load<UnlockedItemPopup>(unlockedItemPopupScene, (UnlockedItemPopup unlock) =>
                                                    {
                                                        // All view fields are assigned together once the
                                                        // last scene has loaded, so none is set while a
                                                        // later load is still pending.
                                                        mainNavView = nav;
                                                        difficultyPopup = dp;
                                                        playerCountPopup = pcp;
                                                        unlockedItemPopup = unlock;
                                                        profileController = profile;
                                                        settingsController = settings;
                                                        logbookView = logbook;
                                                        leaderboardPanel = leaderboard;
                                                        shopPanel = shop;
                                                        Prepare(callback);
                                                    }, LoadSceneMode.Additive);
                                                }, LoadSceneMode.Additive);
                                            }, LoadSceneMode.Additive);
                                        }, LoadSceneMode.Additive);
                                    }, LoadSceneMode.Additive);
                                }, LoadSceneMode.Additive);
                            }, LoadSceneMode.Additive);
                        }, LoadSceneMode.Additive);
                    }, LoadSceneMode.Additive);
                });
            });
        }

        private void Prepare(Action callback)
        {
            // Recomputes the main button after every state change of this machine; playMenu's
            // changes are hooked below for the same reason.
            OnStateChange += (MainMenuState previousState, MainMenuState currentState) =>
            {
                UpdateMainButton();
            };

            profileService = Services.Instance.GetService<ProfileService>();

            profileController.Prepare();
            // Opening the profile moves the menu into the Profile state through the same path as a
            // nav click.
            profileController.onOpen += () => OnNavClick(MainMenuState.Profile);
            profileController.OnShopAsked += (string guid) =>
            {
                // The state change runs before scrolling, so the shop panel has been shown or
                // toggled before it is asked to reach the item.
                OnNavClick(MainMenuState.Shop);
                shopPanel.ScrollToGuid(guid);
            };

            // Each named handler is removed before it is added, so a repeated Prepare keeps a
            // single subscription for it.
            logbookView.OnShow -= OnLogbookShown;
            logbookView.OnShow += OnLogbookShown;
            logbookView.OnBack -= logbookView.Hide;
            logbookView.OnBack += logbookView.Hide;
            logbookView.OnHide -= OnLogbookHide;
            logbookView.OnHide += OnLogbookHide;
            logbookView.Prepare();

            playMenu.Prepare(new PlayMenuVD
            {
                logBookView = logbookView,
                difficultyPopup = difficultyPopup,
                playerCountPopup = playerCountPopup
            });

            playMenu.OnStateChange += (previousState, currentState) =>
            {
                UpdateMainButton();
            };

            // Assigned rather than added, so it replaces any earlier handler; only the Online mode
            // changes the menu state.
            playMenu.onGameModeSelected = (GameMode mode) =>
            {
                if (mode == GameMode.Online)
                    SetState(MainMenuState.Online);
            };

            // A purchases restore or a bundle purchase can add unlocks, so both rerun
            // CheckRewards.
            settingsController.OnRestoreEnd -= CheckRewards;
            settingsController.OnRestoreEnd += CheckRewards;

            mainNavView.onClick += OnNavClick;
            mainNavView.Prepare();

            onlineMenu.Prepare(popupView, playerCountPopup, inputPopup);
            leaderboardPanel.Prepare();
            shopPanel.Prepare();
            shopPanel.OnPurchasedBundle -= CheckRewards;
            shopPanel.OnPurchasedBundle += CheckRewards;

            isLoaded = true;
            callback?.Invoke();
        }

        /// <summary>
        /// Always goes through Unlocks, so pending rewards are shown before the Play state is
        /// reached.
        /// </summary>
        public void Show()
        {
            SetState(MainMenuState.Unlocks);
        }

        /// <summary>
        /// Clicking Play while already in Play toggles the play menu's game mode and skips the
        /// screen event. Every other click logs the map screen. SetState runs in both cases.
        /// Settings, leaderboard and shop are then toggled with a close action that logs the
        /// matching screen and returns to Play.
        /// </summary>
        private void OnNavClick(MainMenuState type)
        {
            ScreenService screenService = Services.Instance.GetService<ScreenService>();

            MainMenuState currentType = type;
            // Nullable because the machine has no current state until its first SetState.
            MainMenuState? previousType = CurrentState;

            if (currentType == previousType && type == MainMenuState.Play)
            {
                playMenu.ToggleGameMode();
            }
            else
            {
                screenService.SetScreen(Analytics.Screens.map, Analytics.Context.menu, Analytics.ScreenPreviousNavAction.click_main_button);
            }
            SetState(type);

            if (type == MainMenuState.Settings)
            {
                settingsController.Toggle(() =>
                {
                    screenService.SetScreen(Analytics.Screens.map, Analytics.Context.menu, Analytics.ScreenPreviousNavAction.click_settings_button);
                    SetState(MainMenuState.Play);
                });
            }

            if (type == MainMenuState.Leaderboard)
            {
                leaderboardPanel.Toggle(() =>
                {
                    screenService.SetScreen(Analytics.Screens.map, Analytics.Context.menu, Analytics.ScreenPreviousNavAction.click_leaderboard_button);
                    SetState(MainMenuState.Play);
                });
            }

            if (type == MainMenuState.Shop)
            {
                shopPanel.Toggle(() =>
                {
                    screenService.SetScreen(Analytics.Screens.map, Analytics.Context.menu, Analytics.ScreenPreviousNavAction.click_shop_button);
                    SetState(MainMenuState.Play);
                });
            }
        }

        /// <summary>
        /// Runs on state changes of both this machine and playMenu, since the result depends on the
        /// pair.
        /// </summary>
        private void UpdateMainButton()
        {
            // True where the main button leads back to the map: game mode selection on Play, or
            // the map seen from another tab; elsewhere it leads to the game modes.
            bool playButtonEnabled = playMenu.CurrentState == PlayMenuState.GameMode && CurrentState == MainMenuState.Play;

            bool mapButtonEnabled = playMenu.CurrentState == PlayMenuState.Map && CurrentState != MainMenuState.Play;

            mainNavView.UpdateMainButton(playButtonEnabled || mapButtonEnabled);
        }

        /// <summary>
        /// Shows the popup without a follow-up, so the current menu state stays unchanged.
        /// </summary>
        private void CheckRewards()
        {
            if (profileService.Profile.NotRewardedUnlocks.Count > 0)
                ShowUnlocks();
        }

        /// <summary>
        /// Waits startDelay first and reads the count only afterwards. With nothing pending it goes
        /// straight to the menu; otherwise it shows the unlocks and then the menu.
        /// </summary>
        private IEnumerator Unlocks_EnterState()
        {
            List<PerudoUnlockable> unlocks = profileService.Profile.NotRewardedUnlocks;

            yield return new WaitForSeconds(startDelay);

            if (unlocks.Count == 0)
            {
                ShowMenu();
                yield break;
            }
            ShowUnlocks(ShowMenu);
        }

        /// <summary>
        /// Fades the popup in, shows the items one at a time, then fades it out. The profile save
        /// is only started at that point: the callback runs right after, without waiting for the
        /// save result.
        /// </summary>
        private void ShowUnlocks(Action callback = null)
        {
            List<PerudoUnlockable> unlocks = profileService.Profile.NotRewardedUnlocks;

            unlockedItemPopup.Show(() =>
            {
                ShowUnlockedItem(unlocks, () =>
                {
                    unlockedItemPopup.Hide(() =>
                    {
                        profileService.SaveProfile((bool success) =>
                        {
                            Kilogger.Info("MAIN MENU :: PROFILE SAVED AFTER UNLOCKS " + success);
                        }
                        );
                        callback?.Invoke();
                    });
                });
            });
        }

        /// <summary>
        /// Shows unlocks[0] and waits for it to close. It then marks it rewarded, removes it from
        /// the given list and recurses. With two items this makes two ShowItem calls and then one
        /// callback; an empty list calls back at once.
        /// </summary>
        private void ShowUnlockedItem(List<PerudoUnlockable> unlocks, Action callback)
        {
            if (unlocks.Count == 0)
            {
                callback?.Invoke();
                return;
            }

            unlockedItemPopup.ShowItem(unlocks[0], () =>
            {
                profileService.Profile.SetRewarded(unlocks[0]);
                unlocks.RemoveAt(0);
                ShowUnlockedItem(unlocks, callback);
            });
        }

        /// <summary>
        /// Restores the nav bar and profile that OnLogbookShown and Online_EnterState hide.
        /// </summary>
        public void ShowMenu()
        {
            mainNavView.Show();
            profileController.Show();
            SetState(MainMenuState.Play);
        }

        private void Play_EnterState()
        {
            profileController.ToBadge();
            settingsController.Close();
            leaderboardPanel.Hide();
            shopPanel.Hide();

            // PreviousState is null on the first entry, which takes the plain Show path.
            if (PreviousState != null)
            {
                switch (PreviousState.Value)
                {
                    case MainMenuState.Profile:
                        // Leaving Profile uses ShowLeft, pairing with the HideLeft used when
                        // Profile was entered.
                        playMenu.ShowLeft();
                        break;

                    default:
                        playMenu.Show();
                        break;
                }
            }
            else
                playMenu.Show();
        }

        private void Profile_EnterState()
        {
            playMenu.HideLeft();
            settingsController.Close();
            leaderboardPanel.Hide();
            shopPanel.Hide();
        }

        /// <summary>
        /// Any edits made on the profile panel are saved when leaving it, whichever state comes
        /// next.
        /// </summary>
        private void Profile_ExitState()
        {
            profileService.SaveProfile((bool success) =>
            {
                Kilogger.Info("MAIN MENU :: PROFILE SAVED ON PROFILE PANEL EXIT " + success);
            });
        }

        /// <summary>
        /// Hides every other panel; settings itself is opened by the Toggle call in OnNavClick.
        /// </summary>
        private void Settings_EnterState()
        {
            playMenu.Hide();
            profileController.ToBadge();
            leaderboardPanel.Hide();
            shopPanel.Hide();
        }

        private void Settings_ExitState()
        {
            profileService.SaveSettings((bool success) =>
            {
                Kilogger.Info("MAIN MENU :: SAVE SETTINGS ON SETTINGS EXIT " + success);
            });
        }

        /// <summary>
        /// The leaderboard and the shop each hide the other on entry, so only one of them is
        /// visible at a time.
        /// </summary>
        private void Leaderboard_EnterState()
        {
            leaderboardPanel.Show();
            shopPanel.Hide();
            playMenu.Hide();
            profileController.ToBadge();
            settingsController.Close();
        }

        private void Shop_EnterState()
        {
            shopPanel.Show();
            leaderboardPanel.Hide();
            playMenu.Hide();
            profileController.ToBadge();
            settingsController.Close();
        }

        /// <summary>
        /// The logbook does not change the menu state; it only hides the nav, profile and settings,
        /// and OnLogbookHide brings them back.
        /// </summary>
        private void OnLogbookShown()
        {
            mainNavView.Hide();
            profileController.Hide();
            settingsController.Close();
        }

        private void OnLogbookHide()
        {
            profileService.SaveProfile((bool success) =>
            {
                Kilogger.Info("MAIN MENU :: PROFILE SAVED ON LOGBOOK EXIT " + success);
            });
            mainNavView.Show();
            profileController.Show();
        }

        private void Online_EnterState()
        {
            mainNavView.Hide();
            playMenu.HideLeft();
            profileController.Hide();
            settingsController.Close();

            // This local variable hides the profileService field, and it is fetched from the same
            // service registry.
            ProfileService profileService = Services.Instance.GetService<ProfileService>();

            profileService.LoginToScalableServer((success) =>
            {
                if (success)
                {
                    Kilogger.Debug("MAIN MENU APP STATE :: SHOW ONLINE MENU");
                    ScalableServerService ss = Services.Instance.GetService<ScalableServerService>();
                    // Subscribed only after a successful login; OnQuitOnline removes it, so each
                    // online session holds one subscription.
                    ss.OnDisconnectedToSS += OnOnlineDisconnected;
                    onlineMenu.Show(OnQuitOnline);
                }
                else
                {
                    LanguageService lang = Services.Instance.GetService<LanguageService>();

                    PopupView popupView = UIUtils.Instance.CreatePopup(new PopupViewData
                    {
                        popupType = PopupType.cancelableAlert,
                        message = lang.GetString("connexion_needed_lobby"),
                        titleText = lang.GetString("signin"),
                        yesText = lang.GetString("ok")
                    });

                    // Confirming and dismissing both leave the online flow the same way.
                    popupView.Show((bool ok) =>
                    {
                        OnQuitOnline();
                    }, () => OnQuitOnline());
                }
            }, Analytics.ConnectPath.enter_online);
        }

        private void OnOnlineDisconnected()
        {
            LanguageService lang = Services.Instance.GetService<LanguageService>();

            PopupView popupView = UIUtils.Instance.CreatePopup(new PopupViewData
            {
                popupType = PopupType.cancelableAlert,
                message = lang.GetString("disconnected_lobby"),
                titleText = lang.GetString("disconnected"),
                yesText = lang.GetString("ok")
            });

            popupView.Show((bool ok) =>
            {
                OnQuitOnline();
            }, () => OnQuitOnline());
        }

        /// <summary>
        /// Hides the online menu, drops the disconnect handler and restarts at Unlocks through
        /// Show.
        /// </summary>
        private void OnQuitOnline()
        {
            onlineMenu.Hide(true);

            ScalableServerService ss = Services.Instance.GetService<ScalableServerService>();
            ss.OnDisconnectedToSS -= OnOnlineDisconnected;

            Show();
        }

        /// <summary>
        /// Set while the quit dialog is open, so repeated Escape presses do not stack more dialogs.
        /// </summary>
        private bool hasQuitPopupDisplayed = false;

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape) && !hasQuitPopupDisplayed)
            {
                PopupView popupView = UIUtils.Instance.CreatePopup();
                LanguageService lang = Services.Instance.GetService<LanguageService>();

                PopupViewData popupViewData = new PopupViewData
                {
                    message = lang.GetString("quit_validation"),
                    noText = lang.GetString("no"),
                    yesText = lang.GetString("yes"),
                    popupType = PopupType.cancelableDialog,
                    titleText = lang.GetString("quit_title")
                };

                popupView.Prepare(popupViewData);

                popupView.Show((bool quit) =>
                {
                    // Either answer clears the flag; only a yes answer quits the application.
                    hasQuitPopupDisplayed = false;

                    if (quit)
                    {
                        Application.Quit();
                    }
                }, () => { hasQuitPopupDisplayed = false; });

                hasQuitPopupDisplayed = true;
            }
        }
    }
}
