/*
 * Runs the in-game pause menu. Prepare chooses the buttons: forfeit for online games, quit for
 * offline ones, and never the menu button. Prepare then unwires them all. Show reports the pause
 * screen, slides the modal in, fades the background and raises OnPause, wiring the buttons only
 * once the slide finishes. Hide unwires them first and deactivates the view after sliding out.
 * Quit and forfeit each ask for confirmation before raising their event. The language button
 * cycles the language and stays wired for the view's lifetime.
 */
using System;
using System.Linq;
using TorveLix.Perudo.PerudoServices;
using DG.Tweening;
using quarefen;
using quarefen.VSS;
using quarefen.VSS.defaults;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using quarefen.services.analytics;
using TorveLix.Perudo.PerudoServices.Analytics;
using static TorveLix.Perudo.PerudoServices.LanguageService;
using TorveLix.Perudo.Game;


namespace TorveLix.Perudo.Game.UI
{

    /// <summary>
    /// isOnlineGame decides, in Prepare, whether forfeit or quit is offered.
    /// </summary>
    public class GameOptionsVD
    {
        public bool isOnlineGame;
        public bool isOwner;

    }

    public class GameOptionsView : quarefen.VSS.View<GameOptionsVD>
    {
        [Header("Background")]
        [SerializeField]
        private CanvasGroup backgroundCG;
        [SerializeField]
        private Button backgroundButton;



        [Header("Modal")]
        [SerializeField]
        private SlideablePanel modalPanel;
        [SerializeField]
        private Button languageButton;
        [SerializeField]
        private TextMeshProUGUI languageText;
        [SerializeField]
        private Button closeButton;
        [SerializeField]
        private Button quitButton;
        [SerializeField]
        private Button forfeitButton;
        [SerializeField]
        private Button menuButton;
        [Header("Template")]
        [SerializeField]
        private PopupView popupTemplate;

        private ProfileService profileService;
        /// <summary>
        /// OnPause fires on Show, and OnResume fires after the slide-out when Resume is used.
        /// OnQuit and OnForfeit fire only after a "yes" in their popups, and OnMenu fires from the
        /// menu button.
        /// </summary>
        public event Action OnPause, OnResume, OnQuit, OnForfeit, OnMenu;

        private void Awake()
        {
            profileService = quarefen.VSS.Services.Instance.GetService<ProfileService>();

            // Wired once in Awake rather than in WireButtons, so UnwireButtons never removes it
            // and it works even while the modal is sliding.
            languageButton.onClick.AddListener(
            () =>
            {
                SwitchLanguage();
            });
        }

        /// <summary>
        /// Listeners are added without clearing, so each wiring must follow an UnwireButtons call;
        /// Prepare and Hide supply that, and a second Show without a Hide would add every listener
        /// twice.
        /// </summary>
        private void WireButtons()
        {

            backgroundButton.onClick.AddListener(Resume);
            closeButton.onClick.AddListener(Resume);
            quitButton.onClick.AddListener(() =>
            {
                LanguageService languageService = Services.Instance.GetService<LanguageService>();

                PopupViewData popupData = new PopupViewData()
                {
                    message = languageService.GetString("forfeiting_confirmation"),
                    noText = languageService.GetString("no"),
                    yesText = languageService.GetString("yes"),
                    popupType = PopupType.dialog,
                    titleText = languageService.GetString("forfeiting"),

                };

                // A fresh popup is instantiated on each click; the first Show callback receives
                // true on "yes", and the second is the "no" path, which does nothing.
                PopupView popup = Instantiate(popupTemplate);
                popup.Prepare(popupData);
                popup.Show((bool quit) =>
                                        {
                                            if (quit)
                                            {
                                                OnQuit?.Invoke();
                                            }
                                        },
                                        () =>
                                        {
                                            //NO
                                        });
            });
            // The forfeit popup uses the same texts as the quit popup; only the raised event
            // differs.
            forfeitButton.onClick.AddListener(() =>
            {
                LanguageService languageService = Services.Instance.GetService<LanguageService>();

                PopupViewData popupData = new PopupViewData()
                {
                    message = languageService.GetString("forfeiting_confirmation"),
                    noText = languageService.GetString("no"),
                    yesText = languageService.GetString("yes"),
                    popupType = PopupType.dialog,
                    titleText = languageService.GetString("forfeiting"),

                };

                PopupView popup = Instantiate(popupTemplate);
                popup.Prepare(popupData);
                popup.Show((bool quit) =>
                                        {
                                            if (quit)
                                            {
                                                OnForfeit?.Invoke();
                                            }
                                        },
                                        () =>
                                        {
                                            //NO
                                        });
            });

            menuButton.onClick.AddListener(() =>
                                                                {
    
                                                                OnMenu?.Invoke();
                                                                });


        }

        private void UnwireButtons()
        {
            backgroundButton.onClick.RemoveAllListeners();
            closeButton.onClick.RemoveAllListeners();
            quitButton.onClick.RemoveAllListeners();
            forfeitButton.onClick.RemoveAllListeners();
            menuButton.onClick.RemoveAllListeners();

        }

        public override void Prepare(GameOptionsVD data)
        {
            base.Prepare(data);

            forfeitButton.gameObject.SetActive(data.isOnlineGame);
            // The menu button is always hidden here, so OnMenu can fire only if another caller
            // activates the button.
            menuButton.gameObject.SetActive(false);
            quitButton.gameObject.SetActive(!data.isOnlineGame);
            // Leaves every button inert until Show has finished sliding the modal in.
            UnwireButtons();


        }
        public override void Show()
        {
            Kilogger.Debug("GAME OPTIONS :: SHOW");
            Services.Instance.GetService<ScreenService>().SetScreen(Screens.pause, Context.ingame, ScreenPreviousNavAction.click_pause_button);

            gameObject.SetActive(true);
            // Wiring waits for the slide-in to complete, so clicks during the entry animation are
            // ignored.
            modalPanel.EnterFrom(Vector3.up, null, () =>
            {
                WireButtons();
            });

            backgroundCG.alpha = 0;
            // SetUpdate(true) lets the fade run independently of Time.timeScale, so it still plays
            // when the game's time scale is zero.
            backgroundCG.DOFade(1, modalPanel.slideDuration).SetUpdate(true);

            OnPause?.Invoke();
        }

        public override void Hide()
        {
            // The parameterless Hide also reports the return to the in-game screen, at once rather
            // than after the animation; Hide(Action), which Resume uses, reports nothing.
            Hide(null);
            Services.Instance.GetService<ScreenService>().SetScreen(Screens.ingame, Context.ingame, ScreenPreviousNavAction.click_pause_button);

        }

        public void Hide(Action callback)
        {
            Kilogger.Debug("GAME OPTIONS :: HIDE");
            // Unwiring first stops any button from firing again during the exit animation.
            UnwireButtons();
            modalPanel.ExitTo(Vector3.up, null, () =>
            {
                gameObject.SetActive(false);
                callback?.Invoke();
            });

            backgroundCG.DOFade(0, modalPanel.slideDuration).SetUpdate(true);
        }

        public void Resume()
        {

            // The OnResume delegate is read at call time and invoked only after the slide-out
            // ends; a null value is tolerated by the callback's null check.
            Hide(OnResume);

        }

        private void UpdateLanguage()
        {
            languageText.text = profileService.Profile.perudoSettings.language.ToString();
        }

        private void SwitchLanguage()
        {
            LanguageService languageService = Services.Instance.GetService<LanguageService>();

           var analyticsService= quarefen.VSS.Services.Instance.GetService<AnalyticsService>();
             // The analytics event records the language service's current language as the old
             // value and the next language after the profile's stored setting as the new one.
             analyticsService.SendEvent(new LanguageSettingChange()
            {
                setting = Setting.language,
                valueOld = languageService.CurrentLanguage,
                valueNew = GetNextLanguage(profileService.Profile.perudoSettings.language)
            });

            // The next language is derived from the profile's stored setting, not from the
            // service's current value, and is then written back to the profile and saved; the save
            // result is ignored.
            languageService.CurrentLanguage = GetNextLanguage(profileService.Profile.perudoSettings.language);

            ProfileService currentProfileService = Services.Instance.GetService<ProfileService>();
            currentProfileService.Profile.perudoSettings.language = languageService.CurrentLanguage;

            currentProfileService.SaveSettings(
                                        (bool success) =>
                                        {

                                        });



        }

        /// <summary>
        /// Takes the smallest enum value above lang; if lang is the largest, DefaultIfEmpty yields
        /// default(Language), the zero value. For example, with values 0, 1 and 2, 1 gives 2 and 2
        /// gives 0.
        /// </summary>
        public Language GetNextLanguage(Language lang)
        {
            return Enum.GetValues(typeof(Language))
                .Cast<Language>()
                .Where(val => val > lang)
                .OrderBy(val => val)
                .DefaultIfEmpty()
                .First();
        }
    }
}
