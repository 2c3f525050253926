/*
 * Shows the profile page of the menu: a title plus buttons for achievements, cups, dice, login and
 * logout. The title is the user name, or a localized placeholder for the default profile. Every
 * button except logout first reports its target screen to ScreenService, then raises a plain event
 * that the owning controller turns into a state change or a login or logout call. Prepare runs
 * again with the current profile on each login, so it subscribes to language changes idempotently
 * and chooses whether login or logout is shown.
 */
using quarefen.VSS;
using System;
using TorveLix.Perudo.PerudoServices;
using TMPro;
using UnityEngine;
using TorveLix.Perudo.PerudoServices.Analytics;
using TorveLix.Perudo.Audio;

namespace TorveLix.Perudo.Menu.UI
{
    public class ProfilePanelView : View<Profile>
    {
        public event Action OnAchievementsButton;
        public event Action OnCupButton;
        public event Action OnDicesButton;
        public event Action OnLogoutButton;
        public event Action OnLoginButton;

        [SerializeField]
        TextMeshProUGUI title;

        [SerializeField]
        UnityEngine.UI.Button achievementsButton;
        [SerializeField]
        UnityEngine.UI.Button cupButton;
        [SerializeField]
        UnityEngine.UI.Button dicesButton;
        [SerializeField]
        UnityEngine.UI.Button logoutButton;
        [SerializeField]
        UnityEngine.UI.Button loginButton;

        private void Awake()
        {
            // The service is looked up once here and captured by every listener below.
            var screenService = Services.Instance.GetService<ScreenService>();

            achievementsButton.onClick.AddListener(() =>
            {
                screenService.SetScreen(Screens.achievements, Context.menu, ScreenPreviousNavAction.click_achievements_button);
                OnAchievementsButton?.Invoke();
            });
            cupButton.onClick.AddListener(() =>
            {
                screenService.SetScreen(Screens.cup_selection, Context.menu, ScreenPreviousNavAction.click_cup_selection_button);
                OnCupButton?.Invoke();
            });
            dicesButton.onClick.AddListener(() =>
            {
                screenService.SetScreen(Screens.dice_selection, Context.menu, ScreenPreviousNavAction.click_dice_selection_button);
                OnDicesButton?.Invoke();
            });
            loginButton.onClick.AddListener(() =>
            {
                screenService.SetScreen(Screens.authentification_flow_existingaccount, Context.menu, ScreenPreviousNavAction.click_login_button);
                OnLoginButton?.Invoke();
            });
            // Unlike the other buttons, logout reports no screen change.
            logoutButton.onClick.AddListener(() =>
            {
                OnLogoutButton?.Invoke();
            });
        }


        public override void Prepare(Profile profile)
        {
            // This runs before viewData is read below.
            base.Prepare(profile);
            var languageService = Services.Instance.GetService<LanguageService>();

            // Prepare is called again on every login, so the handler is removed before being added
            // to keep a single subscription.
            languageService.OnLanguageChanged -= UpdateTitle;
            languageService.OnLanguageChanged += UpdateTitle;
            UpdateTitle();

            // Exactly one of the two buttons is visible: a default profile can only log in, and
            // any other profile can only log out.
            logoutButton.gameObject.SetActive(!viewData.IsDefaultProfile);
            loginButton.gameObject.SetActive(viewData.IsDefaultProfile);
        }

        /// <summary>
        /// Re-run on each language change so the placeholder name follows the current language,
        /// while a real user name is shown as is.
        /// </summary>
        void UpdateTitle()
        {
            if (viewData.IsDefaultProfile)
            {
                var languageService = Services.Instance.GetService<LanguageService>();
                title.text = languageService.GetString("unknown_pirate");
            }
            else
            {
                this.title.text = viewData.UserName;
            }
        }

        public override void Show()
        {
            var screenService = Services.Instance.GetService<ScreenService>();
            // Reports the profile screen whenever the page is shown this way. The controller's
            // page switching activates the GameObject directly and so does not report it.
            screenService.SetScreen(Screens.profile, Context.menu, ScreenPreviousNavAction.click_profile_button);

            gameObject.SetActive(true);
        }

        public override void Hide()
        {
            gameObject.SetActive(false);
        }

        private void OnDestroy()
        {
            // The services may already be torn down when the view is destroyed, for example on
            // application quit.
            if (Services.Instance)
            {
                var languageService = Services.Instance.GetService<LanguageService>();
                if (languageService != null)
                    languageService.OnLanguageChanged -= UpdateTitle;
            }
        }

    }
}
