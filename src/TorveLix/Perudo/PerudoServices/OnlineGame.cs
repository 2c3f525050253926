/*
 * Tracks one online Perudo match on the client as a local state machine (AppGameState) running
 * from CREATING through PREGAME, SETUP and READY to RUNNING, driven by server status reports,
 * presence reports and turn notifications. Status reports enter through UpdateStatus, which routes
 * them by local state either to the pregame handler or to the in-game handler. The pregame handler
 * rebuilds players and invitations, and when the server reports ready or running it moves through
 * SETUP into PrepareGame. The in-game handler merges new state data, presence, turns and clocks.
 * The players list, the shared gameState and the local state are mutated by all of these paths,
 * and results reach listeners through C# events. The expected order is an Init call while
 * CREATING, then SetPregame before pregame reports are accepted, and SetInSetup before
 * PrepareGame, which creates the gameState that the in-game methods use.
 */
using System;
using System.Collections.Generic;
using TorveLix.Perudo.Commons;
using TorveLix.Perudo.Game;
using TorveLix.Perudo.PerudoServices.Analytics;
using com.zenmerix;
using com.zenmerix.async;

namespace TorveLix.Perudo.PerudoServices
{
    public class OnlineGame
    {
        public readonly long gameId;
        public readonly bool isGameOwner;
        /// <summary>
        /// Only consulted to warn when an invitational game arrives without invitation details.
        /// </summary>
        public readonly bool isInvitational;
        /// <summary>
        /// Matched against each player's globalId to find LocalPlayer, and against the server's
        /// w_w_w_id to flag the local player when players are created.
        /// </summary>
        private readonly int localPlayerGlobalId;

        public readonly MatchLaunchMethod launchMethod;
        /// <summary>
        /// Rebuilt wholesale by UpdatePlayersPregame and merged in place by
        /// UpdatePlayersFromGameState; order matters because GenerateGameSettings assigns colors by
        /// position.
        /// </summary>
        public List<OnlineGamePlayer> players = new List<OnlineGamePlayer>();
        /// <summary>
        /// Set from the game details or status report and read for the first player, the player
        /// count and the default turn timeout.
        /// </summary>
        public GameConfiguration gameConfiguration;
        /// <summary>
        /// Created in PrepareGame, either freshly generated or deserialized; the in-game methods
        /// dereference it, so they rely on PrepareGame having run.
        /// </summary>
        public OnlineGameState gameState;
        /// <summary>
        /// Set by SetDisconnected and cleared by the next in-game status report, which passes it to
        /// gameState.Update and then raises OnReconnected.
        /// </summary>
        private bool wasDisconnected;

        public OnlineGame(long gameId, bool isGameOwner, bool isInvitational, int localPlayerGlobalId, MatchLaunchMethod matchLaunchMethod)
        {
            this.gameId = gameId;
            this.isGameOwner = isGameOwner;
            this.isInvitational = isInvitational;
            // Every game starts in CREATING; both Init methods and UpdateStatus base their
            // behaviour on this value.
            AppGameState = AppGameState.CREATING;
            this.localPlayerGlobalId = localPlayerGlobalId;

            launchMethod = matchLaunchMethod;
        }

        public OnlineGamePlayer LocalPlayer
        {
            get
            {
                // Yields null when no player in the list carries the local global id.
                return players.Find((OnlineGamePlayer p) => p.globalId == localPlayerGlobalId);
            }
        }

        /// <summary>
        /// Unity Application Game State (from enum AppGameState)
        /// </summary>
        public AppGameState AppGameState { get; private set; }

        /// <summary>
        /// When we exit the room or disconnect we set a gameserver flag on this player game, we need to know if it's ok
        /// to see the outcome of this game since this only apply to ended game
        /// </summary>
        public bool LocalPlayerHasToSeeOutCome { get; private set; }

        public OnlineGamePlayer this[int localId]
        {
            get
            {
                // Keyed by localId, not globalId; returns null when no player matches.
                return players.Find((OnlineGamePlayer p) => p.localId == localId);
            }
        }

        /// <summary>
        /// First Creation of a game
        /// </summary>
        public void InitFromGameDetails(GameDetails gameDetails)
        {
            // Keeps a second call from overwriting configuration and players once SetPregame or a
            // later transition has run.
            if (AppGameState != AppGameState.CREATING)
            {
                Kilogger.Warn("PERUDO GAME :: THE GAME WAS ALREADY CREATED, CANNOT INIT IT ANYMORE");
                return;
            }
            
            // Game Configuration doesn't change throughout the game
            gameConfiguration = gameDetails.configuration;
            
            // Update Players, every presence id is unknown at this point
            UpdatePlayersPregame(gameDetails.players, gameDetails.user_data);
        }

        /// <summary>
        /// Once we exit the Game and get Back Online Game Room, we need to InitFromStatus
        /// </summary>
        public void InitFromGameStatus(StatusReport statusReport)
        {
            if (AppGameState != AppGameState.CREATING)
            {
                Kilogger.Warn("PERUDO GAME :: THE GAME WAS ALREADY CREATED, CANNOT INIT IT ANYMORE");
            }
            
            // Game Configuration doesn't change throughout the game
            gameConfiguration = statusReport.configuration;

            // Update Players, we may or may not have presence at this point we check it by calling this function
            UpdatePlayersPregame(statusReport.players, statusReport.user_data);

            // Get player's clock
            CheckClocksFromStatusReport(statusReport);
        }

        /// <summary>
        /// Gets the Player's Graphic Datas (Color/VariationIndex) from the Server DataStructure
        /// </summary>
        private PerudoPlayerPregameData GetPerudoPregameData(Player player, List<PlayerPregameData> pregameDatas)
        {
            // A missing list and a missing entry both yield null, so the player is created without
            // pregame data instead of the call failing.
            if (pregameDatas == null)
            {
                Kilogger.Warn("PERUDO GAME :: THERE IS NO PREGAME DATAS");
                return null;
            }

            // Pregame entries are matched on the server player id, not on the global id.
            PlayerPregameData pregameData = pregameDatas.Find((PlayerPregameData pgd) => pgd.player_id == player.id);
            if (pregameData == null)
            {
                Kilogger.Warn("PERUDO GAME :: THE USER " + player.name + " HAS NO PREGAME DATA YET");
                return null;
            }
            return PerudoPlayerPregameData.FromBytes(pregameData.data);
        }

        /// <summary>
        /// Creates new PerudoPlayer from parameters
        /// </summary>
        private OnlineGamePlayer CreatePerudoPlayer(Player player, PerudoPlayerPregameData graphicData)
        {
            // The local flag is true only for the player whose w_w_w_id equals the local global
            // id.
            return new OnlineGamePlayer(player, player.w_w_w_id == localPlayerGlobalId, graphicData);
        }

        #region ONLINE BASIC FUNCTIONS

        /// <summary>
        /// The Game Status was updated from Room Service Update, call it from Multiplayer Manager
        /// </summary>
        public void UpdateStatus(StatusReport statusReport)
        {
            Kilogger.Info("PERUDO GAME :: GAME STATUS WAS UPDATED");

            // CREATING drops the report with an error, SETUP drops it with a log, PREGAME goes to
            // the pregame handler, and READY or RUNNING go to the in-game handler; any other value
            // falls through without action.
            switch (AppGameState)
            {
                //
                // in-pregame update
                //
                case AppGameState.CREATING:
                    Kilogger.Error("PERUDO GAME :: THE GAME IS STILL NOT CREATED LOCALY AND CANNOT RECEIVE UPDATES");
                    break;
                case AppGameState.PREGAME:
                    Pregame_UpdateGame(statusReport);
                    break;
                case AppGameState.SETUP:
                    Kilogger.Info("PERUDO GAME :: THE GAME IS ALREADY IN SETUP, DROPPING LAST STATUS REPORT");
                    break;

                //
                // in-game update
                //
                case AppGameState.READY:
                case AppGameState.RUNNING:
                    Ingame_UpdateGame(statusReport);
                    break;
            }
        }

        /// <summary>
        /// The Game Presence was updated from Presence Report, call it from PresenceService
        /// </summary>
        public void UpdatePlayersPresence(List<int> inGame, List<int> present, List<int> absent)
        {
            // Checks run in the order present, in game, absent, so for an id listed more than once
            // the last matching list wins; e.g. an id in both present and absent ends
            // disconnected. Ids in no list keep their previous presence.
            foreach (OnlineGamePlayer player in players)
            {
                // Being in the app without being in the game is recorded as absent here, as
                // distinct from disconnected.
                if (present.Contains(player.localId))
                {
                    Kilogger.Warn("PERUDO GAME :: PLAYER " + player.localId + " IS IN APP BUT NOT IN GAME");
                    player.Presence = PlayerPresence.absent;
                }
                if (inGame.Contains(player.localId))
                {
                    Kilogger.Warn("PERUDO GAME :: PLAYER " + player.localId + " IS PRESENT");
                    player.Presence = PlayerPresence.present;
                }
                if (absent.Contains(player.localId))
                {
                    Kilogger.Warn("PERUDO GAME :: PLAYER " + player.localId + " IS ABSENT");
                    player.Presence = PlayerPresence.disconnected;
                }
            }
        }
        #endregion

        #region ONLINE PREGAME FUNCTIONS

        /// <summary>
        /// Raised once per player on every rebuild of the list, so handlers see existing players
        /// again, not only newcomers.
        /// </summary>
        public event Action<OnlineGamePlayer> Pregame_OnPlayerAdded;
        /// <summary>
        /// Receives the player object captured before the list was rebuilt, or null if that global
        /// id was not in the list.
        /// </summary>
        public event Action<OnlineGamePlayer> Pregame_OnPlayerRemoved;
        /// <summary>
        /// Raised only the first time a player's invite answer is recorded.
        /// </summary>
        public event Action<OnlineGamePlayer> Pregame_OnInviteAnswered;

        /// <summary>
        /// The Game is now in PreGame Status
        /// </summary>
        public void SetPregame()
        {
            Kilogger.Info("PERUDO GAME :: GAME IS IN PREGAME STATUS");
            // Needed before pregame status reports are accepted, since UpdateStatus drops them
            // while CREATING.
            AppGameState = AppGameState.PREGAME;
        }

        /// <summary>
        /// Handle Game Status update when it is in PreGame Status Update
        /// </summary>
        public void Pregame_UpdateGame(StatusReport statusReport)
        {
            Kilogger.Info("PERUDO GAME :: GAME WAS UPDATED IN PREGAME");
            // Terminal statuses abort, pre-start statuses refresh players and invitations, and
            // ready or running move the game through SETUP into PrepareGame; firstcontribution and
            // any unlisted status change nothing.
            switch (statusReport.status)
            {
                case GameStatus.aborted:
                case GameStatus.cancelled:
                case GameStatus.finished:
                case GameStatus.forfeited:
                    Kilogger.Fatal("PERUDO GAME :: THE GAME WAS ABORTED OR IS FINISHED, WE SHOULDNT HAVE TO UPDATE IT IN GAME ROOM");
                    // Passes false as the manualAbort flag to OnGameAborted listeners.
                    SetGameAborted(false);
                    break;

                case GameStatus.firstcontribution:
                    Kilogger.Fatal("PERUDO GAME :: THE GAME IS IN FIRST USER DATA ROUND BUT WE DO NOT USE THIS");
                    break;

                case GameStatus.pending:
                case GameStatus.InvitationPending:
                case GameStatus.preparing:
                    Kilogger.Info("PERUDO GAME :: THE GAME IS STILL NOT STARTED, WE NEED TO UPDATE PLAYER INFOS");
                    UpdatePlayersPregame(statusReport.players, statusReport.user_data);
                    UpdateInvitationStatuses(statusReport.invitation);
                    break;

                case GameStatus.ready:
                case GameStatus.running:
                    Kilogger.Info("PERUDO GAME :: THE GAME WAS STARTED, WE NEED TO UPDATE AND START IT");
                    // SetInSetup must come first, because PrepareGame refuses to run in any state
                    // other than SETUP.
                    SetInSetup();
                    PrepareGame(statusReport);
                    break;
            }
        }

        /// <summary>
        /// Generates Perudo Player from Data Structure
        /// </summary>
        public void UpdatePlayersPregame(List<Player> players, List<PlayerPregameData> pregameDatas)
        {
            // The list is cleared and rebuilt from the server's list, so players missing from it
            // disappear and every remaining player gets a new object.
            this.players.Clear();
            foreach (Player player in players)
            {
                OnlineGamePlayer newPlayer = CreatePerudoPlayer(player, GetPerudoPregameData(player, pregameDatas));
                this.players.Add(newPlayer);
                if (Pregame_OnPlayerAdded != null)
                {
                    Pregame_OnPlayerAdded(newPlayer);
                }
            }
        }

        /// <summary>
        /// A new player was added to the Room
        /// </summary>
        public void AddPlayer(GameDetails gameDetails, int wwwId)
        {
            Kilogger.Info("PERUDO GAME :: A NEW PLAYER WAS ADDED TO ROOM");
            // Compares enum values, so any state declared after PREGAME is rejected.
            if (AppGameState > AppGameState.PREGAME)
            {
                Kilogger.Warn("PERUDO GAME :: THE GAME IS NOT IN PREGAME, CANNOT USE THIS INFO");
                return;
            }

            // Check that wwwId matches the players id
            Player player = gameDetails.players.Find((Player p) => p.w_w_w_id == wwwId);
            if (player == null)
            {
                Kilogger.Warn("PERUDO GAME :: CANNOT ADD " + wwwId + " AS PLAYER WAS NOT FOUND IN GAME");
                return;
            }

            // Check that the player is not already in game
            if (this[player.id] != null)
            {
                Kilogger.Warn("PERUDO GAME :: DUPLICATE ADD OF " + wwwId + ", DROPPING INTEL");
                return;
            }

            // Update Players if pregamedatas was passed
            UpdatePlayersPregame(gameDetails.players, gameDetails.user_data);
        }


        /// <summary>
        /// A player was removed from the Room
        /// </summary>
        public void RemovePlayer(GameDetails gameDetails, int wwwId)
        {
            Kilogger.Info("PERUDO GAME :: REMOVE PLAYER");
            if (AppGameState > AppGameState.PREGAME)
            {
                Kilogger.Warn("PERUDO GAME :: THE GAME IS NOT IN PREGAME, CANNOT USE THIS INFO");
            }
            // Captured before the rebuild, because afterwards the leaving player is no longer in
            // the list.
            OnlineGamePlayer leavingPlayer = players.Find((OnlineGamePlayer p) => p.globalId == wwwId);
            UpdatePlayersPregame(gameDetails.players, gameDetails.user_data);
            if (Pregame_OnPlayerRemoved != null) Pregame_OnPlayerRemoved(leavingPlayer);
        }

        /// <summary>
        /// Set Player Pregame Data (Graphical) to Player from Serverside Intel
        /// </summary>
        public void SetPlayerPregameData(PerudoPlayerPregameData playerData)
        {
            // Matches by globalId and updates the existing object in place, without rebuilding the
            // list or raising events.
            OnlineGamePlayer player = players.Find((OnlineGamePlayer p) => p.globalId == playerData.playerGlobalId);
            if (player != null)
            {
                player.UpdatePregameData(playerData);
            }
            else
            {
                Kilogger.Warn("PERUDO GAME :: CANNOT UPDATE PLAYER DATA OF UNKNOWN PLAYER");
            }
        }

        /// <summary>
        /// Updates the statuses of players that choose (or not) to accept to play the game
        /// </summary>
        public void UpdateInvitationStatuses(InvitationDetails invitationDetails)
        {
            Kilogger.Info("PERUDO GAME :: UPDATE INVITATION STATUS");
            // Without details there is nothing to apply; the warning is logged only when the game
            // was created as invitational.
            if (invitationDetails == null)
            {
                if (isInvitational)
                {
                    Kilogger.Warn("PERUDO GAME :: GAME IS INVITATIONAL BUT WE HAVE NO INTEL ON INVITE STATUS");
                }
                return;
            }

            foreach (InvitationDetails.Confirmation c in invitationDetails.confirmation)
            {
                // Confirmations carry the server player id, which is looked up through the
                // local-id indexer.
                OnlineGamePlayer player = this[c.player_id];
                if (player == null)
                {
                    Kilogger.Warn("PERUDO GAME :: RECEIVED AN INVITE CONFIRMATION FOR AN UNKOWN PLAYER");
                    continue;
                }

                // The first answer received is stored and announced. Later confirmations never
                // overwrite it, and a differing one only produces a warning.
                if (!player.inviteAnswer.HasValue)
                {
                    Kilogger.Info("PERUDO GAME :: INVITE STATUS CHANGED FOR USER " + player.Name);
                    player.inviteAnswer = c.accepted;
                    if (Pregame_OnInviteAnswered != null)
                        Pregame_OnInviteAnswered(player);
                }
                else
                {
                    if (player.inviteAnswer.Value != c.accepted)
                    {
                        Kilogger.Warn("PERUDO GAME :: RECEIVED AN INVITE CONFIRMATION DIFFERENT THAN THE ONE WE ALREADY HAD, WTF ?");
                    }
                    Kilogger.Debug("PERUDO GAME :: INVITE STAUS DIDNT CHANGED FOR USER " + player.Name + ", " + player.inviteAnswer.Value);
                }
            }
        }
        #endregion

        #region ONLINE PREGAME -> READY FUNCTIONS

        /// <summary>
        /// Raised at the end of PrepareGame, after the state has become READY.
        /// </summary>
        public event Action Pregame_OnGameReady;

        /// <summary>
        /// Game has been started by the server, we need to get ready to play remotely
        /// </summary>
        public void SetInSetup()
        {
            Kilogger.Info("PERUDO GAME :: GAME IS NOW IN SETUP");
            AppGameState = AppGameState.SETUP;
        }

        /// <summary>
        /// Call from Multiplayer manager after SetInSetup to create the PerudoShot
        /// </summary>
        public void PrepareGame(StatusReport statusReport)
        {
            Kilogger.Info("PERUDO GAME :: PREPARE GAME AND SET IT READY");

            // Only SETUP is accepted, which stops the game from being prepared twice or out of
            // order.
            if (AppGameState != AppGameState.SETUP)
            {
                Kilogger.Warn("PERUDO GAME :: CANNOT PREPARE A GAME THAT IS NOT IN SETUP");
                return;
            }

            // Update Players
            if (statusReport.user_data != null && statusReport.user_data.Count > 0)
            {
                // When the report carries user data, players and invitations are refreshed and a
                // fresh initial state is built from them.
                Kilogger.Info("PERUDO GAME :: UPDATE PLAYERS FROM PREGAME DATA, IT IS BEFORE FIRST TURN PBBLY, GENERATING INITIAL GAME STATE");
                UpdatePlayersPregame(statusReport.players, statusReport.user_data);
                UpdateInvitationStatuses(statusReport.invitation);

                // Runs after the rebuild because it reads the players list to build per-player
                // entries.
                GenerateInitialGameState();
            }
            else if (statusReport.data != null)
            {
                Kilogger.Info("PERUDO GAME :: UPDATE PLAYERS FROM GAME DATA, IT IS AFTER FIRST TURN PBBLY, GETTING INITIAL GAME STATE");
                // Without user data, the serialized state is used: it is deserialized, players are
                // reconciled with its stored pregame data, and its stored events are pushed to its
                // queue.
                gameState = OnlineGameState.FromBytes(statusReport.data);
                UpdatePlayersFromGameState(statusReport.players, gameState.PregameDatas);
                gameState.PushAllEventsToQueue();
            }
            else
            {
                Kilogger.Fatal("PERUDO GAME :: THERE IS NO USER DATA AND NO GAME DATA, CANNOT UPDATE PLAYERS");
            }

            
            // Left unchanged when the server sends no list; otherwise set to whether the local
            // player's id appears in it.
            if (statusReport.outcome_not_seen != null)
            {
                LocalPlayerHasToSeeOutCome = statusReport.outcome_not_seen.Contains(LocalPlayer.localId);
            }
            
                
            // Runs after either branch, so the state knows the local player before presence, turn
            // and clocks are applied.
            gameState.InitializeGameData(LocalPlayer.localId);

            CheckPlayersPresenceFromStatusReport(statusReport);

            CheckPlayerTurnFromStatusReport(statusReport);

            CheckClocksFromStatusReport(statusReport);
            
            // READY is set only after presence, turn and clocks are applied, so the ready event
            // sees a complete state.
            AppGameState = AppGameState.READY;
            
            if (Pregame_OnGameReady != null)
            {
                Pregame_OnGameReady();
            }
        }

        /// <summary>
        /// Merges the server player list into the current list instead of rebuilding it. New
        /// players are created, existing ones get refreshed pregame data, and players missing from
        /// the server list are removed. Pregame data is matched on global id and may be null.
        /// </summary>
        public void UpdatePlayersFromGameState(List<Player> players, List<PerudoPlayerPregameData> pregameDatas)
        {
            foreach (Player player in players)
            {
                // Existing players are found by server player id through the local-id indexer,
                // while the removal pass below matches on global id.
                OnlineGamePlayer existingPlayer = this[player.id];
                if (existingPlayer == null)
                {
                    OnlineGamePlayer newPlayer = CreatePerudoPlayer(player, pregameDatas.Find((PerudoPlayerPregameData p) => p.playerGlobalId == player.w_w_w_id));
                    this.players.Add(newPlayer);
                }
                else
                {
                    existingPlayer.UpdatePregameData(pregameDatas.Find((PerudoPlayerPregameData p) => p.playerGlobalId == player.w_w_w_id));
                }
            }

            // Removals are collected first because removing from a List while enumerating it
            // throws.
            List<OnlineGamePlayer> playersToRemove = new List<OnlineGamePlayer>();
            foreach (OnlineGamePlayer perudoPlayer in this.players)
            {
                Player matchingPlayer = players.Find((Player p) => p.w_w_w_id == perudoPlayer.globalId);
                if (matchingPlayer == null)
                {
                    playersToRemove.Add(perudoPlayer);
                }
            }

            foreach (OnlineGamePlayer p in playersToRemove)
            {
                this.players.Remove(p);
            }
        }

        #endregion

        #region ONLINE READY -> RUNNING FUNCTIONS

        private void GenerateInitialGameState()
        {
            Kilogger.Info("ONLINE GAME :: GENERATE INITIAL GAME STATE");
            // Every player starts with RulesEngine.MAX_DICE_COUNT dice and zeroed counters. Both
            // lists follow the players list order, so three players give three index-aligned
            // entries in each list.
            List<PlayerGameData> gameDatasList = new List<PlayerGameData>();
            List<PerudoPlayerPregameData> graphicDatasList = new List<PerudoPlayerPregameData>();

            foreach (OnlineGamePlayer player in players)
            {
                gameDatasList.Add(new PlayerGameData()
                {
                    id = player.localId,
                    diceCount = RulesEngine.MAX_DICE_COUNT,
                    hasBeenPalafico = false,
                    isPalafico = false,
                    successfulDudos = 0,
                    successfulCalzas = 0
                });
                graphicDatasList.Add(player.PregameData);
            }

            // The first player comes from the game configuration, not from any player data.
            gameState = new OnlineGameState(new BaseOnlineGameData()
            {
                firstPlayerId = gameConfiguration.first_player,
                players = gameDatasList,
                pregameDatas = graphicDatasList
            });
        }

        /// <summary>
        /// Game is now running
        /// </summary>
        public void SetRunning()
        {
            // Only changes the state; no event is raised.
            AppGameState = AppGameState.RUNNING;
        }

        /// <summary>
        /// In running state, Process passed events through rules enginge constantly in background
        /// </summary>
        public void ProcessPassedEvents(RulesEngine rulesEngine)
        {
            Kilogger.Info("ONLINE GAME :: PROCESS PASSED EVENTS");
            // Delegates entirely to the shared game state with the given rules engine.
            gameState.BackgroundProcessEvents(rulesEngine);
        }

        /// <summary>
        /// Used to Generate GameSettings sa server so that we tell the Unity Client what to expect while starting a local game
        /// </summary>
        public GameSettings GenerateGameSettings(PerudoColors colors)
        {
            List<PlayerGraphicData> playerGraphicDatas = new List<PlayerGraphicData>();
            // Colors are assigned by position in the players list, so the first player gets
            // colors[0]. Dice counts are read from the game state by local id, so PrepareGame must
            // have run.
            int index = 0;
            foreach (OnlineGamePlayer player in players)
            {
                playerGraphicDatas.Add(player.GenerateGraphicData(gameState.GameData[player.localId].diceCount, colors[index]));
                index++;
            }

            // numberOfPlayers comes from the configured maximum, not from the number of players in
            // the list; difficulty and environment are fixed values.
            return new GameSettings
            {
                AIDifficulty = PerudoDifficulty.Hard,
                environment = PerudoEnvironmentType.Tavern,
                firstPlayerIndex = gameConfiguration.first_player,
                gameMode = GameMode.Online,
                numberOfPlayers = gameConfiguration.max_players,
                playerGraphicDatas = playerGraphicDatas
            };
        }
        #endregion


        #region ONLINE RUNNING FUNCTIONS

        /// <summary>
        /// Disconnect and reconnect are paired through wasDisconnected: SetDisconnected raises the
        /// first, and the next in-game status report raises the second.
        /// </summary>
        public event Action OnDisconnected;
        public event Action OnReconnected;
        /// <summary>
        /// The flag is true only when SetGameAborted is called with true; the status-driven aborts
        /// here pass false.
        /// </summary>
        public event Action<bool> OnGameAborted;
        public event Action OnGameForfeited;
        /// <summary>
        /// Forfeit and timeout events are split by player: local ones raise the parameterless
        /// events, and others raise the ones carrying the player id.
        /// </summary>
        public event Action<int> OnPlayerForfeited;
        public event Action OnGameTimeout;
        public event Action<int> OnPlayerTimeout;
        public event Action<List<PlayerRankingUpdate>> OnGameOver;

        /// <summary>
        /// Game Status Summary DataStructure
        /// </summary>
        private void Ingame_UpdateGame(StatusReport statusReport)
        {
            // forfeited, cancelled, aborted, pending and preparing end processing here. finished
            // and ready first note an unseen outcome, running and firstcontribution go straight
            // on, and any other status also reaches the updates below.
            switch (statusReport.status)
            {
                //
                // Someone cancelled/Forfeited
                //
                case GameStatus.forfeited:
                case GameStatus.cancelled:
                    if (OnGameAborted != null)
                        OnGameAborted(false);
                    return;

                case GameStatus.finished: // Game is Over
                case GameStatus.ready:
                    // The flag is only ever raised here, never cleared.
                    if (statusReport.outcome_not_seen != null && statusReport.outcome_not_seen.Contains(LocalPlayer.localId))
                    {
                        LocalPlayerHasToSeeOutCome = true;
                    }
                    break;

                case GameStatus.aborted:
                    Kilogger.Fatal("TODO JE SAIS PAS DANS QUELS CAS C'EST DECLENCHÉ");
                    return;

                // Unraachable cases
                case GameStatus.pending:
                case GameStatus.preparing:
                    Kilogger.Fatal("PERUDO GAME :: THE GAME IS MARKED AS NOT STARTED BUT WE ARE ALREADY IN GAME SCENE");
                    return;

                // Normal gameStatus
                case GameStatus.running:
                case GameStatus.firstcontribution:
                    break;
            }

            // Update gamestate when we get one and have pregame datas
            if (statusReport.data != null)
            {
                // Passes the disconnect flag along, so gameState.Update knows this report follows
                // a disconnection.
                gameState.Update(statusReport.next_player_ids, OnlineGameState.FromBytes(statusReport.data), wasDisconnected);
            }

            // Check Forfeiters accepted by server
            CheckPlayersPresenceFromStatusReport(statusReport);

            // Check if it's our turn
            CheckPlayerTurnFromStatusReport(statusReport);

            CheckClocksFromStatusReport(statusReport);

            // Consumed once: the first in-game report after SetDisconnected clears the flag and
            // raises OnReconnected after state, presence, turn and clocks have been updated.
            if (wasDisconnected)
            {
                wasDisconnected = false;
                if(OnReconnected != null)
                {
                    OnReconnected();
                }
            }
        }

        /// <summary>
        /// Applies three server lists by local id: forfeiters and timed-out players get a status,
        /// and players who left are marked disconnected.
        /// </summary>
        private void CheckPlayersPresenceFromStatusReport(StatusReport statusReport)
        {
            foreach (int forfeiter in statusReport.forfeiters)
            {
                this[forfeiter].Status = PlayerStatus.forfeited;
            }
            foreach (int leftplayer in statusReport.left_players)
            {
                this[leftplayer].Presence = PlayerPresence.disconnected;
            }
            foreach (int replaced in statusReport.timed_out_players)
            {
                this[replaced].Status = PlayerStatus.timedout;
            }
        }

        private void CheckPlayerTurnFromStatusReport(StatusReport statusReport)
        {
            // Action is required when it is the local player's turn and nobody else is active
            // (active_player 0 or the local id); e.g. turn 2, local 2, active 3 sets nothing. When
            // another player's turn has the local player as active, the local client plays for
            // that turn's id.
            if (statusReport.turn_id == LocalPlayer.localId)
            {
                if ((statusReport.active_player != 0) && (statusReport.active_player != LocalPlayer.localId))
                {
                }
                else
                {
                    gameState.IsActionRequired = true;
                }
            }
            else
            {
                // Tell the game that we play for the absent player whose turn it is
                if (statusReport.active_player == LocalPlayer.localId)
                {
                    gameState.playForBot = statusReport.turn_id;
                }
            }
        }

        /// <summary>
        /// Copies each reported clock onto the player with that local id; players missing from the
        /// report keep their previous clock.
        /// </summary>
        private void CheckClocksFromStatusReport(StatusReport statusReport)
        {
            foreach (StatusReport.PlayerClock playerClock in statusReport.clock)
            {
                this[playerClock.player_id].Clock = playerClock.clock;
            }
        }

        public void SetActionRequired(List<int> next_player_ids, byte[] state, GameClock player_clock)
        {
            // Uses enum order to ignore the notification before READY; PrepareGame later reads the
            // turn from the status report through CheckPlayerTurnFromStatusReport.
            if (AppGameState < AppGameState.READY)
            {
                Kilogger.Info("PERUDO GAME :: RECEIVED AN ACTION REQUIRED BUT THE GAME IS STILL NOT READY, WAITING FOR PREPARATION FIRST");
                return;
            }

            // Tell the game It is our turn
            gameState.IsActionRequired = true;

            // Update game
            gameState.Update(next_player_ids, OnlineGameState.FromBytes(state), false);

            // Get Player's clock
            if (player_clock != null)
            {
                LocalPlayer.Clock = player_clock;
            }
            else
            {
                // Without a server clock, the local clock is armed with the configured timeout
                // times 1000 as both duration and remaining; e.g. a timeout of 30 gives 30000.
                LocalPlayer.Clock = new GameClock()
                {
                    duration = gameConfiguration.timeout * 1000,
                    armed = true,
                    paused = false,
                    remaining = gameConfiguration.timeout * 1000
                };
            }
        }

        /// <summary>
        /// Records which player the local client acts for, then merges the new state, passing false
        /// for the disconnect flag.
        /// </summary>
        public void SetBotAction(int offender_id, List<int> next_player_ids, byte[] state)
        {
            // Tell the game someonw asked for a bot
            gameState.playForBot = offender_id;

            // Update game
            gameState.Update(next_player_ids, OnlineGameState.FromBytes(state), false);
        }

        /// <summary>
        /// The pregame handler calls this with false; the value is forwarded unchanged to
        /// listeners.
        /// </summary>
        public void SetGameAborted(bool manualAbort)
        {
            Kilogger.Info("PERUDO GAME :: GAME WAS ABORTED");
            if (OnGameAborted != null)
            {
                OnGameAborted(manualAbort);
            }
        }

        /// <summary>
        /// Handles Forfeits and removals of players
        /// </summary>
        /// <param name="aborted"></param>
        /// <param name="playerId"></param>
        public void SetPlayerForfeited(bool aborted, int playerId)
        {
            // The aborted flag is only logged. For the local player only OnGameForfeited is
            // raised; for others, presence is set to disconnected before OnPlayerForfeited, so
            // listeners read the updated value.
            Kilogger.Info("PERUDO GAME :: PLAYER " + playerId + " HAS FORFEITED : " + aborted);
            // if user is local user forfeiting
            if (playerId == LocalPlayer.localId)
            {
                if (OnGameForfeited != null)
                {
                    OnGameForfeited();
                }
            }
            else
            {
                this[playerId].Presence = PlayerPresence.disconnected;

                if (OnPlayerForfeited != null)
                {
                    OnPlayerForfeited(playerId);
                }
            }
        }
        /// <summary>
        /// When player was replaced, we handle it
        /// </summary>
        public void PlayerReplaced(int player_id)
        {
            // if it is the local user timing out
            if (player_id == LocalPlayer.localId)
            {
                // A local timeout raises only OnGameTimeout; another player's timeout marks them
                // disconnected first and then raises OnPlayerTimeout with their id.
                if (OnGameTimeout != null)
                {
                    OnGameTimeout();
                }
            }
            else
            {
                this[player_id].Presence = PlayerPresence.disconnected;
                if (OnPlayerTimeout != null)
                {
                    OnPlayerTimeout(player_id);
                }
            }
        }

        /// <summary>
        /// Same per-player clock copy as the status-report path, for clocks that arrive on their
        /// own.
        /// </summary>
        public void UpdateClocks(List<StatusReport.PlayerClock> clocks)
        {
            foreach (StatusReport.PlayerClock playerClock in clocks)
            {
                this[playerClock.player_id].Clock = playerClock.clock;
            }
        }

        public void SetDisconnected()
        {
            // The flag stays set until the next in-game status report, which treats that report as
            // a reconnection.
            wasDisconnected = true;
            if (OnDisconnected != null)
            {
                OnDisconnected();
            }
        }
        #endregion


        #region ONLINE OUTRO

        /// <summary>
        /// Game is Over, process Rankings
        /// </summary>
        public void SetGameOver(List<PlayerRankingUpdate> updates)
        {
            Kilogger.Info("PERUDO GAME :: GameOver");
            // Rankings are forwarded to listeners unchanged; no local state is updated.
            if (OnGameOver != null)
            {
                OnGameOver(updates);
            }
        }

        #endregion
    }
}
