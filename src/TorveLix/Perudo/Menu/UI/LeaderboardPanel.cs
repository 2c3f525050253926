/*
 * Slide-in panel with one tab per leaderboard type. Prepare gives each tab's LeaderboardView a
 * fresh leaderboard and ties the tab toggle to that view's Toggle. Show slides the panel in and
 * passes ActiveFirstTab to the slide, which turns on the first tab so its board shows and can load
 * its first batch. Hide slides the panel out and passes the optional callback along.
 */
using System;
using System.Collections.Generic;
using TorveLix.Perudo.PerudoServices;
using TorveLix.Perudo.PerudoServices.Analytics;
using TorveLix.Perudo.PerudoServices.Leaderboards;
using quarefen.VSS;
using UnityEngine;
using UnityEngine.UI;

namespace TorveLix.Perudo.Menu.UI
{
    public class LeaderboardPanel : View
    {
        [Serializable]
        public class Tab
        {
            public LeaderboardType type;
            public Toggle toggle;
            public LeaderboardView board;
        }
        
        [SerializeField]
        private SlideablePanel panel;

        [SerializeField]
        private List<Tab> tabs;

        private LeaderboardService leaderboardService;
        private ScreenService screenService;
        
        public override void Prepare()
        {
            leaderboardService = Services.Instance.GetService<LeaderboardService>();
            screenService = Services.Instance.GetService<ScreenService>();

            tabs.ForEach(tab =>
            {
                // Tabs start off and their listeners are replaced, so a repeated Prepare leaves
                // one handler per toggle. Each board gets a new leaderboard from the service.
                tab.toggle.isOn = false;
                tab.toggle.onValueChanged.RemoveAllListeners();
                tab.toggle.onValueChanged.AddListener(state => { tab.board.Toggle(state); });
                tab.board.Prepare(leaderboardService.GetNewLeaderboard());
            });
        }

        public void Toggle(Action onToggleClose)
        {
            if (panel.isOpen)
            {
                Hide(onToggleClose);
            }
            else
            {
                Show();
            }
        }

        public override void Show()
        {
            // The screen is reported on every call, even when the panel is already open and
            // nothing else happens.
            screenService.SetScreen(Screens.leaderboard,Context.menu,ScreenPreviousNavAction.click_leaderboard_button);
            
            if (panel.isOpen) return;
            
            gameObject.SetActive(true);
            panel.EnterFrom(Vector3.up, ActiveFirstTab);
        }

        public void Hide(Action onClose)
        {
            // Hiding a closed panel does nothing, and onClose is not called in that case.
            if (!panel.isOpen) return;
            
            panel.ExitTo(Vector3.up, () =>
            {
                gameObject.SetActive(true);
                if (onClose != null) onClose();                
            });
        }

        public override void Hide()
        {
            Hide(null);
        }

        private void ActiveFirstTab()
        {
            // Needs at least one tab. Turning its toggle on fires the listener that shows that
            // board.
            tabs[0].toggle.isOn = true;
        }
    }
}
