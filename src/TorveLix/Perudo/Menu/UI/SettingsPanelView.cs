/*
 * Settings page of the menu, with buttons for the tutorial, rules, credits, help, language and
 * purchase restore. The navigation buttons only raise events for SettingsController. The language
 * button cycles through LanguageService.Language, applies the new value, stores it in the profile
 * settings and saves them. The restore button is hidden at startup, and the restore flow shows a
 * loading overlay until IAPService reports back, then raises OnRestoreEnd.
 */
using quarefen.VSS;
using System;
using TMPro;
using UnityEngine;
using TorveLix.Perudo.PerudoServices;
using UnityEngine.UI;
using quarefen.services.analytics;
using TorveLix.Perudo.PerudoServices.Analytics;
using TorveLix.Perudo.Commons.UI;
using System.Linq;
using static TorveLix.Perudo.PerudoServices.LanguageService;

namespace TorveLix.Perudo.Menu.UI
{
    public class SettingsPanelView : View<Action>
    {
        public event Action OnRulesButton;
        public event Action OnCreditButton;
        public event Action OnHelpButton;
        public event Action OnRestoreEnd;

        [Header("Language settings")]
        [SerializeField]
        UnityEngine.UI.Button languageButton;
        [SerializeField]
        TextMeshProUGUI languageText;

        [Header("Navigation")]
        [SerializeField]
        UnityEngine.UI.Button rulesButton;
        [SerializeField]
        UnityEngine.UI.Button helpButton , creditButton;

        [Header("Actions")]
        [SerializeField]
        UnityEngine.UI.Button tutoButton;
        [SerializeField]
        UnityEngine.UI.Button iapRestoreButton;

        ProfileService profileService;

        private void Awake()
        {

            tutoButton.onClick.AddListener(() => ApplicationManager.Instance.OpenTuto());


            rulesButton.onClick.AddListener(() => OnRulesButton?.Invoke());
            creditButton.onClick.AddListener(() => OnCreditButton?.Invoke());
            helpButton.onClick.AddListener(() => OnHelpButton?.Invoke());

            profileService = Services.Instance.GetService<ProfileService>();

            // The label is read from the profile's stored language, so ProfileService must already
            // hold a profile when this view wakes.
            UpdateLanguage();
            languageButton.onClick.AddListener(SwitchLanguage);
            SetupIAPRestore();
        }

        public override void Show()
        {
            this.gameObject.SetActive(true);
        }
        public override void Hide()
        {
            this.gameObject.SetActive(false);
        }

        #region Language

        void UpdateLanguage()
        {
            // Shows the enum member's name as the label text.
            this.languageText.text = profileService.Profile.perudoSettings.language.ToString();
        }

        private void SwitchLanguage()
        {
            LanguageService ls = Services.Instance.GetService<LanguageService>();
            AnalyticsService s = Services.Instance.GetService<AnalyticsService>();
            // The event is sent before CurrentLanguage changes, so valueOld is the previous
            // language. The next value is computed from the profile's stored language, not from
            // LanguageService.
            s.SendEvent(new LanguageSettingChange { setting = Setting.language, valueOld = ls.CurrentLanguage, valueNew = GetNextLanguage(profileService.Profile.perudoSettings.language) });
            ls.CurrentLanguage = GetNextLanguage(profileService.Profile.perudoSettings.language);

            ProfileService ps = Services.Instance.GetService<ProfileService>();
            // Writing the new value back to the profile is what lets the next click advance from
            // it. The save result is ignored.
            ps.Profile.perudoSettings.language = ls.CurrentLanguage;
            ps.SaveSettings((success) => { });
            UpdateLanguage();
        }

        /// <summary>
        /// Returns the smallest defined value greater than lang. When lang is the greatest, the
        /// filtered set is empty and DefaultIfEmpty yields default(Language), the enum value 0, so
        /// the cycle wraps. For example, with values 0, 1 and 2, an input of 1 gives 2 and an input
        /// of 2 gives 0.
        /// </summary>
        public LanguageService.Language GetNextLanguage(LanguageService.Language lang)
        {
            return Enum.GetValues(typeof(LanguageService.Language))
            .Cast<Language>()
            .Where(val => val > lang)
            .OrderBy(val => val)
            .DefaultIfEmpty()
            .First();
        }

        #endregion

        #region IAP Restore
        private void SetupIAPRestore()
        {
            iapRestoreButton.gameObject.SetActive(false);
        }
        private void OnRestoreButtonClick()
        {
            LanguageService ls = Services.Instance.GetService<LanguageService>();
            UIUtils.Instance.ShowLoadingOverlay(new LoadingOverlaySetup { text = ls.GetString("restore_purchase_action") }); //placer ici à cause du setlanguage

            IAPService iap = Services.Instance.GetService<IAPService>();
            // The overlay is hidden only when the restore callback fires. OnRestoreEnd is raised
            // from the callback passed to HideLoadingOverlay, and SettingsController relays it as
            // its own OnRestoreEnd.
            iap.RestorePurchases(() =>
            {
                UIUtils.Instance.HideLoadingOverlay(() =>
                {
                    if (OnRestoreEnd != null)
                        OnRestoreEnd.Invoke();
                });
            });
        }
        #endregion
    }
}
