/*
 * Tracks the single online game the client is in and relays server-connection traffic to it.
 * DoInit takes the connection from ScalableServerService and routes connect, reconnect and
 * disconnect to handlers that rewire events and catch up on status for CurrentGame. SetGame stores
 * the game and subscribes per-game handlers, plus waiting-room handlers while the game is before
 * SETUP. A coroutine polls for status while the game is in pregame, and a game-created message
 * moves the game into setup. Most handlers drop messages whose game id differs from CurrentGame,
 * and commits and one-shot status requests use a single stored callback each.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RentaBex.PlayReal.Plugin.Network;
using TorveLix.Perudo.Game;
using TorveLix.Perudo.PerudoServices;
using TorveLix.Perudo.PerudoServices.Analytics;
using TorveLix.Perudo.PerudoServices.Invite;
using UnityEngine;
using com.zenmerix;
using com.zenmerix.async;
using quarefen.VSS;
using quarefen.VSS.defaults;

namespace TorveLix.Perudo.PerudoServices
{
    /// <summary>
    /// agent, which hosts the game-room coroutine, and data, which supplies gameRoomUpdateInterval,
    /// are inherited from Service.
    /// </summary>
    public class OnlineGameService : Service<OnlineGameServiceData>
    {
        /// <summary>
        /// Cached once in DoInit; every wire, unwire and request below goes through it, so DoInit
        /// must run before any other member is used.
        /// </summary>
        private ServerConnection serverConnection;
        private ScalableServerService ssService;

        /// <summary>
        /// Holds one pending CheckGameToResume callback; it is invoked at most once and then
        /// cleared.
        /// </summary>
        private Action<Dictionary<StatusReport, GameToResumeHandler>> gamesToResumeCallback;
        /// <summary>
        /// A single slot: a later GetGameUpdates call replaces the callback before an earlier reply
        /// arrives, so only the most recent callback sees the next report.
        /// </summary>
        private Action<StatusReport> gameUpdateCallback;

        /// <summary>
        /// Null whenever no game-room coroutine is running; StopGameRoomCoroutine resets it so a
        /// stale handle is never stopped twice.
        /// </summary>
        private Coroutine refreshGameRoomCoroutine;

        /// <summary>
        /// Set by CommitEvent and run by SS_OnActionCommited; it is not cleared after use, so it
        /// stays until the next commit replaces it.
        /// </summary>
        private Action actionCommitedCallback;


        /// <summary>
        /// Null means no game; the IsInGame checks and the game-id filters in the handlers rely on
        /// this.
        /// </summary>
        public OnlineGame CurrentGame { get; private set; }

        /// <summary>
        /// Both a first connection and a reconnection go to OnConnection, so the rewiring and
        /// catch-up run after every reconnect.
        /// </summary>
        protected override void DoInit()
        {
            Kilogger.Info("GAME SERVICE :: DO INIT");

            ssService = Services.Instance.GetService<ScalableServerService>();
            ssService.OnConnectedToSS += OnConnection;
            ssService.OnDisconnectedToSS += OnDisconnected;
            ssService.OnReconnectedToSS += OnConnection;
            serverConnection = ssService.ServerConnection;
        }

        public bool IsInGame => CurrentGame != null;

        /// <summary>
        /// Game events are always wired, while lobby events (joins, leaves, game created) are wired
        /// only when the game's AppGameState compares below SETUP. The wire methods unwire first,
        /// so calling SetGame again does not double the handlers.
        /// </summary>
        public void SetGame(OnlineGame game)
        {
            Kilogger.Info("GAME SERVICE :: GAME IS SET");
            CurrentGame = game;
            
            WireGameEvents();
            if (CurrentGame.AppGameState < AppGameState.SETUP)
            {
                WireGameRoomEvents();
            }
        }

        /// <summary>
        /// Clears the game and removes both handler sets but leaves the game-room coroutine alone;
        /// that loop ends on its next tick because CurrentGame is null.
        /// </summary>
        public void GameJoinDenied()
        {
            Kilogger.Info("GAME SERVICE :: GAME JOIN DENIED");
            CurrentGame = null;
            UnwireGameEvents();
            UnwireGameRoomEvents();
        }

        /// <summary>
        /// After a connect or reconnect the server is told which game is active again, game
        /// handlers are restored, and one status report is fetched to apply whatever changed while
        /// offline.
        /// </summary>
        private void OnConnection()
        {
            Kilogger.Info("GAME SERVICE :: ON CONNECTION");
            if (IsInGame)
            {
                SwitchIntoCurrentGame();
                WireGameEvents();
                GetGameUpdates(status =>
                {
                    CurrentGame.UpdateStatus(status);
                });
            }
        }

        /// <summary>
        /// CurrentGame is kept so that OnConnection can restore it; only game events are removed,
        /// and lobby handlers stay subscribed across the drop.
        /// </summary>
        private void OnDisconnected()
        {
            Kilogger.Info("GAME SERVICE :: ON DISCONNECTED");
            if (IsInGame)
            {
                CurrentGame.SetDisconnected();
                UnwireGameEvents();
            }
        }

        #region Waiting Room

        private void WireGameRoomEvents()
        {
            // Removing first keeps exactly one subscription per event even if this runs twice;
            // removing a delegate that is not subscribed has no effect in C#.
            UnwireGameRoomEvents();
            Kilogger.Info("GAME SERVICE :: WIRE GAME ROOM EVENTS");
            serverConnection.LobbyNewPlayerEvent += SS_OnPlayerJoinedTheGame;
            serverConnection.LobbyPlayerLeftGameEvent += SS_OnPlayerLeftTheGame;
            serverConnection.GameCreatedEvent += SS_OnGameCreated;
        }

        private void UnwireGameRoomEvents()
        {
            Kilogger.Info("GAME SERVICE :: UNWIRE GAME ROOM EVENTS");
            serverConnection.LobbyNewPlayerEvent -= SS_OnPlayerJoinedTheGame;
            serverConnection.LobbyPlayerLeftGameEvent -= SS_OnPlayerLeftTheGame;
            serverConnection.GameCreatedEvent -= SS_OnGameCreated;
        }

        // game events
        private void WireGameEvents()
        {
            // Same unwire-then-wire pattern as the room events, so OnConnection and SetGame can
            // both call this without duplicating handlers.
            UnwireGameEvents();
            Kilogger.Info("GAME SERVICE :: WIRE GAME EVENTS");
            serverConnection.ActionRequiredEvent += SS_OnActionRequired;
            serverConnection.ClientDataEvent += SS_OnDataEvent;
            serverConnection.GameAbortedEvent += SS_OnGameAborted;
            serverConnection.GameForfeitedEvent += SS_OnGameForfeited;
            serverConnection.GameOutcomeEvent += SS_OnGameOutcome;
            serverConnection.PlayerPresenceUpdatedEvent += SS_OnPlayersUpdated;
            serverConnection.PlayerReplacedEvent += SS_OnPlayersReplaced;
            serverConnection.PlayerTimeoutEvent += SS_OnPlayersTimeout;
            serverConnection.ClocksStatusEvent += SS_OnClocks;
        }

        /// <summary>
        /// Can be called when nothing is wired; each removal of an absent handler does nothing.
        /// </summary>
        private void UnwireGameEvents()
        {
            Kilogger.Info("GAME SERVICE :: UNWIRE GAME EVENTS");
            serverConnection.ActionRequiredEvent -= SS_OnActionRequired;
            serverConnection.ClientDataEvent -= SS_OnDataEvent;
            serverConnection.GameAbortedEvent -= SS_OnGameAborted;
            serverConnection.GameForfeitedEvent -= SS_OnGameForfeited;
            serverConnection.GameOutcomeEvent -= SS_OnGameOutcome;
            serverConnection.PlayerPresenceUpdatedEvent -= SS_OnPlayersUpdated;
            serverConnection.PlayerReplacedEvent -= SS_OnPlayersReplaced;
            serverConnection.PlayerTimeoutEvent -= SS_OnPlayersTimeout;
            serverConnection.ClocksStatusEvent -= SS_OnClocks;
        }

        #endregion

        #region Game Over

        /// <summary>
        /// Only one request can be pending: a second call before the reply replaces the stored
        /// callback, and the handler is removed then re-added so it is subscribed once before
        /// WhatsNewPussycat is called.
        /// </summary>
        public void CheckGameToResume(Action<Dictionary<StatusReport, GameToResumeHandler>> callback)
        {
            Kilogger.Info("GAME SERVICE :: GET GAME TO RESUME");
            gamesToResumeCallback = callback;
            serverConnection.GameStatusReportAllEvent -= SS_OnCheckGameStatusAll;
            serverConnection.GameStatusReportAllEvent += SS_OnCheckGameStatusAll;
            serverConnection.WhatsNewPussycat();
        }

        /// <summary>
        /// Each player's id and score become one tuple, in list order; an empty list sends an empty
        /// score list. CurrentGame must be set, because its id, serialized state and rated flag go
        /// into the same request.
        /// </summary>
        public void SendGameOver(List<PlayerGameOverData> gameOverPlayers)
        {
            Kilogger.Info("GAME SERVICE :: SENDING GAME OVER");
            var scores = new List<RentaBex.Common.Plugin.Utils.Tuple<int, int>>();

            foreach (var rated in gameOverPlayers)
            {
                scores.Add(new RentaBex.Common.Plugin.Utils.Tuple<int, int>(rated.id, rated.score));
            }

            serverConnection.GameOverRequest(CurrentGame.gameId, scores,
                CurrentGame.gameState.ToBytes(), CurrentGame.gameConfiguration.rated);
        }

        /// <summary>
        /// The handler unsubscribes itself first, so it processes one batch of reports per
        /// CheckGameToResume call.
        /// </summary>
        private void SS_OnCheckGameStatusAll(List<StatusReport> statusReports)
        {
            Kilogger.Info("GAME SERVICE :: CHECK ALL GAME STATUS UPDATED");
            serverConnection.GameStatusReportAllEvent -= SS_OnCheckGameStatusAll;

            var gamesToResume = new Dictionary<StatusReport, GameToResumeHandler>();

            foreach (var statusReport in statusReports)
            {
                Kilogger.Info("GAME SERVICE :: GAME " + statusReport.game_id + " IS IN STATUS " + statusReport.status);
                switch (statusReport.status)
                {
                    // These statuses yield no entry, so they are never offered for resuming.
                    case GameStatus.pending:
                    case GameStatus.preparing:
                    case GameStatus.Declined:
                    case GameStatus.aborted:
                    case GameStatus.cancelled:
                        break;
                    case GameStatus.running:
                    case GameStatus.Inactive:
                        // Converts the local account's w_w_w_id into this game's player id, which
                        // is what the forfeiters and clock lists use.
                        int myPlayerGameId = statusReport.players.Find(p => p.w_w_w_id == ssService.Player.w_w_w_id).id;
                        if (statusReport.forfeiters.Any(forfeiter => forfeiter == myPlayerGameId))
                        {
                            Kilogger.Info("GAME SERVICE :: THIS GAME HAS BEEN FORFEITED");
                            // i have forfeited the game
                            break;
                        }

                        // A remaining time of 0 or less means the local clock ran out; for
                        // example, remaining 0 skips the game, while remaining 1 keeps it.
                        var clock = statusReport.clock.Find(c => c.player_id == myPlayerGameId);
                        if (clock.clock.remaining <= 0)
                        {
                            // my clock has timed out
                            Kilogger.Info("GAME SERVICE :: I'M TIMED OUT ON THIS GAME");
                            break;
                        }

                        // The lambda captures the foreach variable, which C# scopes per iteration,
                        // so each handler resumes its own report.
                        gamesToResume.Add(statusReport,
                            (forceDecline, onHandled) => { HandleResumeInProgressGame(statusReport, forceDecline, onHandled); });
                        break;
                    // A finished game is offered only while the local player's id is still in
                    // outcome_not_seen, and it goes through the same resume path.
                    case GameStatus.finished:
                        if (statusReport.outcome_not_seen.Contains(
                            statusReport.players.Find(player => player.w_w_w_id == ssService.Player.w_w_w_id).id))
                        {
                            gamesToResume.Add(statusReport,
                                (forceDecline, onHandled) =>
                                {
                                    HandleResumeInProgressGame(statusReport, forceDecline, onHandled);
                                });
                        }
                        else
                        {
                            Kilogger.Info("GAME SERVICE :: IGNORED AS ALREADY SAW END SCREEN");
                        }

                        break;
                    // Invitation-pending games are handed to InvitationService instead of the
                    // in-progress resume flow.
                    case GameStatus.InvitationPending:
                        var invitationService = Services.Instance.GetService<InvitationService>();
                        gamesToResume.Add(statusReport, (forceDecline, onHandled) =>
                        {
                            invitationService.HandleResumeInvitationalGame(statusReport, forceDecline, onHandled);
                        });
                        break;
                }
            }

            // Entries are re-inserted in ascending order of their status enum value, so the
            // dictionary the callback gets is built in that order.
            gamesToResume = gamesToResume.OrderBy(kv => kv.Key.status).ToDictionary(kv => kv.Key, kv => kv.Value);
            // If no callback is pending, the built dictionary is discarded.
            if (gamesToResumeCallback != null)
            {
                gamesToResumeCallback.Invoke(gamesToResume);
                gamesToResumeCallback = null;
            }
        }

        /// <summary>
        /// With forceDecline set, the game is forfeited without any UI and onHandled gets false.
        /// Otherwise a dialog asks the player, and onHandled receives the player's choice after the
        /// resume or forfeit has been issued.
        /// </summary>
        private void HandleResumeInProgressGame(StatusReport statusReport, bool forceDecline, Action<bool> onHandled)
        {
            Kilogger.Info("GAME SERVICE :: HANDLING GAME " + statusReport.game_id);
            if (forceDecline)
            {
                // decline
                serverConnection.GameForfeitRequest(statusReport.game_id);
                if (onHandled != null)
                {
                    onHandled.Invoke(false);
                }

                return;
            }

            LanguageService localizationService = Services.Instance.GetService<LanguageService>();

            PopupView popUp = GameObject.Instantiate(ApplicationManager.Instance.popupTemplate,
                ApplicationManager.Instance.transform, false);
            popUp.Prepare(new PopupViewData()
            {
                popupType = PopupType.dialog,
                titleText = localizationService.GetString("resume_game"),
                message = localizationService.GetString("resume_active"),
                yesText = localizationService.GetString("yes"),
                noText = localizationService.GetString("forfeit_game")
            });
            popUp.Show(result =>
                {
                    if (result)
                    {
                        // The game is built from the report and moved to setup before SetGame, so
                        // SetGame sees its post-setup state when deciding whether to wire lobby
                        // events.
                        OnlineGame onlineGame = new OnlineGame(statusReport.game_id, false, false,
                            ssService.Player.w_w_w_id, MatchLaunchMethod.resume);
                        onlineGame.InitFromGameStatus(statusReport);
                        onlineGame.SetInSetup();
                        onlineGame.PrepareGame(statusReport);
                        SetGame(onlineGame);
                        ApplicationManager.Instance.StartOnlineGame();
                        //resume
                    }
                    else
                    {
                        // decline
                        serverConnection.GameForfeitRequest(statusReport.game_id);
                    }

                    if (onHandled != null)
                    {
                        onHandled.Invoke(result);
                    }
                },
                null);
        }

        private void SS_OnGameOutcome(GameOutcomeRequest request)
        {
            Kilogger.Info("GAME SERVICE :: RECEIVED GAME OUTCOME REQUEST");
            // Outcomes for other games, or that arrive when no game is set, are ignored.
            if (CurrentGame == null || request.game_id != CurrentGame.gameId)
            {
                Kilogger.Warn("GAME SERVICE :: DROPPING GAME OUTCOME, BECAUSE THIS IS NOT THE CURRENT GAME");
                return;
            }

            CurrentGame.SetGameOver(request.ranking_update);
        }

        public void SendGameOutcomeConfirmation(int localPlayerId)
        {
            Kilogger.Info("GAME SERVICE :: SENDING GAME OUTCOME CONFIRMATION");
            // Requires CurrentGame; it is not null-checked here.
            serverConnection.GameOutcomeConfirmationRequest(CurrentGame.gameId, localPlayerId);
        }
        

        #endregion


        #region Active Game

        public void SwitchIntoCurrentGame()
        {
            Kilogger.Info("GAME SERVICE :: SWITCH INTO CURRENT GAME");
            // Without a game nothing is sent, so OnConnection and SetInGameRoom can call this
            // freely.
            if (!IsInGame)
            {
                Kilogger.Warn("GAME SERVICE :: NO GAME TO SWITCH INTO");
                return;
            }

            serverConnection.SwitchedToGameRequest(CurrentGame.gameId);
        }

        private void SwitchOutOfGame()
        {
            Kilogger.Info("GAME SERVICE :: SWITCH OUT OF GAME");
            // Null is passed as the game id here, where SwitchIntoCurrentGame passes the current
            // game's id.
            serverConnection.SwitchedToGameRequest(null);
        }

        /// <summary>
        /// Makes a one-shot status request: SS_OnGameUpdate removes itself on the first report. If
        /// WhatsNewPussycat throws, the error is only logged, and the callback and subscription
        /// stay in place for a later report.
        /// </summary>
        private void GetGameUpdates(Action<StatusReport> onUpdateReceived)
        {
            Kilogger.Info("GAME SERVICE :: GET GAME UPDATES");
            serverConnection.GameStatusReportEvent -= SS_OnGameUpdate;
            serverConnection.GameStatusReportEvent += SS_OnGameUpdate;
            gameUpdateCallback = onUpdateReceived;

            try
            {
                // CurrentGame is dereferenced inside the try, so a null game lands in the catch
                // and is logged instead of being thrown.
                serverConnection.WhatsNewPussycat(CurrentGame.gameId);
            }
            catch (Exception e)
            {
                Kilogger.Error("GAME SERVICE :: COULD NOT FETCH UPDATE");
            }
        }

        private void SS_OnGameUpdate(StatusReport statusReport)
        {
            Kilogger.Info("GAME SERVICE :: GAME STATUS UPDATED");
            // Unsubscribes before the game check, so a report for another game uses up the
            // subscription without running the callback.
            serverConnection.GameStatusReportEvent -= SS_OnGameUpdate;
            // When CurrentGame is null the report is not filtered and still goes to the callback.
            if (CurrentGame != null && CurrentGame.gameId != statusReport.game_id)
            {
                Kilogger.Warn("GAME SERVICE :: DROPPING GAME STATUS INTEL, BECAUSE THIS IS NOT THE CURRENT GAME");
                return;
            }

            if (gameUpdateCallback != null)
            {
                gameUpdateCallback.Invoke(statusReport);
            }
        }

        #endregion


        #region Game Room

        /// <summary>
        /// Marks the game as pregame, tells the server it is active, and restarts the polling loop;
        /// stopping first keeps at most one loop running.
        /// </summary>
        public void SetInGameRoom()
        {
            Kilogger.Info("GAME SERVICE :: GAME IS IN GAME ROOM STATE");
            CurrentGame.SetPregame();
            SwitchIntoCurrentGame();

            StopGameRoomCoroutine();

            Kilogger.Debug("GAME SERVICE 1");
            Kilogger.Debug(agent);
            Kilogger.Debug("GAME SERVICE 2");
            Kilogger.Debug(data.gameRoomUpdateInterval);
            Kilogger.Debug("GAME SERVICE 3");
            refreshGameRoomCoroutine = agent.StartCoroutine(UpdateGameRoomCoroutine());
        }

        private void StopGameRoomCoroutine()
        {
            if (refreshGameRoomCoroutine != null)
            {
                agent.StopCoroutine(refreshGameRoomCoroutine);
                refreshGameRoomCoroutine = null;
            }
        }

        /// <summary>
        /// Polls once per data.gameRoomUpdateInterval seconds of real time, unaffected by
        /// Time.timeScale. It exits when the game is cleared or its state moves past PREGAME, and
        /// each pass replaces gameUpdateCallback with its own lambda.
        /// </summary>
        public IEnumerator UpdateGameRoomCoroutine()
        {
            while (true)
            {
                Kilogger.Info("GAME SERVICE :: UPDATE GAME ROOM COROUTINE");
                if (CurrentGame == null)
                {
                    Kilogger.Info(
                        "GAME SERVICE :: BREAKING UDPATE GAME ROOM COROUTINE BCZ THERE IS NO GAME ANYMORE");
                    break;
                }

                if (CurrentGame.AppGameState > AppGameState.PREGAME)
                {
                    Kilogger.Info(
                        "GAME SERVICE :: BREAKING UPDATE GAME ROOM COROUTINE BCZ THE GAME IS NOT IN PREGAME ANYMORE");
                    break;
                }

                GetGameUpdates(report =>
                {
                    // The state is checked again because the game can leave pregame between the
                    // request and its reply.
                    if (CurrentGame == null || CurrentGame.AppGameState > AppGameState.PREGAME)
                    {
                        Kilogger.Info(
                            "GAME SERVICE :: DROPPING UPDATE GAME ROUTINE BCZ GAME IS NOT IN PREGRAME ANYMORE");
                        return;
                    }
                    CurrentGame.UpdateStatus(report);
                });

                yield return new WaitForSecondsRealtime(data.gameRoomUpdateInterval);
            }
        }

        public void GameRoomLeaveGame()
        {
            Kilogger.Info("GAME SERVICE :: LEAVE GAME");
            // The coroutine is stopped before the IsInGame check, so it stops even when there is
            // no game to leave.
            StopGameRoomCoroutine();
            if (!IsInGame)
            {
                Kilogger.Warn("GAME SERVICE :: NO GAME TO LEAVE");
                return;
            }

            // The id is copied because CurrentGame is cleared before the leave request is sent.
            long gameId = CurrentGame.gameId;

            // Only game events are removed; lobby handlers stay subscribed but drop everything
            // while CurrentGame is null.
            UnwireGameEvents();
            CurrentGame = null;
            serverConnection.LobbyLeaveGameRequest(gameId);
        }

        /// <summary>
        /// Marks the move from the waiting room to setup: lobby handlers and polling stop, and the
        /// game is prepared from a fresh status report.
        /// </summary>
        private void SS_OnGameCreated(GameCreatedRequest gameCreatedRequest)
        {
            Kilogger.Info("GAME SERVICE :: GAME CREATED EVENT");
            if (CurrentGame == null || CurrentGame.gameId != gameCreatedRequest.details.game_id)
            {
                Kilogger.Warn("GAME SERVICE :: DROPPING GAME CREATED INTEL, BECAUSE THIS IS NOT THE CURRENT GAME");
                return;
            }

            UnwireGameRoomEvents();
            StopGameRoomCoroutine();

            // Skipped when the game already reached SETUP, so PrepareGame is not run a second
            // time.
            if (CurrentGame.AppGameState < AppGameState.SETUP)
            {
                Kilogger.Info("GAME SERVICE :: GAME SHOULD BE SETUP");
                CurrentGame.SetInSetup();
                GetGameUpdates(status =>
                {
                    CurrentGame.PrepareGame(status);
                });
            }
            else
            {
                Kilogger.Warn("GAME SERVICE :: GAME IS ALREADY IN SETUP, WILL NOT SETUP IT HERE");
            }
        }

        private void SS_OnPlayerJoinedTheGame(LobbyNewPlayerRequest newPlayerRequest)
        {
            Kilogger.Info("GAME SERVICE :: PLAYER JOINED THE GAME");
            // Joins for other games are ignored.
            if (CurrentGame == null || CurrentGame.gameId != newPlayerRequest.game.game_id)
            {
                Kilogger.Warn("GAME SERVICE :: DROPPING PLAYER LEFT INTEL, BECAUSE THIS IS NOT THE CURRENT GAME");
                return;
            }

            CurrentGame.AddPlayer(newPlayerRequest.game, newPlayerRequest.joining_player);
        }

        private void SS_OnPlayerLeftTheGame(LobbyPlayerLeftGameRequest playerLeftRequest)
        {
            Kilogger.Info("GAME SERVICE :: PLAYER LEFT THE GAME");
            // Leaves for other games are ignored, matching the join filter above.
            if (CurrentGame == null || playerLeftRequest.game.game_id != CurrentGame.gameId)
            {
                Kilogger.Warn("GAME SERVICE :: DROPPING PLAYER LEFT INTEL, BECAUSE THIS IS NOT THE CURRENT GAME");
                return;
            }

            CurrentGame.RemovePlayer(playerLeftRequest.game, playerLeftRequest.leaving_player.w_w_w_id);
        }

        /// <summary>
        /// Informal games only switch the active game to none; other modes send
        /// LeaveSyncGameRequest. Neither path clears CurrentGame or unwires events.
        /// </summary>
        public void LeaveGame()
        {
            Kilogger.Info("GAME SERVICE :: LEAVE GAME");
            if (CurrentGame == null)
            {
                Kilogger.Error("GAME SERVICE :: CANNOT LEAVE GAME IF THERE IS NO CURRENT GAME");
                return;
            }

            if (CurrentGame.gameConfiguration.game_mode == GameConfiguration.GameMode.Informal)
            {
                serverConnection.SwitchedToGameRequest(null);
            }
            else
            {
                serverConnection.LeaveSyncGameRequest(CurrentGame.gameId);
            }
        }

        public void ForfeitGame()
        {
            Kilogger.Info("GAME SERVICE :: FORFEIT GAME");
            if (CurrentGame == null)
            {
                Kilogger.Error("GAME SERVICE :: CANNOT FORFEIT GAME IF THERE IS NO CURRENT GAME");
                return;
            }

            // The game and its handlers stay in place after the request; any later forfeit notice
            // arrives through SS_OnGameForfeited.
            serverConnection.GameForfeitRequest(CurrentGame.gameId);
        }

        private void SS_OnPlayersTimeout(PlayerTimeoutRequest playerTimeout)
        {
            Kilogger.Info("GAME SERVICE :: ON PLAYER TIMEOUT");
            if (CurrentGame == null || CurrentGame.gameId != playerTimeout.game_id)
            {
                Kilogger.Warn(
                    "GAME SERVICE :: DROPPING PLAYER TIMEOUT REQUEST AS THIS IS NOT THE CURRENT GAME");
                return;
            }

            // The offender, the next players and the server state are passed on so the game can
            // apply a bot move for the timed-out player.
            CurrentGame.SetBotAction(playerTimeout.offender_id, playerTimeout.next_player_ids, playerTimeout.state);
        }


        private void SS_OnPlayersReplaced(PlayerReplacedRequest replacedRequest)
        {
            Kilogger.Info("GAME SERVICE :: ON PLAYER REPLACED");
            if (CurrentGame == null || CurrentGame.gameId != replacedRequest.game_id)
            {
                Kilogger.Warn("GAME SERVICE :: DROPPING PLAYER REPLACED REQUEST AS THIS IS NOT THE CURRENT GAME");
                return;
            }

            // Only the player id is passed; the game decides what a replacement means for that
            // seat.
            CurrentGame.PlayerReplaced(replacedRequest.player_id);
        }

        private void SS_OnGameForfeited(GameForfeitedRequest gameForfeitedRequest)
        {
            Kilogger.Info("GAME SERVICE :: ON GAME FORFEITED");
            if (CurrentGame == null || gameForfeitedRequest.game_id != CurrentGame.gameId)
            {
                Kilogger.Warn(
                    "GAME SERVICE :: DROPPING GAME FORFEITED INTEL, BECAUSE THIS IS NOT THE CURRENT GAME");
                return;
            }

            // The aborted flag from the message is passed along with the forfeiting player's id.
            CurrentGame.SetPlayerForfeited(gameForfeitedRequest.aborted, gameForfeitedRequest.player_id);
        }

        #endregion


        /// <summary>
        /// Data from other clients is decoded into an event and pushed into the game state with
        /// false as the second argument, then a clock refresh is requested; its reply arrives
        /// through SS_OnClocks.
        /// </summary>
        private void SS_OnDataEvent(ClientDataRequest clientDataRequest)
        {
            Kilogger.Info("GAME SERVICE :: ON DATA RECEIVED");
            if (CurrentGame == null || clientDataRequest.game_id != CurrentGame.gameId)
            {
                Kilogger.Warn(
                    "GAME SERVICE :: DROPPING MULTICAST DATA, BECAUSE THIS IS NOT THE CURRENT GAME");
                return;
            }

            OnlineGameEvent gameEvent = OnlineGameEvent.FromBytes(clientDataRequest.data);
            CurrentGame.gameState.PushEvent(gameEvent, false);
            serverConnection.GetClocksRequest(CurrentGame.gameId);
        }

        private void SS_OnActionRequired(ActionRequiredRequest actionRequiredRequest)
        {
            Kilogger.Info("GAME SERVICE :: ACTION REQUIRED BY CLIENT");
            if (CurrentGame == null || actionRequiredRequest.game_id != CurrentGame.gameId)
            {
                Kilogger.Warn(
                    "GAME SERVICE :: DROPPING ACTION REQUIRED INTEL, BECAUSE THIS IS NOT THE CURRENT GAME");
                return;
            }

            // Only the first id in next_player_ids counts: with [3, 5] and a local id of 3 the
            // action is set, but with a local id of 5 the message is only logged.
            if (actionRequiredRequest.next_player_ids[0] == CurrentGame.LocalPlayer.localId)
            {
                Kilogger.Info("GAME SERVICE :: THIS IS MY TURN");
                CurrentGame.SetActionRequired(
                    actionRequiredRequest.next_player_ids,
                    actionRequiredRequest.state,
                    actionRequiredRequest.player_clock);
            }
            else
            {
                Kilogger.Info("GAME SERVICE :: I HAVE TO PLAY FOR ANOTHER PLAYER");
            }
        }

        /// <summary>
        /// One commit is handled at a time. A second call before the reply overwrites the callback;
        /// the handlers are removed before they are added, so a reply fires once.
        /// </summary>
        public void CommitEvent(OnlineGameEvent gameEvent, Action callback)
        {
            Kilogger.Info("GAME SERVICE :: COMMITTING GAME EVENT");
            // Replaces any earlier callback, so a second commit before the first reply leaves only
            // the newer callback to run.
            actionCommitedCallback = callback;
            serverConnection.ActionCommitedEvent -= SS_OnActionCommited;
            serverConnection.ErrorEvent -= SS_OnActionCommitedError;
            serverConnection.ActionCommitedEvent += SS_OnActionCommited;
            serverConnection.ErrorEvent += SS_OnActionCommitedError;
            // The serialized current game state is sent as the commit payload; the event supplies
            // only the acting player and the next players.
            serverConnection.CommitAction(CurrentGame.gameId, gameEvent.playerId, gameEvent.nextPlayerIds,
                CurrentGame.gameState.ToBytes());
        }

        private void SS_OnActionCommited(ActionCommitedRequest actionCommitedRequest)
        {
            // Both one-shot handlers are removed before the game check, so even a mismatched reply
            // ends the commit wait.
            serverConnection.ActionCommitedEvent -= SS_OnActionCommited;
            serverConnection.ErrorEvent -= SS_OnActionCommitedError;
            Kilogger.Info("GAME SERVICE :: ACTION COMMITED");
            if (CurrentGame == null || actionCommitedRequest.game_id != CurrentGame.gameId)
            {
                Kilogger.Warn(
                    "GAME SERVICE :: DROPPING ACTION COMMITED REQUEST AS THIS IS NOT THE CURRENT GAME");
                return;
            }

            if (actionCommitedCallback != null)
            {
                actionCommitedCallback.Invoke();
            }
            
            // Clocks are refreshed after the callback has run, on each accepted commit.
            serverConnection.GetClocksRequest(CurrentGame.gameId);
        }

        /// <summary>
        /// Only the listed commit error codes end the commit wait by removing both handlers; any
        /// other code leaves them subscribed and waiting. The commit callback is never run on an
        /// error.
        /// </summary>
        private void SS_OnActionCommitedError(ErrorRequest errorRequest)
        {
            Kilogger.Info("GAME SERVICE :: RECEIVED ERROR DURING COMMIT");
            if (CurrentGame == null || errorRequest.game_id != CurrentGame.gameId)
            {
                Kilogger.Warn(
                    "GAME SERVICE :: DROPPING ERROR REQUEST AS THIS IS NOT THE CURRENT GAME");
                return;
            }

            switch (errorRequest.code)
            {
                case ErrorCode.COMMIT_FORMAT_INVALID:
                case ErrorCode.COMMIT_OUT_OF_SEQUENCE:
                case ErrorCode.COMMIT_STATE_MISMATCH:
                case ErrorCode.COMMIT_TURN_MISMATCH:
                case ErrorCode.COMMIT_TURN_OUT_OF_SEQUENCE:
                case ErrorCode.COMMIT_ILLEGAL_ACTION:
                    serverConnection.ActionCommitedEvent -= SS_OnActionCommited;
                    serverConnection.ErrorEvent -= SS_OnActionCommitedError;
                    break;
                default:
                    Kilogger.Warn("GAME SERVICE :: DROPPING ERROR REQUEST AS THIS IS NOT A CORRECT ERROR CODE");
                    break;
            }
        }

        public void BroadcastEvent(OnlineGameEvent gameEvent)
        {
            Kilogger.Info("GAME SERVICE :: BROADCASTING GAME EVENT");
            // The event bytes are sent to every id in the game state's PlayerIds list.
            serverConnection.MultiCastDataRequest(CurrentGame.gameId, CurrentGame.gameState.PlayerIds, 
                gameEvent.ToBytes());
        }

        private void SS_OnGameAborted(GameAbortedRequest gameAbortedRequest)
        {
            Kilogger.Info("GAME SERVICE :: ON GAME ABORTED");
            if (CurrentGame == null || gameAbortedRequest.game_id != CurrentGame.gameId)
            {
                Kilogger.Warn("GAME SERVICE :: DROPPING GAME ABORTED INTEL, BECAUSE THIS IS NOT THE CURRENT GAME");
                return;
            }

            // The game is told it was aborted before the reference is cleared. Lobby handlers and
            // any polling loop remain, but they do nothing once CurrentGame is null.
            CurrentGame.SetGameAborted(false);
            CurrentGame = null;
            UnwireGameEvents();
        }


        private void SS_OnPlayersUpdated(PlayerPresenceUpdateRequest playersUpdate)
        {
            Kilogger.Info("GAME SERVICE :: ON GAME PLAYERS UPDATED");
            if (CurrentGame == null || playersUpdate.game_id != CurrentGame.gameId)
            {
                Kilogger.Warn(
                    "ONLINE MENU :: DROPPING PLAYER UPDATED INTEL, BECAUSE THIS IS NOT THE CURRENT GAME");
                return;
            }

            // The in_game, present and absent lists are passed through unchanged.
            CurrentGame.UpdatePlayersPresence(playersUpdate.in_game, playersUpdate.present, playersUpdate.absent);
        }

        private void SS_OnClocks(ClocksStatusRequest clocksStatusRequest)
        {
            Kilogger.Info("GAME SERVICE :: ON PLAYERS CLOCKS UPDATED");
            if (CurrentGame == null || clocksStatusRequest.game_id != CurrentGame.gameId)
            {
                Kilogger.Warn(
                    "ONLINE MENU :: DROPPING PLAYER UPDATED INTEL, BECAUSE THIS IS NOT THE CURRENT GAME");
                return;
            }

            // Receives the clock status requested after data events and commits, and also any the
            // server sends on its own.
            CurrentGame.UpdateClocks(clocksStatusRequest.clock);
        }
    }
}
