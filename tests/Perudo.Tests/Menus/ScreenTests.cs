/*
 * Exercises four menu behaviours on the test host. They are screen analytics, the new session sent
 * when the app resumes, a sliding panel's flip with the time scale at zero, and the click sound of
 * a re-enabled button. Analytics are read back from the events and user properties recorded on
 * Amplitude.Instance. Time moves only through Host.Run frames.
 */
using System.Collections.Generic;
using System.Linq;
using TorveLix.Perudo.Audio;
using TorveLix.Perudo.PerudoServices.Analytics;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Perudo.Tests.Menus
{
    public class ScreenTests : World
    {
        [Fact]
        public void AScreenEventNamesThePreviousScreenAndTheTimeSpentThere()
        {
            ScreenService screens = Service<ScreenService>();
            screens.SetScreen(Screens.map, Context.menu, ScreenPreviousNavAction.click_main_button);
            // Sixty frames pass on the map screen, which the second event must report as the
            // previous screen's time.
            Host.Run(60);
            screens.SetScreen(Screens.settings, Context.menu, ScreenPreviousNavAction.click_settings_button);

            // Keeps only SCREEN_DISPLAY events; each SetScreen call sends one.
            var sent = Amplitude.Instance.Events.Where(e => e.Key == "SCREEN_DISPLAY").Select(e => e.Value).ToList();
            Assert.Equal(2, sent.Count);
            Assert.Equal("map", sent[1]["screen_previous"]);
            Assert.Equal("settings", sent[1]["screen_current"]);
            Assert.Equal("click_settings_button", sent[1]["screen_previous_nav_action"]);
            // The count includes the screen now shown: two so far.
            Assert.Equal(2, sent[1]["screen_count"]);
            // Expected time is the frame count times the host's step, compared to three decimals.
            Assert.Equal(60 * Host.FrameStep, (float)sent[1]["time_screen_previous_sec"], 3);
        }

        [Fact]
        public void ResumingTheAppStartsANewAnalyticsSession()
        {
            // Asking for the service creates it, so it is present to hear the pause and resume.
            Service<ApplicationBackGroundService>();
            string session = TorveLix.Perudo.PerudoConstants.SESSION_ID;

            Host.Pause(true);
            // Pausing alone sends nothing.
            Assert.Empty(Amplitude.Instance.Events);
            Host.Pause(false);

            // Resuming makes a new session id, stores it in the user properties and sends a single
            // APP_BOOT event marked resume.
            Assert.NotEqual(session, Amplitude.Instance.UserProperties[AnalyticsHeader.SESSION_ID]);
            Assert.Equal(TorveLix.Perudo.PerudoConstants.SESSION_ID, Amplitude.Instance.UserProperties[AnalyticsHeader.SESSION_ID]);
            var boot = Assert.Single(Amplitude.Instance.Events);
            Assert.Equal("APP_BOOT", boot.Key);
            Assert.Equal("resume", boot.Value["launch_method"]);
        }

        [Fact]
        public void APanelFlipsToItsEndInAPausedGame()
        {
            var panel = new GameObject("Panel").AddComponent<SlideablePanel>();
            // With the time scale at zero the flip must still reach both callbacks, half first,
            // then end.
            Time.timeScale = 0f;
            var steps = new List<string>();
            panel.Flip(() => steps.Add("half"), () => steps.Add("end"));

            RunUntil(() => steps.Contains("end"));
            Assert.Equal(new[] { "half", "end" }, steps);
        }

        [Fact]
        public void AButtonShownAgainPlaysOneClickSound()
        {
            Host.Run(1);
            var button = new GameObject("Button", typeof(Button), typeof(ButtonSound)).GetComponent<Button>();
            button.gameObject.SetActive(false);
            // Enabling the button a second time runs ButtonSound's enable step again; one click
            // must still give only one sound.
            button.gameObject.SetActive(true);

            button.OnPointerClick(null);
            Assert.Equal(1, AudioManager.Instance.GetComponent<AudioSource>().oneShotCount);
        }
    }
}
