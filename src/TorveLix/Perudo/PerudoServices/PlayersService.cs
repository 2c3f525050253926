/*
 * Keeps one shared lobby player list in step with the server connection and raises events so other
 * code can react to changes. DoInit gets the server and lobby services, builds the mock players,
 * and ties server subscriptions to lobby entry, lobby exit and disconnection. Once subscribed,
 * server callbacks turn incoming player, buddy and ignore data into LobbyPlayer lists, merge them
 * into players and raise the matching event. The public add and remove methods only send a request
 * to the server, plus analytics for some; players changes when the server's reply reaches a
 * callback.
 */
using System.Linq;
using System.Collections.Generic;
using Services = quarefen.VSS.Services;
using com.zenmerix;
using com.zenmerix.async;
using quarefen.services.analytics;

namespace TorveLix.Perudo.PerudoServices {
    
    public class PlayersService : quarefen.VSS.Service<PlayersServiceData> {

        /// <summary>
        /// Taken from ScalableServerService in DoInit and used for every request and subscription,
        /// so no other method works before DoInit has run.
        /// </summary>
        private RentaBex.PlayReal.Plugin.Network.ServerConnection serverConnection;

        /// <summary>
        /// Single list that every server callback merges into and that each list event passes on,
        /// so subscribers receive this same instance.
        /// </summary>
        public LobbyPlayerList players = new LobbyPlayerList();
        public int AvailablePlayersCount { get { return players.Count; } }

        public event System.Action<LobbyPlayerList> OnPlayersUpdated;
        public event System.Action<LobbyPlayerList> OnBuddiesUpdated;
        public event System.Action<LobbyPlayer> OnBuddyAdded;
        public event System.Action<int> OnBuddyRemoved;

        public event System.Action<LobbyPlayer> OnIgnoreAdded;
        public event System.Action<int> OnIgnoreRemoved;
        public event System.Action<LobbyPlayerList> OnIgnoreListUpdated;

        /// <summary>
        /// Filled once in DoInit; used only when data.IsMocked is set.
        /// </summary>
        private List<LobbyPlayer> mockupPlayers = new List<LobbyPlayer>();

        protected override void DoInit() {

            ScalableServerService serverService = quarefen.VSS.Services.Instance.GetService<ScalableServerService>();
            LobbyService lobbyService = quarefen.VSS.Services.Instance.GetService<LobbyService>();

            this.serverConnection = serverService.ServerConnection;

            this.CreateMockupPlayers();

            // ListenToServer can run on each lobby entry, and StopListeningToServer on exit and on
            // disconnect, so both may run more than once.
            lobbyService.OnLobbyEntered += ListenToServer;
            lobbyService.OnLobbyExited += StopListeningToServer;
            serverService.OnDisconnectedToSS += StopListeningToServer;

            // ListenToServer still returns early unless the lobby service reports being in a
            // lobby, so this call subscribes nothing outside one.
            if (serverService.IsConnectedToSS) {
                this.ListenToServer();
            }
        }

        private void ListenToServer() {
            Kilogger.Info("PLAYERS SERVICE :: LISTEN TO SERVER");
            LobbyService lobbyService = quarefen.VSS.Services.Instance.GetService<LobbyService>();

            if (!lobbyService.IsInLobby)
                return;

            // Removing a handler that was never added does nothing in C#, so removing each one
            // before adding it keeps it attached once however often this method runs.
            this.serverConnection.LobbyPlayerListEvent -= this.SS_OnPlayersUpdated;

            this.serverConnection.AsyncBuddyAddedEvent -= this.SS_OnBuddyAdded;
            this.serverConnection.AsyncBuddyListContentEvent -= this.SS_OnBuddyListContent;
            this.serverConnection.AsyncBuddyPresencePartialUpdateEvent -= this.SS_OnBuddyPresenceUpdated;
            this.serverConnection.AsyncBuddyRemovedEvent -= this.SS_OnBuddyRemoved;

            this.serverConnection.AsyncIgnoreListContentEvent -= this.SS_OnIgnoreListContent;
            this.serverConnection.AsyncIgnoreAddedEvent -= this.SS_OnIgnoreAdded;
            this.serverConnection.AsyncIgnoreRemovedEvent -= this.SS_OnIgnoreRemoved;

            this.serverConnection.LobbyPlayerListEvent += this.SS_OnPlayersUpdated;

            this.serverConnection.AsyncBuddyAddedEvent += this.SS_OnBuddyAdded;
            this.serverConnection.AsyncBuddyListContentEvent += this.SS_OnBuddyListContent;
            this.serverConnection.AsyncBuddyPresencePartialUpdateEvent += this.SS_OnBuddyPresenceUpdated;
            this.serverConnection.AsyncBuddyRemovedEvent += this.SS_OnBuddyRemoved;

            this.serverConnection.AsyncIgnoreListContentEvent += this.SS_OnIgnoreListContent;
            this.serverConnection.AsyncIgnoreAddedEvent += this.SS_OnIgnoreAdded;
            this.serverConnection.AsyncIgnoreRemovedEvent += this.SS_OnIgnoreRemoved;

            // These come after the subscriptions so the buddy and ignore list replies have a
            // handler waiting for them.
            this.RefreshBuddies();
            this.RefreshIgnores();
        }

        private void StopListeningToServer() {
            Kilogger.Info("PLAYERS SERVICE :: STOP LISTENING TO SERVER");
            this.serverConnection.LobbyPlayerListEvent -= this.SS_OnPlayersUpdated;

            this.serverConnection.AsyncBuddyAddedEvent -= this.SS_OnBuddyAdded;
            this.serverConnection.AsyncBuddyListContentEvent -= this.SS_OnBuddyListContent;
            this.serverConnection.AsyncBuddyPresencePartialUpdateEvent -= this.SS_OnBuddyPresenceUpdated;
            this.serverConnection.AsyncBuddyRemovedEvent -= this.SS_OnBuddyRemoved;

            this.serverConnection.AsyncIgnoreListContentEvent -= this.SS_OnIgnoreListContent;
            this.serverConnection.AsyncIgnoreAddedEvent -= this.SS_OnIgnoreAdded;
            this.serverConnection.AsyncIgnoreRemovedEvent -= this.SS_OnIgnoreRemoved;
        }

        #region Player
        /// <summary>
        /// Server player list handler; it reaches subscribers through OnPlayersUpdated.
        /// </summary>
        private void SS_OnPlayersUpdated(List<SmallPlayer> smallPlayers) {
            Kilogger.Debug("PLAYERS SERVICE :: ON PLAYERS UPDATED");

            // Resets players to a fresh list of the mock players on every update; the server
            // players are then merged on top.
            if (this.data.IsMocked) {
                players = new LobbyPlayerList(this.mockupPlayers);
            }

            LobbyPlayerList updatedPlayers = new LobbyPlayerList();

            foreach (SmallPlayer smallPlayer in smallPlayers) {
                updatedPlayers.Add(new LobbyPlayer(smallPlayer));
            }

            // The server list is the full set of players present, unlike the partial buddy and
            // ignore lists merged with performRemove false.
            players.MergeLobbyPlayerList(updatedPlayers, performRemove : true);
            // Passes the server list, not the merged one, so only the players this update names
            // reach SetPlayersOnline.
            players.SetPlayersOnline(updatedPlayers);

            if (this.OnPlayersUpdated != null)
                this.OnPlayersUpdated(players);
        }
        #endregion

        #region Buddies
        /// <summary>
        /// The reply arrives asynchronously in SS_OnBuddyListContent, so this method does not
        /// change players itself.
        /// </summary>
        public void RefreshBuddies() {
            Kilogger.Debug("PLAYERS SERVICE :: REFRESH BUDDIES");
            this.serverConnection.AsyncBuddyListRequest();
        }
        private void SS_OnBuddyListContent(AsyncBuddyListContentRequest buddyListContentRequest) {
            Kilogger.Debug("PLAYERS SERVICE :: BUDDY LIST UPDATED");

            LobbyPlayerList updatedBuddies = new LobbyPlayerList();

            foreach (Player player in buddyListContentRequest.buddies.player) {
                updatedBuddies.Add(new LobbyPlayer(player));
            }

            // Merging without removal keeps lobby players who are not buddies.
            players.MergeLobbyPlayerList(updatedBuddies, performRemove : false);
            players.SetBuddies(updatedBuddies);

            if (this.OnBuddiesUpdated != null)
                this.OnBuddiesUpdated(players);
        }

        public void AddBuddy(int buddyId) {
            Kilogger.Debug("PLAYERS SERVICE :: ADD BUDDY");
            this.serverConnection.AddBuddy(buddyId);
            AnalyticsService analyticsService = Services.Instance.GetService<AnalyticsService>();
            // The local list changes only when the server confirms the add, so the count is
            // predicted as current buddies plus one; with 4 buddies it sends 5.
            analyticsService.SendEvent(new Analytics.FriendManagement() { action = Analytics.BuddyAction.add, friendUserId = buddyId, friendCount = players.Where(p => p.IsBuddy).Count() + 1 });

        }

        private void SS_OnBuddyAdded(AsyncBuddyAddedRequest buddyAddedRequest) {
            Kilogger.Debug("PLAYERS SERVICE :: ON BUDDY ADDED");
            LobbyPlayer buddy = new LobbyPlayer(buddyAddedRequest.added_buddy);
            // Subscribers get the instance returned by players.AddBuddy, not the one built from
            // the request.
            buddy = players.AddBuddy(buddy);

            if (this.OnBuddyAdded != null) {
                this.OnBuddyAdded(buddy);
            }
        }

        public void RemoveBuddy(int buddyId) {
            Kilogger.Debug("PLAYERS SERVICE :: REMOVE BUDDY");
             this.serverConnection.RemoveBuddy(buddyId);
            AnalyticsService analyticsService = Services.Instance.GetService<AnalyticsService>();
            // Predicted as current buddies minus one, before the server confirms; with 4 buddies
            // it sends 3.
            analyticsService.SendEvent(new Analytics.FriendManagement() { action = Analytics.BuddyAction.remove, friendUserId = buddyId, friendCount = players.Where(p => p.IsBuddy).Count() - 1 });
        }

        private void SS_OnBuddyRemoved(AsyncBuddyRemovedRequest buddyRemovedRequest) {
            Kilogger.Debug("PLAYERS SERVICE :: ON BUDDY REMOVED");

            // Looks up the entry by player_id alone.
            players.RemoveBuddy(buddyRemovedRequest.removed_buddy.player_id);

            if (this.OnBuddyRemoved != null) {
                this.OnBuddyRemoved(buddyRemovedRequest.removed_buddy.player_id);
            }
        }


        #endregion

        #region Ignores
        /// <summary>
        /// The reply arrives in SS_OnIgnoreListContent.
        /// </summary>
        public void RefreshIgnores() {
            Kilogger.Debug("PLAYERS SERVICE :: REFRESH IGNORE");
            this.serverConnection.AsyncIgnoreListRequest();
        }
        private void SS_OnIgnoreListContent(AsyncIgnoreListContentRequest ignoreListContentRequest) {
            Kilogger.Debug("PLAYERS SERVICE :: IGNORE LIST UPDATED");

            LobbyPlayerList updatedIgnoreList = new LobbyPlayerList();

            foreach (Player player in ignoreListContentRequest.ignores.player) {
                updatedIgnoreList.Add(new LobbyPlayer(player));
            }

            // Merged without removal, as for buddies, so players not on the ignore list stay in
            // players.
            players.MergeLobbyPlayerList(updatedIgnoreList, performRemove : false);
            players.SetIgnores(updatedIgnoreList);

            if (this.OnIgnoreListUpdated != null)
                this.OnIgnoreListUpdated(players);
        }

        public void AddIgnore(int ignoreId) {
            Kilogger.Debug("PLAYERS SERVICE :: ADD IGNORE");
            this.serverConnection.AddToIgnore(ignoreId);

            AnalyticsService analyticsService = Services.Instance.GetService<AnalyticsService>();
            // The count sent here is the current buddy count, unchanged by the ignore.
            analyticsService.SendEvent(new Analytics.FriendManagement() { action = Analytics.BuddyAction.ignore, friendUserId = ignoreId, friendCount = players.Where(p => p.IsBuddy).Count() });
        }

        private void SS_OnIgnoreAdded(AsyncIgnoreAddedRequest ignoreAddedRequest) {
            Kilogger.Debug("PLAYERS SERVICE :: ON IGNORE ADDED");
            LobbyPlayer ignore = new LobbyPlayer(ignoreAddedRequest.added_ignore);
            // As with buddies, subscribers receive the instance returned by players.AddIgnore.
            ignore = players.AddIgnore(ignore);

            if (this.OnIgnoreAdded != null) {
                this.OnIgnoreAdded(ignore);
            }
        }

        /// <summary>
        /// Unlike AddIgnore, no analytics event is sent.
        /// </summary>
        public void RemoveIgnore(int ignoreId) {
            Kilogger.Debug("PLAYERS SERVICE :: REMOVE IGNORE");
            this.serverConnection.RemoveFromIgnore(ignoreId);
        }

        private void SS_OnIgnoreRemoved(AsyncIgnoreRemovedRequest ignoreRemovedRequest) {
            Kilogger.Debug("PLAYERS SERVICE :: ON IGNORE REMOVED");

            players.RemoveIgnore(ignoreRemovedRequest.removed_ignore.player_id);

            if (this.OnIgnoreRemoved != null) {
                this.OnIgnoreRemoved(ignoreRemovedRequest.removed_ignore.player_id);
            }
        }
        #endregion



        private void SS_OnPlayerPresenceUpdated(PlayerPresenceUpdateRequest playerPresenseUpdateRequest) {
            Kilogger.Debug("PLAYERS SERVICE :: PLAYER PRESENCE UPDATED");
        }

        /// <summary>
        /// Only logs, so buddy presence updates leave players unchanged.
        /// </summary>
        private void SS_OnBuddyPresenceUpdated(AsyncBuddyPresencePartialUpdateRequest buddyPresenceUpdateRequest) {
            Kilogger.Debug("PLAYERS SERVICE :: ON BUDDY PRESENCE UPDATED");
        }

        /// <summary>
        /// Runs once from DoInit, adding data.PlayersToAdd mock players; with 0 or less the list
        /// stays empty.
        /// </summary>
        private void CreateMockupPlayers() {
            for (int i = 0; i < data.PlayersToAdd; i++) {
                mockupPlayers.Add(MockupPlayer());
            }
        }

        /// <summary>
        /// Unity's integer Random.Range excludes its upper bound, so nb_games falls in 0 to 9998,
        /// rank 1 to 9998, rank_score 0 to 99998 and karma 0 to 4.
        /// </summary>
        protected LobbyPlayer MockupPlayer() {
            return new LobbyPlayer(new SmallPlayer() {
                name = RandomName(),
                nb_games = UnityEngine.Random.Range(0, 9999),
                rank = UnityEngine.Random.Range(1, 9999),
                rank_score = UnityEngine.Random.Range(0, 99999),
                karma = UnityEngine.Random.Range(0, 5)
            });
        }

        /// <summary>
        /// Builds a name from one to three blocks, with a separator between blocks but none after
        /// the last, then adds a number half the time; with two blocks, "Mega", "_" and "Julie"
        /// plus 42 give "Mega_Julie42".
        /// </summary>
        public static string RandomName() {
            string[] names = new string[] { "Dark", "Angel", 
                "Killer", "Lover", "Ultra", "Mega", 
                "Tiny", "Small", "Robert", "James", 
                "Lucas", "Bastien", "Henri",
                "Nicolas", "Julie", "Sophie", 
                "Jeanne", "Kevin", "Charles", 
                "666", "69", "1234", "123" };
            // The empty entry joins two blocks with nothing between them.
            string[] separators = new string[] { "", "_", "-", "." };

            // An upper bound of 4 is exclusive for integers, so 1, 2 or 3 blocks.
            int nbNamesBlocks = UnityEngine.Random.Range(1, 4);
            string generatedName = string.Empty;
            for (int i = 0; i < nbNamesBlocks; i++) {
                generatedName += names[UnityEngine.Random.Range(0, names.Length)];

                if (i < nbNamesBlocks - 1) {
                    generatedName += separators[UnityEngine.Random.Range(0, separators.Length)];
                }
            }

            if (UnityEngine.Random.value < 0.5f) {
                // The bound is exclusive, so the suffix runs from 2 to 98.
                generatedName += UnityEngine.Random.Range(2, 99);
            }

            return generatedName;
        }
    }
}
