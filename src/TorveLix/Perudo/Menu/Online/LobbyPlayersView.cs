/*
 * Shows the lobby's players under three tabs, all, buddies and ignored, keeping one row per player
 * reported by PlayersService. Prepare fetches the service and must precede Show, which selects the
 * all tab, subscribes to the service's player, buddy and ignore events, and syncs with the current
 * list; Hide unsubscribes. A full player update removes rows whose globalId is gone, refreshes or
 * creates the rest, then reapplies tab visibility, the online count and the no-players marker.
 * Buddy and ignore events touch only the affected row. Rows are matched to players by globalId
 * throughout.
 */
namespace TorveLix.Perudo.Menu.Online
{
    using TorveLix.Perudo.Audio;
    using TorveLix.Perudo.Commons;
    using TorveLix.Perudo.PerudoServices;
    using quarefen.VSS;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;
    using TMPro;

    public class LobbyPlayersView : View
    {
        #region Types

        /// <summary>
        /// Set by the three tab buttons; UpdateViewVisibility and the no-players checks switch on
        /// it.
        /// </summary>
        public enum DisplayedTab
        {
            All,
            Buddies,
            Ignores
        }

        #endregion

        #region Services

        PlayersService playersService;

        #endregion

        #region Serialized Fields
        [Header("Templates")]
        [SerializeField]
        LobbyPlayerView playerViewTemplate;

        [Header("UI")]
        [SerializeField]
        TextMeshProUGUI playersCountText;
        [SerializeField]
        Transform playerPanelsParent;
        [SerializeField]
        Button playersButton;
        [SerializeField]
        Button ignoresButton;
        [SerializeField]
        Button buddiesButton;
        [SerializeField]
        GameObject noPlayers;
        [SerializeField]
        AudioClip buttonClip;

        #endregion

        /// <summary>
        /// Hash of the "isOn" Animator bool that lights the selected tab button.
        /// </summary>
        static int FILTER_STATE = Animator.StringToHash("isOn");
        DisplayedTab currentTab;
        List<LobbyPlayerView> playerViews = new List<LobbyPlayerView>();


        /// <summary>
        /// Listeners are added once here; the template is hidden so only its clones, activated in
        /// CreatePlayerView, appear as rows.
        /// </summary>
        void Awake()
        {
            playerViewTemplate.gameObject.SetActive(false);
            playersButton.onClick.AddListener(ShowAllPlayers);
            ignoresButton.onClick.AddListener(ShowIgnores);
            buddiesButton.onClick.AddListener(ShowBuddies);
        }

        public override void Prepare()
        {
            // Show and the event handlers use this service, so Show before Prepare would
            // dereference null; Hide checks for null for that case.
            playersService = Services.Instance.GetService<PlayersService>();
        }

        public override void Show()
        {
            gameObject.SetActive(true);

            // Showing always resets to the all tab. Its no-players check runs before the sync
            // below and sees the previous rows; OnPlayersUpdated then recomputes it.
            ShowAllPlayers();

            playersService.OnPlayersUpdated += OnPlayersUpdated;
            playersService.OnBuddyAdded += OnBuddyAdded;
            playersService.OnBuddyRemoved += OnBuddyRemoved;
            playersService.OnIgnoreAdded += OnIgnoreAdded;
            playersService.OnIgnoreRemoved += OnIgnoreRemoved;

            // Pulls the current list once, since the events only report later changes.
            this.OnPlayersUpdated(this.playersService.players);
            AudioManager.Instance.PlayShortOneShot(buttonClip);
        }

        public override void Hide()
        {
            gameObject.SetActive(false);

            if (playersService != null)
            {
                playersService.OnPlayersUpdated -= OnPlayersUpdated;
                playersService.OnBuddyAdded -= OnBuddyAdded;
                playersService.OnBuddyRemoved -= OnBuddyRemoved;
                playersService.OnIgnoreAdded -= OnIgnoreAdded;
                playersService.OnIgnoreRemoved -= OnIgnoreRemoved;
            }
        }

        internal void Toggle(bool state)
        {
            if (state)
                Show();
            else
                Hide();
        }

        void UpdateAllViewsVisibility()
        {
            this.playerViews.ForEach((view) => { UpdateViewVisibility(view); });
        }

        void UpdateViewVisibility(LobbyPlayerView playerView)
        {
            // The local player's row is hidden whatever the tab.
            if (playerView.IsMyself)
            {
                playerView.Hide();
                return;
            }

            switch (this.currentTab)
            {
                case DisplayedTab.All:
                    // The all tab needs a connected, non-ignored player; the buddies and ignored
                    // tabs skip the connection test, so offline buddies stay listed.
                    playerView.Show(playerView.IsConnected && !playerView.IsIgnored);
                    break;
                case DisplayedTab.Buddies:
                    playerView.Show(playerView.IsBuddy);
                    break;
                case DisplayedTab.Ignores:
                    playerView.Show(playerView.IsIgnored);
                    break;
            }
        }

        void ShowAllPlayers()
        {
            this.currentTab = DisplayedTab.All;
            this.playersButton.animator.SetBool(FILTER_STATE, true);
            this.buddiesButton.animator.SetBool(FILTER_STATE, false);
            this.ignoresButton.animator.SetBool(FILTER_STATE, false);

            noPlayers.SetActive(GetOnlineVisiblePlayers() <= 0);

            UpdateAllViewsVisibility();
        }

        /// <summary>
        /// Removal runs before the update, so UpdatePresents searches only rows still present.
        /// </summary>
        void OnPlayersUpdated(LobbyPlayerList players)
        {
            RemoveNotPresents(players);
            UpdatePresents(players);

            UpdateAllViewsVisibility();

            LanguageService languageService = Services.Instance.GetService<LanguageService>();
            // The count includes every connected row, ignored players too, unlike
            // GetOnlineVisiblePlayers, which decides the all tab's empty marker.
            this.playersCountText.text = languageService.GetString("online_players", this.GetOnlinePlayers().ToString());

            // Update No Player visibility
            switch (this.currentTab)
            {
                case DisplayedTab.All:
                    noPlayers.SetActive(GetOnlineVisiblePlayers() <= 0);
                    break;
                case DisplayedTab.Buddies:
                    noPlayers.SetActive(this.GetBuddiesCount() <= 0);
                    break;
                case DisplayedTab.Ignores:
                    noPlayers.SetActive(this.GetIgnoresCount() <= 0);
                    break;
            }
        }

        void ShowBuddies()
        {
            this.currentTab = DisplayedTab.Buddies;
            this.playersButton.animator.SetBool(FILTER_STATE, false);
            this.buddiesButton.animator.SetBool(FILTER_STATE, true);
            this.ignoresButton.animator.SetBool(FILTER_STATE, false);

            noPlayers.SetActive(this.GetBuddiesCount() <= 0);

            UpdateAllViewsVisibility();
        }

        void OnBuddyAdded(LobbyPlayer player)
        {
            // A player with no row yet, e.g. an offline buddy, gets one first, so Find has a view.
            this.UpdatePresents(new LobbyPlayerList { player });
            this.UpdateViewVisibility(this.playerViews.Find((view) => { return view.globalId == player.globalId; }));
            if (this.currentTab == DisplayedTab.Buddies)
            {
                this.noPlayers.SetActive(this.GetBuddiesCount() <= 0);
            }
        }

        /// <summary>
        /// The row is kept and only re-evaluated for the current tab rather than destroyed.
        /// </summary>
        void OnBuddyRemoved(int playerId)
        {
            this.UpdateViewVisibility(this.playerViews.Find((view) => { return view.globalId == playerId; }));
            if (this.currentTab == DisplayedTab.Buddies)
            {
                this.noPlayers.SetActive(this.GetBuddiesCount() <= 0);
            }
        }


        void ShowIgnores()
        {
            this.currentTab = DisplayedTab.Ignores;
            this.playersButton.animator.SetBool(FILTER_STATE, false);
            this.buddiesButton.animator.SetBool(FILTER_STATE, false);
            this.ignoresButton.animator.SetBool(FILTER_STATE, true);

            noPlayers.SetActive(this.GetIgnoresCount() <= 0);

            UpdateAllViewsVisibility();
        }

        void OnIgnoreAdded(LobbyPlayer player)
        {
            // Same pattern as OnBuddyAdded: ensure a row exists, then show or hide it for the
            // current tab.
            this.UpdatePresents(new LobbyPlayerList { player });
            this.UpdateViewVisibility(this.playerViews.Find((view) => { return view.globalId == player.globalId; }));
            if (this.currentTab == DisplayedTab.Ignores)
            {
                this.noPlayers.SetActive(this.GetIgnoresCount() <= 0);
            }
        }

        void OnIgnoreRemoved(int playerId)
        {
            this.UpdateViewVisibility(this.playerViews.Find((view) => { return view.globalId == playerId; }));
            if (this.currentTab == DisplayedTab.Ignores)
            {
                this.noPlayers.SetActive(this.GetIgnoresCount() <= 0);
            }
        }
        
        public LobbyPlayerView GetPlayerView(LobbyPlayer lobbyPlayer)
        {
            return this.playerViews.Find((LobbyPlayerView pv) => { return pv.globalId == lobbyPlayer.globalId; });
        }

        /// <summary>
        /// Views are collected first and removed afterwards, because removing from playerViews
        /// inside its own foreach would throw. Example: rows for ids 1, 2 and 3 and a new list with
        /// 2 and 3 destroy only row 1.
        /// </summary>
        public void RemoveNotPresents(LobbyPlayerList newList)
        {
            List<LobbyPlayerView> toRemove = new List<LobbyPlayerView>();

            // Compte les joueurs présents qui ne sont plus
            foreach (LobbyPlayerView lpv in playerViews)
            {
                LobbyPlayer lpvNewStatus = newList.Find((LobbyPlayer p) => { return p.globalId == lpv.globalId; });
                if (lpvNewStatus == null)
                {
                    toRemove.Add(lpv);
                }
            }

            foreach (LobbyPlayerView lpv in toRemove)
            {
                this.playerViews.Remove(lpv);
                Destroy(lpv.gameObject);
            }
        }

        public void UpdatePresents(LobbyPlayerList newList)
        {
            foreach (LobbyPlayer lp in newList)
            {
                // One linear search per incoming player; an existing row is re-prepared in place
                // rather than recreated, so it keeps its position under the parent.
                LobbyPlayerView lpv = this.playerViews.Find((LobbyPlayerView p) => { return p.globalId == lp.globalId; });

                if (lpv != null)
                {
                    lpv.Prepare(lp);
                }
                else
                {
                    // Create the view
                    lpv = CreatePlayerView(lp);
                    this.playerViews.Add(lpv);
                }
            }
        }

        /// <summary>
        /// Counts connected rows, including the local player's row when present.
        /// </summary>
        public int GetOnlinePlayers()
        {
            int playersActive = 0;
            foreach (LobbyPlayerView lpv in playerViews)
            {
                playersActive += lpv.IsConnected ? 1 : 0;
            }

            return playersActive;
        }

        /// <summary>
        /// Like GetOnlinePlayers but leaves out ignored players, the rule the all tab uses.
        /// </summary>
        public int GetOnlineVisiblePlayers()
        {
            int playersActive = 0;
            foreach (LobbyPlayerView lpv in playerViews)
            {
                playersActive += lpv.IsConnected && !lpv.IsIgnored ? 1 : 0;
            }

            return playersActive;
        }

        /// <summary>
        /// Counts buddy rows whether connected or not, matching the buddies tab.
        /// </summary>
        public int GetBuddiesCount()
        {
            int buddiesCount = 0;
            foreach (LobbyPlayerView lpv in playerViews)
            {
                buddiesCount += lpv.IsBuddy ? 1 : 0;
            }

            return buddiesCount;
        }

        public int GetIgnoresCount()
        {
            int ignoresCount = 0;
            foreach (LobbyPlayerView lpv in playerViews)
            {
                ignoresCount += lpv.IsIgnored ? 1 : 0;
            }

            return ignoresCount;
        }


        LobbyPlayerView CreatePlayerView(LobbyPlayer player)
        {
            // Passing false keeps the template's local layout under the new parent instead of
            // preserving its world position.
            LobbyPlayerView playerView = Instantiate(playerViewTemplate, playerPanelsParent, false);
            playerView.Prepare(player);
            // The click handler reads the row's current player, so a later Prepare with a new
            // object changes what it toggles.
            playerView.OnClick += () => { playerView.LobbyPlayer.ToggleInfos(); };
            playerView.gameObject.SetActive(true);
            return playerView;
        }
    }

}
