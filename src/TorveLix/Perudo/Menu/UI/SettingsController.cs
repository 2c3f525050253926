/*
 * Runs the settings menu as a state machine over SettingsMenuState, with one sliding panel whose
 * page is settings, rules or credits. Awake wires the settings view's buttons to screen reports
 * and state changes, forwards its restore-end event, and starts in Settings. Toggle is the single
 * entry point from outside: depending on the panel's state it goes back to settings, closes, or
 * opens. The Rules and Credits hooks flip the panel to the chosen page and back again.
 */
using System;
using quarefen.statemachine;
using UnityEngine;
using quarefen.VSS;
using UnityEngine.UI;
using TorveLix.Perudo.PerudoServices;
using TMPro;
using quarefen.services.analytics;
using TorveLix.Perudo.PerudoServices.Analytics;

namespace TorveLix.Perudo.Menu.UI
{
    public class SettingsController : StateMachine<SettingsMenuState>
    {
        public event Action OnRestoreEnd;

        [SerializeField]
        Canvas canvas;
        [SerializeField]
        SlideablePanel panel;
        [SerializeField]
        SettingsPanelView settings;
        /// <summary>
        /// These are plain pages with no view logic, shown or hidden by activating their
        /// GameObjects.
        /// </summary>
        [SerializeField]
        RectTransform rules, credits;

        ScreenService screenService;

        private void Awake()
        {
            screenService = Services.Instance.GetService<ScreenService>();
            panel.Hide();

            canvas.worldCamera = UIUtils.Instance.uiCamera; // Il a besoin d'être setté pour le local hit

            gameObject.SetActive(true);

            settings.OnRestoreEnd += () =>
            {
                if (OnRestoreEnd != null)
                    OnRestoreEnd.Invoke();
            };
            settings.OnRulesButton += () =>
            {
                screenService.SetScreen(Screens.rules, Context.menu, ScreenPreviousNavAction.click_rules_button);
                SetState(SettingsMenuState.Rules);
            };
            settings.OnCreditButton += () =>
            {
                screenService.SetScreen(Screens.credits, Context.menu, ScreenPreviousNavAction.click_credits_button);
                SetState(SettingsMenuState.Credits);
            };

            settings.Prepare();

            // Sets the starting state before the panel is ever opened, so the first Toggle sees
            // Settings.
            SetState(SettingsMenuState.Settings);

            settings.OnHelpButton += OnHelpButton;
        }

        public void Toggle(Action onToggleClose)
        {
            // The three cases are checked in order. For example, on the rules page with the panel
            // open, one Toggle only returns to settings. A second Toggle closes the panel and runs
            // onToggleClose, and a third reports the settings screen and opens it again.
            if (panel.isOpen && CurrentState != SettingsMenuState.Settings)
            {
                SetState(SettingsMenuState.Settings);
            }
            else if (panel.isOpen)
            {
                Close(onToggleClose);
            }
            else
            {
                screenService.SetScreen(Screens.settings, Context.menu, ScreenPreviousNavAction.click_settings_button);
                Open();
            }
        }

        public void Open()
        {
            // Passes ShowSettings to the slide-in so the page shown matches the Settings state.
            panel.EnterFrom(Vector3.up, ShowSettings);
        }
        public void Close(Action onClose = null)
        {
            panel.ExitTo(Vector3.up, onClose);
            // Resetting to Settings here means the next Open starts on the settings page,
            // whichever page was closed.
            SetState(SettingsMenuState.Settings);
        }

        public void ShowSettings()
        {
            settings.Show();
            rules.gameObject.SetActive(false);
            credits.gameObject.SetActive(false);
        }
        public void ShowRules()
        {
            settings.Hide();
            rules.gameObject.SetActive(true);
            credits.gameObject.SetActive(false);
        }
        public void ShowCredits()
        {
            settings.Hide();
            credits.gameObject.SetActive(true);
            rules.gameObject.SetActive(false);
        }

        private void Rules_EnterState()
        {
            panel.Flip(ShowRules);
        }

        /// <summary>
        /// Settings has no entry hook of its own, so each transition back from a sub-page flips the
        /// panel to the settings page.
        /// </summary>
        private void Rules_Settings_Transition()
        {
            panel.Flip(ShowSettings);
        }

        private void Credits_EnterState()
        {
            panel.Flip(ShowCredits);
        }

        private void Credits_Settings_Transition()
        {
            panel.Flip(ShowSettings);
        }

        private void OnHelpButton()
        {
            // Reports the support screen, then opens a support conversation through
            // HelpshiftService.
            screenService.SetScreen(Screens.customer_support, Context.menu, ScreenPreviousNavAction.click_customer_support_button);
            HelpshiftService hs = Services.Instance.GetService<HelpshiftService>();
            hs.ShowConversation();
        }

    }
}
