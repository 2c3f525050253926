/*
 * Wires three buttons to a submit callback, one for each game mode: solo, pass and play, and
 * online. Each click first records the target screen and navigation action with the screen
 * service, then reports the chosen GameMode. The buttons only do something after Prepare(onSubmit)
 * has run; Show just activates the object.
 */
using TorveLix.Perudo.Game;
using TorveLix.Perudo.Menu;
using quarefen.VSS;
using UnityEngine;
using Analytics = TorveLix.Perudo.PerudoServices.Analytics;
using UnityEngine.UI;

namespace TorveLix.Perudo.Menu.UI
{

    public class GameModeView : FormView<GameMode>
    {
        [SerializeField] Button soloButton;
        [SerializeField] Button ppButton;
        [SerializeField] Button onlineButton;

        /// <summary>
        /// Only the overload that takes onSubmit wires the buttons.
        /// </summary>
        public override void Prepare()
        {
        }
        public void Prepare(System.Action<GameMode> onSubmit)
        {
            // Clearing the listeners first keeps repeated Prepare calls from stacking handlers, so
            // one click submits once.
            soloButton.onClick.RemoveAllListeners();
            ppButton.onClick.RemoveAllListeners();
            onlineButton.onClick.RemoveAllListeners();
            // Looked up once and captured by all three handlers.
            ScreenService screenService = Services.Instance.GetService<ScreenService>();
            soloButton.onClick.AddListener(() =>
            {
                // With a null onSubmit a click does nothing, not even screen tracking.
                if (onSubmit != null)
                {
                    screenService.SetScreen(Analytics.Screens.offline_game_setup, Analytics.Context.menu, Analytics.ScreenPreviousNavAction.click_solo_button);
                    onSubmit(GameMode.Solo);
                }
            });
            ppButton.onClick.AddListener(() =>
            {
                if (onSubmit != null)
                {
                    screenService.SetScreen(Analytics.Screens.pass_and_play_setup, Analytics.Context.menu, Analytics.ScreenPreviousNavAction.click_pass_and_play_button);
                    onSubmit(GameMode.PassAndPlay);
                }
            });
            onlineButton.onClick.AddListener(() =>
            {
                if (onSubmit != null)
                {
                    screenService.SetScreen(Analytics.Screens.lobby, Analytics.Context.menu, Analytics.ScreenPreviousNavAction.click_online_button);
                    onSubmit(GameMode.Online);
                }
            });
        }

        /// <summary>
        /// Submission goes through the callback given to Prepare; Show only activates the object.
        /// </summary>
        public override void Show(System.Action<GameMode> onSubmit, System.Action onCancel)
        {
            gameObject.SetActive(true);
        }
        public override void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
