/*
 * Play menu panel holding a map page and three setup pages (game mode, solo, pass and play), one
 * of which is shown at a time by flipping the slideable panel. Prepare passes onGameModeSelected
 * to both the game-mode view and the map's flag, prepares the solo and pass-and-play forms with
 * defaults, and wires the logbook button and unread badge. onGameModeSelected must be set before
 * Prepare, because its value is handed on at that moment. Each FlipTo method switches pages inside
 * the first action given to panel.Flip and forwards the caller's callback as the second.
 */
using System;
using quarefen.VSS;
using TorveLix.Perudo.Game;
using UnityEngine;
using UnityEngine.UI;

namespace TorveLix.Perudo.Menu.UI
{
    public class PlayMenuVD
    {
        public LogBookView logBookView;
        public DifficultyPopup difficultyPopup;
        public PlayerCountPopup playerCountPopup;
    }
    public class PlayMenuView : View<PlayMenuVD>
    {
        [SerializeField] private Canvas canvas;
        [SerializeField] internal SlideablePanel panel;
        [SerializeField] private GameObject mapPanel;

        [Header("Views")]
        [SerializeField] private MapView mapView;
        [SerializeField] private GameModeView gameModeView;
        [SerializeField] private SoloPlayView soloPlayView;
        [SerializeField] private PassAndPlayView passAndPlayView;

        [Header("LogBook")]
        [SerializeField] private Button logbookButton;
        [SerializeField] private LogUnreadNotifView logbookNotif;

        internal Action<Game.GameMode> onGameModeSelected;

        /// <summary>
        /// Set by ShowMap and cleared by every flip to a setup page.
        /// </summary>
        public bool IsMapShown { get; private set; }

        public override void Prepare(PlayMenuVD data)
        {
            base.Prepare(data);

            // The canvas is rendered by the shared UI camera.
            canvas.worldCamera = UIUtils.Instance.uiCamera;

            gameModeView.Prepare(onGameModeSelected);
            PerudoServices.ProfileService profileService = quarefen.VSS.Services.Instance.GetService<PerudoServices.ProfileService>();
            // Solo defaults: medium difficulty, tavern environment, four players and the local
            // profile.
            soloPlayView.Prepare(new SoloPlayViewData()
            {
                difficultyPopup = data.difficultyPopup,
                playerCountPopup = data.playerCountPopup,
                initialDifficulty = PerudoDifficulty.Medium,
                initialEnvironment=Commons.PerudoEnvironmentType.Tavern,
                localPlayerProfile = profileService.Profile,
                initialPlayerCount = 4
            });
            // Only the popup is supplied; the count and environment fall back to the PPViewData
            // defaults of 4 and the enum's default value.
            passAndPlayView.Prepare(new PPViewData()
            {
                playerCountPopup = data.playerCountPopup
            });
            mapView.Prepare(onGameModeSelected);

            logbookButton.onClick.RemoveAllListeners();
            logbookButton.onClick.AddListener(() =>
            {
                data.logBookView.Show();
            });
            logbookNotif.Prepare(data.logBookView.LogBook);
        }

        public override void Show()
        {
            // Rotation is reset to identity before the slide-in; ShowMap is passed to EnterFrom as
            // its callback.
            panel.transform.rotation = Quaternion.identity;
            gameObject.SetActive(true);
            panel.EnterFrom(Vector3.down, ShowMap);

        }
        public override void Hide()
        {
            // Rotation is restored in the second action given to ExitTo.
            panel.ExitTo(Vector3.down, () => { }, () => { panel.transform.rotation = Quaternion.identity; });

        }
        public void ShowLeft()
        {
            panel.EnterFrom(Vector3.left, () => { panel.transform.rotation = Quaternion.identity; }, () => { });
        }
        public void HideLeft()
        {
            panel.ExitTo(Vector3.left, () => { }, () => { panel.transform.rotation = Quaternion.identity; });
        }
        public void ShowMap()
        {
            // Showing the map hides all three setup pages and refreshes the logbook unread count
            // and the map.
            IsMapShown = true;
            mapPanel.SetActive(true);
            logbookNotif.UpdateCount();
            mapView.UpdateView();
            gameModeView.Hide();
            soloPlayView.Hide();
            passAndPlayView.Hide();
        }
        public void FlipToMap(System.Action callback=null)
        {
            panel.Flip(ShowMap, callback, null);
        }
        public void UpdateMap()
        {
            mapView.UpdateView();
        }
        public void FlipToGameMode(System.Action callback = null)
        {
            panel.Flip(() =>
            {
                IsMapShown = false;
                mapPanel.SetActive(false);
                gameModeView.Show();
                soloPlayView.Hide();
                passAndPlayView.Hide();
            }, callback, null);
        }
        /// <summary>
        /// The solo and pass-and-play pages receive their submit callbacks when flipped to, not
        /// during Prepare.
        /// </summary>
        public void FlipToSolo(System.Action<SoloGameSettings> onSubmit,System.Action callback = null)
        {
            panel.Flip(() =>
            {
                IsMapShown = false;
                mapPanel.SetActive(false);
                gameModeView.Hide();
                soloPlayView.Show(onSubmit,null);
                passAndPlayView.Hide();
            }, callback, null);
        }
        public void FlipToPP(System.Action<PPSettings> onSubmit, System.Action callback = null)
        {
            panel.Flip(() =>
            {
                IsMapShown = false;
                mapPanel.SetActive(false);
                gameModeView.Hide();
                soloPlayView.Hide();
                passAndPlayView.Show(onSubmit,null);
            }, callback, null);

        }
    }
}
