/*
 * Runs the invitational online games. It creates a game with a list of invitees, answers invites
 * the server pushes, and settles pending invitations from a status report at startup. The invite
 * handlers are attached to the server connection when the scalable server connects or reconnects,
 * and removed on disconnect. Whichever way a game arises, it is kept in currentInvitationalGame,
 * the room scene is loaded additively, and a coroutine asks the server for status reports every
 * configured interval until the game passes PREGAME. When the game signals ready it is handed to
 * OnlineGameService and started after a delay. On abort or disconnect the handlers are removed,
 * polling stops and the room scene is unloaded.
 */
using RentaBex.PlayReal.Plugin.Network;
using TorveLix.Perudo.Menu.Online;
using TorveLix.Perudo.PerudoServices.Analytics;
using com.zenmerix.async;
using quarefen;
using quarefen.VSS;
using quarefen.services.analytics;
using quarefen.tools;
using quarefen.VSS.defaults;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Player = com.zenmerix.Player;

namespace TorveLix.Perudo.PerudoServices.Invite
{
    public class InvitationService : quarefen.VSS.Service<InvitationServiceData>
    {
        /// <summary>
        /// Taken from ssService in DoInit. Every request and every server event this service uses
        /// goes through this connection.
        /// </summary>
        private ServerConnection serverConnection;
        private ScalableServerService ssService;
        /// <summary>
        /// The single invitational game being tracked, or null. It is set when a game is created,
        /// accepted or resumed. OnGameReady clears it after handing the game over, and
        /// DestroyInvitationalGame clears it on abort or disconnect.
        /// </summary>
        private OnlineGame currentInvitationalGame;
        /// <summary>
        /// Result callback from CreateInvitationalGame. It is invoked once, with true on creation
        /// or false on a server error, and then set to null so it cannot fire again.
        /// </summary>
        private Action<bool> gameCreatedCallback;

        private InviteGameRoomView inviteGameRoomView;
        /// <summary>
        /// Kept from the load callback so CancelGame and DestroyInvitationalGame can unload the
        /// room scene.
        /// </summary>
        private Scene inviteGameRoomScene;

        /// <summary>
        /// Handle to the polling coroutine, kept so that opening a room can stop the previous poll
        /// before starting a new one.
        /// </summary>
        private Coroutine updateGameRoomCoroutine;

        protected override void DoInit()
        {
            ssService = Services.Instance.GetService<ScalableServerService>();
            serverConnection = ssService.ServerConnection;

            // WireInvites runs on both connect and reconnect. UnwireInvites on disconnect removes
            // what it added, so a disconnect followed by a reconnect leaves one subscription per
            // handler.
            ssService.OnConnectedToSS += WireInvites;
            ssService.OnDisconnectedToSS += UnwireInvites;
            ssService.OnDisconnectedToSS += OnDisconnected;
            ssService.OnReconnectedToSS += WireInvites;
        }


        /// <summary>
        /// Only marks the tracked game as disconnected. The room's own teardown goes through
        /// OnDisconnectedInRoom, which is attached to the game.
        /// </summary>
        private void OnDisconnected()
        {
            if (currentInvitationalGame != null)
            {
                currentInvitationalGame.SetDisconnected();
            }
        }

        #region EVENTS_WIRING

        private void WireInvites()
        {
            Kilogger.Info("INVITATION SERVICE :: WIRE EVENTS");

            // GameCreatedEvent also fires for games this client creates. SS_OnGameInviteReceived
            // discards those by comparing the inviter's w_w_w_id with the local one.
            serverConnection.GameCreatedEvent += SS_OnGameInviteReceived;
            serverConnection.InvitationAnsweredEvent += SS_OnInviteAnswered;
        }

        private void UnwireInvites()
        {
            Kilogger.Info("INVITATION SERVICE :: UNWIRE EVENTS ");

            serverConnection.GameCreatedEvent -= SS_OnGameInviteReceived;
            serverConnection.InvitationAnsweredEvent -= SS_OnInviteAnswered;
        }

        #endregion

        /// <summary>
        /// Sends the creation request and returns without waiting. The outcome arrives later
        /// through SS_OnMyInvitationalGameCreated or OnGameCreationError, and whichever runs
        /// removes both temporary handlers and reports to onGameCreated. The creator's pregame data
        /// is built from the local profile and flagged isOwner.
        /// </summary>
        public void CreateInvitationalGame(OnlineGameSettings gameSettings, Action<bool> onGameCreated)
        {
            Kilogger.Info("INVITE SERVICE :: CREATE INVITATIONAL GAME");

            gameCreatedCallback = onGameCreated;
            ProfileService profileService = Services.Instance.GetService<ProfileService>();
            PerudoPlayerPregameData pregameData = new PerudoPlayerPregameData()
            {
                playerGlobalId = profileService.Profile.UserId,
                avatar = profileService.Profile.Avatar,
                cup = profileService.Profile.Cup,
                dice = profileService.Profile.Die,
                rankscore = profileService.Profile.Rankscore,
                isOwner = true
            };

            // These are attached before the request goes out, so the reply has a listener when it
            // comes back.
            serverConnection.ErrorEvent += OnGameCreationError;
            serverConnection.GameCreatedEvent += SS_OnMyInvitationalGameCreated;
            serverConnection.CreateInvitationGame(
                new GameConfiguration()
                {
                    lurkable = false,
                    min_karma = (int)gameSettings.karmaLevel,
                    min_players = gameSettings.inviteIds.Count + 1,
                    max_players = gameSettings.inviteIds.Count + 1,
                    first_player = gameSettings.firstPlayer,
                    game_mode = GameConfiguration.GameMode.invitational,
                    @private = false,
                    name = gameSettings.gameName,
                    rated = gameSettings.isRanked,
                    timeout = gameSettings.playerClock,
                    data = null,
                    min_rankscore = 0,
                    observable_by = GameConfiguration.Observers.dont_know_know_nobody,
                    require_first_user_data_round = false
                },
                gameSettings.inviteIds,
                pregameData.ToBytes()
            );

            AnalyticsService analytics = Services.Instance.GetService<AnalyticsService>();
            PlayersService players = Services.Instance.GetService<PlayersService>();

            // Sends one FriendManagement event per invitee. friendCount counts every player with
            // IsBuddy, so it is the same in each event: 2 invitees and 5 buddies send two events,
            // each with friendCount 5.
            foreach (int playerId in gameSettings.inviteIds)
            {
                analytics.SendEvent(new FriendManagement()
                {
                    action = BuddyAction.invite,
                    friendCount = players.players.Where((p) => { return p.IsBuddy; }).Count(),
                    friendUserId = playerId
                });
            }
        }

        private void SS_OnMyInvitationalGameCreated(GameCreatedRequest gameCreatedRequest)
        {
            Kilogger.Info("INVITE SERVICE :: ON MY INVITATIONAL GAME CREATED");
            // The inviter is the player whose id equals invited_by. A game without such a player
            // is not an invitational one.
            Player playerCreated = gameCreatedRequest.details.players.Find((p) => { return p.id == gameCreatedRequest.invited_by; });
            if (playerCreated == null)
            {
                Kilogger.Warn("INVITE SERVICE :: GAME RECEIVED IS NOT AN INVITATIONAL, DROPPING");
                return;
            }
            // Only the game whose inviter has the local w_w_w_id is ours. Games created by others
            // are left to SS_OnGameInviteReceived.
            if (playerCreated.w_w_w_id != ssService.Player.w_w_w_id)
            {
                Kilogger.Warn("INVITE SERVICE :: GAME RECEIVED IS NOT THE ONE WE CREATED, DROPPING");
                return;
            }

            // The temporary handlers are removed only after a match, so unrelated games arriving
            // first do not end the wait.
            serverConnection.GameCreatedEvent -= SS_OnMyInvitationalGameCreated;
            serverConnection.ErrorEvent -= OnGameCreationError;
            currentInvitationalGame = new OnlineGame(gameCreatedRequest.details.game_id, true, false, ssService.Player.w_w_w_id, MatchLaunchMethod.inviteSent);
            currentInvitationalGame.OnGameAborted += OnGameAborted;
            currentInvitationalGame.Pregame_OnGameReady += OnGameReady;
            currentInvitationalGame.InitFromGameDetails(gameCreatedRequest.details);

            // The caller hears of success before the room scene starts loading.
            if (gameCreatedCallback != null)
            {
                gameCreatedCallback(true);
                gameCreatedCallback = null;
            }

            OpenInviteGameRoom();
        }

        /// <summary>
        /// Any ErrorEvent raised while a creation is pending counts as failure. It reports false
        /// and removes both temporary handlers, so a later GameCreatedEvent is no longer taken as
        /// ours.
        /// </summary>
        private void OnGameCreationError(ErrorRequest error)
        {
            Kilogger.Error(error);
            if (gameCreatedCallback != null)
            {
                gameCreatedCallback(false);
                gameCreatedCallback = null;
            }

            serverConnection.GameCreatedEvent -= SS_OnMyInvitationalGameCreated;
            serverConnection.ErrorEvent -= OnGameCreationError;
        }

        #region HANDLE_POSSIBLE_INVITATIONS_ON_STARTUP

        /// <summary>
        /// Handles an invitational game found in a status report. There are three cases: the local
        /// player created it; the local player was invited and has not answered; or the local
        /// player answered. forceCancel forfeits or declines without showing any UI. onHandled
        /// receives true only when the game is resumed or the invite is accepted, and false
        /// otherwise.
        /// </summary>
        public void HandleResumeInvitationalGame(StatusReport statusReport, bool forceCancel, Action<bool> onHandled)
        {
            Kilogger.Info("INVITE SERVICE :: HANDLE INVITATIONAL GAME " + statusReport.game_id);
            LanguageService languageService = Services.Instance.GetService<LanguageService>();

            // Finds the local player within this game by w_w_w_id, so that the per-game id can be
            // compared with invited_by and the confirmations.
            Player myPlayer = statusReport.players.Find((p) => { return p.w_w_w_id == ssService.Player.w_w_w_id; });

            if (statusReport.invitation.invited_by == myPlayer.id)
            {
                Kilogger.Info("INVITE SERVICE :: I CREATED THE GAME");
                if (forceCancel)
                {
                    serverConnection.GameForfeitRequest(statusReport.game_id);
                    if (onHandled != null)
                        onHandled(false);
                }
                else
                {
                    // Alert popup telling the creator the game is resumed. A true answer rebuilds
                    // the game from the report and reopens the room; a false answer forfeits the
                    // game.
                    PopupView popup = UnityEngine.Object.Instantiate(ApplicationManager.Instance.popupTemplate, ApplicationManager.Instance.transform, false);
                    popup.Prepare(new PopupViewData
                    {
                        popupType = PopupType.alert,
                        titleText = languageService.GetString("resume_game"),
                        message = languageService.GetString("invitational_created"),
                        yesText = languageService.GetString("ok"),
                    });

                    popup.Show((accept) =>
                    {
                        if (accept)
                        {
                            currentInvitationalGame = new OnlineGame(statusReport.game_id, true, true, myPlayer.w_w_w_id, MatchLaunchMethod.inviteSent);
                            currentInvitationalGame.InitFromGameStatus(statusReport);
                            currentInvitationalGame.OnGameAborted += OnGameAborted;
                            currentInvitationalGame.Pregame_OnGameReady += OnGameReady;


                            OpenInviteGameRoom();

                            if (onHandled != null)
                                onHandled(true);
                        }
                        else
                        {
                            //Answered no
                            serverConnection.GameForfeitRequest(statusReport.game_id);
                            if (onHandled != null)
                                onHandled(false);
                        }
                    }, null);
                }
            }
            else
            {
                Kilogger.Info("INVITE SERVICE :: I DIDNT CREATED THE GAME");
                //Did a confirmation exists ???
                InvitationDetails.Confirmation myConfirmation = statusReport.invitation.confirmation.Find((c) => c.player_id == myPlayer.id);

                if (myConfirmation == null)
                {
                    Kilogger.Info("INVITE SERVICE :: I DIDNT ANSWER");
                    if (forceCancel)
                    {
                        // Declines the invite without any UI. The null create method is fine here
                        // because the decline branch of AnswerInvite does not use it.
                        AnswerInvite(statusReport.game_id, false, null);
                        if (onHandled != null)
                            onHandled(false);
                    }
                    else
                    {
                        Player inviter = statusReport.players.Find((p) => p.id == statusReport.invitation.invited_by);
                        OpenInvitationPopup(
                            statusReport.game_id,
                            statusReport.configuration,
                            inviter,
                            () =>
                            {
                                currentInvitationalGame = new OnlineGame(statusReport.game_id, false, true, myPlayer.w_w_w_id, MatchLaunchMethod.inviteReceived);
                                currentInvitationalGame.OnGameAborted += OnGameAborted;
                                currentInvitationalGame.Pregame_OnGameReady += OnGameReady;
                                currentInvitationalGame.InitFromGameStatus(statusReport);
                            },
                            onHandled);
                    }
                }
                else
                {
                    // An invitee who declined earlier has the game forfeited, as does any invitee
                    // when a cancel is forced.
                    if (forceCancel || !myConfirmation.accepted)
                    {
                        serverConnection.GameForfeitRequest(statusReport.game_id);
                        if (onHandled != null)
                            onHandled(false);
                    }
                    else
                    {
                        Kilogger.Info("INVITE SERVICE :: I ACCEPTED");

                        PopupView popup = UnityEngine.Object.Instantiate(ApplicationManager.Instance.popupTemplate, ApplicationManager.Instance.transform, false);
                        popup.Prepare(new PopupViewData
                        {
                            popupType = PopupType.alert,
                            titleText = languageService.GetString("resume_game"),
                            message = languageService.GetString("invitational_accepted_invite"),
                            yesText = languageService.GetString("ok"),
                        });

                        popup.Show((accept) =>
                        {
                            if (accept)
                            {
                                currentInvitationalGame = new OnlineGame(statusReport.game_id, true, true, myPlayer.w_w_w_id, MatchLaunchMethod.inviteReceived);
                                currentInvitationalGame.InitFromGameStatus(statusReport);
                                currentInvitationalGame.OnGameAborted += OnGameAborted;
                                currentInvitationalGame.Pregame_OnGameReady += OnGameReady;

                                OpenInviteGameRoom();

                                if (onHandled != null)
                                    onHandled(true);
                            }
                            else
                            {
                                //Answered no
                                serverConnection.GameForfeitRequest(statusReport.game_id);
                                if (onHandled != null)
                                    onHandled(false);
                            }
                        }, null);
                    }
                }
            }
        }

        #endregion


        /// <summary>
        /// Handles games created by others while connected. It drops games with no matching inviter
        /// and games the local player created, and otherwise shows the invitation popup. The
        /// OnlineGame is only built if the user accepts, and nothing is reported back because
        /// onAnswered is null.
        /// </summary>
        private void SS_OnGameInviteReceived(GameCreatedRequest gameCreatedRequest)
        {
            Kilogger.Info("INVITE SERVICE :: GAME INVITE RECEIVED " + gameCreatedRequest.invited_by);
            Player player = gameCreatedRequest.details.players.Find((p) => p.id == gameCreatedRequest.invited_by);
            if (player == null)
            {
                Kilogger.Warn("INVITE SERVICE :: GAME CREATED IS NOT AN INVITATIONNAL ONE");
                return;
            }
            if (player.w_w_w_id == ssService.Player.w_w_w_id)
            {
                Kilogger.Warn("INVITE SERVICE :: RECEIVED A GAME INVITE FROM ME, DISCARDING");
                return;
            }

            OpenInvitationPopup(
                gameCreatedRequest.details.game_id,
                gameCreatedRequest.details.configuration,
                player,
                () =>
                {
                    currentInvitationalGame = new OnlineGame(gameCreatedRequest.details.game_id, false, true, ssService.Player.w_w_w_id, MatchLaunchMethod.inviteReceived);
                    currentInvitationalGame.OnGameAborted += OnGameAborted;
                    currentInvitationalGame.Pregame_OnGameReady += OnGameReady;
                    currentInvitationalGame.InitFromGameDetails(gameCreatedRequest.details);
                },
                null);
        }

        /// <summary>
        /// Loads the invitation scene additively and fills it with the game and inviter names.
        /// Submitting answers with the chosen value, and cancelling counts as a decline. Both paths
        /// answer first, then unload the scene, and then pass the answer to onAnswered if one was
        /// given.
        /// </summary>
        private void OpenInvitationPopup(long gameId, GameConfiguration gameConfiguration, Player inviter, Action createGameMethod, Action<bool> onAnswered)
        {
            ViewLoader.Load<InvitationView>(data.invitationScene, (ivp, scene) =>
            {
                ivp.Prepare(
                    new InvitationVD
                    {
                        gameName = gameConfiguration.name,
                        inviterName = inviter.name,
                    });
                ivp.Show(
                    (answerOk) =>
                    {
                        AnswerInvite(gameId, answerOk, createGameMethod);
                        SceneManager.UnloadSceneAsync(scene);
                        if (onAnswered != null)
                            onAnswered(answerOk);
                    },
                    () =>
                    {
                        //If the user cancel the popup, the invite is declined
                        AnswerInvite(gameId, false, null);
                        SceneManager.UnloadSceneAsync(scene);
                        if (onAnswered != null)
                            onAnswered(false);
                    });
            }, LoadSceneMode.Additive);
        }

        private void AnswerInvite(long gameId, bool answerOk, Action createGameMethod)
        {
            Kilogger.Info("INVITE SERVICE :: ANSWER INVITE " + answerOk);
            // Added on every answer, including declines, and removed only when a matching accept
            // arrives; removed before it is added, so answers never stack copies of it.
            serverConnection.InvitationAnsweredEvent -= SS_OnMyAnswerReceived;
            serverConnection.InvitationAnsweredEvent += SS_OnMyAnswerReceived;
            // On accept the order matters. The forfeit reads the old game's id before
            // createGameMethod overwrites currentInvitationalGame. SetPlayerPregameData then
            // dereferences currentInvitationalGame, so it relies on createGameMethod, or an
            // earlier game, having set it.
            if (answerOk)
            {
                if (currentInvitationalGame != null)
                {
                    Kilogger.Warn("INVITE SERVICE :: THE USER ALREADY HAS ACCEPTED AN INVITE OR CREATED AN INVITATIONAL GAME, FORFEITING IT");
                    serverConnection.GameForfeitRequest(currentInvitationalGame.gameId);
                }

                if (createGameMethod != null)
                    createGameMethod();

                ProfileService profileService = Services.Instance.GetService<ProfileService>();
                // Unlike the creator's data, isOwner is not set here.
                var pregameData = new PerudoPlayerPregameData
                {
                    playerGlobalId = profileService.Profile.UserId,
                    avatar = profileService.Profile.Avatar,
                    cup = profileService.Profile.Cup,
                    dice = profileService.Profile.Die,
                    rankscore = profileService.Profile.Rankscore
                };
                currentInvitationalGame.SetPlayerPregameData(pregameData);
                serverConnection.AcceptInvitation(gameId, pregameData.ToBytes());
            }
            else
            {
                serverConnection.DeclineInvitation(gameId);
            }
        }


        /// <summary>
        /// Waits for the server to confirm the local player's acceptance of the tracked game before
        /// opening the room. Answers from others, declines and answers for other games are dropped
        /// with the handler still attached. It detaches on the first matching acceptance.
        /// </summary>
        private void SS_OnMyAnswerReceived(InvitationAnsweredRequest inviteAnsweredRequest)
        {
            Kilogger.Info("INVITE SERVICE :: PLAYER ANSWERED INVITE " + inviteAnsweredRequest.invitee.name + ", " + inviteAnsweredRequest.accept);
            if (inviteAnsweredRequest.invitee.w_w_w_id != ssService.Player.w_w_w_id)
            {
                Kilogger.Warn("INVITE SERVICE :: THE INVITE WAS NOT ANWSERED BY ME, DROPPING");
                return;
            }

            if (!inviteAnsweredRequest.accept)
            {
                Kilogger.Info("INVITE SERVICE :: I DENIED THE INVITE, DROPPING ");
                return;
            }

            if (currentInvitationalGame.gameId != inviteAnsweredRequest.game_id)
            {
                Kilogger.Warn("INVITE SERVICE :: THE INVITE ANSWERED DOES NOT MATCH THE CURRENT GAME, DROPPING");
                return;
            }

            serverConnection.InvitationAnsweredEvent -= SS_OnMyAnswerReceived;

            OpenInviteGameRoom();
        }


        /// <summary>
        /// Attaches the handlers that watch the open room: denied joins on ErrorEvent, and
        /// disconnects on the game. The scene loads additively, and the view is prepared in the
        /// load callback, which also stores the scene and view references. Polling restarts right
        /// away, without waiting for the load.
        /// </summary>
        private void OpenInviteGameRoom()
        {
            serverConnection.ErrorEvent += SS_InvitationalGameCanceled;

            currentInvitationalGame.OnDisconnected += OnDisconnectedInRoom;
            ViewLoader.Load<InviteGameRoomView>(data.invitationGameRoomScene, (igv, scene) =>
            {
                inviteGameRoomScene = scene;
                inviteGameRoomView = igv;
                inviteGameRoomView.Prepare(currentInvitationalGame);
                inviteGameRoomView.SetCancelCallback(CancelGame);
                inviteGameRoomView.Show();
            }, LoadSceneMode.Additive);

            // Any earlier poll is stopped first, so only one polling coroutine runs.
            StopGameRoomCoroutine();
            updateGameRoomCoroutine = agent.StartCoroutine(UpdateGameRoomCoroutine());
        }

        private void StopGameRoomCoroutine()
        {
            if (updateGameRoomCoroutine != null)
            {
                agent.StopCoroutine(updateGameRoomCoroutine);
                updateGameRoomCoroutine = null;
            }
        }

        /// <summary>
        /// Each pass sends one status request and then waits data.gameRoomUpdateInterval seconds of
        /// real time, which Time.timeScale does not affect. With an interval of 5 that is about one
        /// request every 5 seconds. The loop ends once no game is tracked, or once the game's
        /// AppGameState is ordered after PREGAME.
        /// </summary>
        private IEnumerator UpdateGameRoomCoroutine()
        {
            while (true)
            {
                Kilogger.Info("INVITATION SERVICE :: UPDATE GAME ROOM COROUTINE");

                if (currentInvitationalGame == null)
                    yield break;
                
                if(currentInvitationalGame.AppGameState > AppGameState.PREGAME)
                    yield break;

                GetGameUpdate();
                yield return new WaitForSecondsRealtime(data.gameRoomUpdateInterval);
            }
        }

        private void GetGameUpdate()
        {
            Kilogger.Info("INVITATION SERVICE :: GET GAME UPDATES");
            // Removing the handler before adding it keeps a single subscription.
            // SS_OnUpdateGameRoom also detaches itself on the first report, so each request
            // produces at most one update.
            serverConnection.GameStatusReportEvent -= SS_OnUpdateGameRoom;
            serverConnection.GameStatusReportEvent += SS_OnUpdateGameRoom;
            try
            {
                serverConnection.WhatsNewPussycat(currentInvitationalGame.gameId);
            }
            catch (Exception)
            {
                Kilogger.Error("INVITATION SERVICE :: COULD NOT FETCH GAME UPDATE");
            }
        }

        /// <summary>
        /// Called by the room's cancel button. A failing forfeit request is logged and does not
        /// stop the rest: the game is still marked aborted with true, and the room scene is
        /// unloaded.
        /// </summary>
        private void CancelGame()
        {
            Kilogger.Info("INVITE SERVICE :: CANCEL CURRENT GAME");
            try
            {
                serverConnection.GameForfeitRequest(currentInvitationalGame.gameId);
            }
            catch (Exception)
            {
                Kilogger.Error("INVITATION SERVICE :: COULD NOT CANCEL GAME");
            }
            currentInvitationalGame.SetGameAborted(true);
            SceneManager.UnloadSceneAsync(inviteGameRoomScene);
        }


        /// <summary>
        /// Removes every handler attached for the room and stops polling before the game leaves
        /// this service. Any other ongoing online game is forfeited first. Clearing the field
        /// afterwards means later events no longer reach the handed-over game through this service,
        /// and the online game is started through a delayed invoke with argument 2.
        /// </summary>
        private void OnGameReady()
        {
            Kilogger.Info("INVITE SERVICE :: GAME IS READY, STARTING IT");
            currentInvitationalGame.Pregame_OnGameReady -= OnGameReady;
            currentInvitationalGame.OnGameAborted -= OnGameAborted;
            currentInvitationalGame.OnDisconnected -= OnDisconnectedInRoom;
            serverConnection.ErrorEvent -= SS_InvitationalGameCanceled;

            StopGameRoomCoroutine();
            OnlineGameService onlineGameService = Services.Instance.GetService<OnlineGameService>();
            if (onlineGameService.IsInGame)
            {
                Kilogger.Info("INVITE SERVICE :: PLAYER ALREADY HAS ONE ONGOING GAME, FORFEITING IT");
                onlineGameService.ForfeitGame();
            }

            onlineGameService.SetGame(currentInvitationalGame);
            currentInvitationalGame = null;
            agent.DelayInvoke(() =>
            {
                ApplicationManager.Instance.StartOnlineGame();
            }, 2);
        }

        /// <summary>
        /// The teardown runs in every case. The popup is shown only when manualAbort is false, and
        /// both of its callbacks are empty, so it just informs the user.
        /// </summary>
        private void OnGameAborted(bool manualAbort)
        {
            Kilogger.Info("INVITE SERVICE :: ON GAME ABORTED");
            DestroyInvitationalGame();

            if (!manualAbort)
            {
                LanguageService languageService = Services.Instance.GetService<LanguageService>();

                var popup = UIUtils.Instance.CreatePopup(new PopupViewData()
                {
                    popupType = PopupType.cancelableAlert,
                    message = languageService.GetString("game_aborted_detail"),
                    titleText = languageService.GetString("game_aborted"),
                    yesText = languageService.GetString("ok"),
                });

                popup.Show(
                    (ok) =>
                    {

                    }, () =>
                    {

                    });
            }
        }

        /// <summary>
        /// Tears the room down, then tells the user the connection was lost while waiting.
        /// </summary>
        private void OnDisconnectedInRoom()
        {
            Kilogger.Info("INVITE SERVICE :: ON DISCONNECTED IN ROOM");
            DestroyInvitationalGame();

            LanguageService languageService = Services.Instance.GetService<LanguageService>();

            var popup = UIUtils.Instance.CreatePopup(new PopupViewData()
            {
                popupType = PopupType.cancelableAlert,
                message = languageService.GetString("disconnected_lobby"),
                titleText = languageService.GetString("disconnected"),
                yesText = languageService.GetString("ok"),
            });

            popup.Show(
                (ok) =>
                {

                }, () =>
                {

                });
        }

        /// <summary>
        /// ErrorEvent also carries unrelated errors. Only JOIN_GAME_DENIED aborts the game with
        /// false and detaches this handler; any other code leaves it attached.
        /// </summary>
        private void SS_InvitationalGameCanceled(ErrorRequest errorRequest)
        {
            if (errorRequest.code != ErrorCode.JOIN_GAME_DENIED)
            {
                return;
            }
            Kilogger.Warn("INVITE SERVICE :: SOMEONE HAS DECLINED INVITE");
            serverConnection.ErrorEvent -= SS_InvitationalGameCanceled;
            currentInvitationalGame.SetGameAborted(false);
        }

        private void SS_OnUpdateGameRoom(StatusReport statusReport)
        {
            Kilogger.Info("INVITATION SERVICE :: GAME STATUS UPDATED");
            // Detached first, so each request made by GetGameUpdate is handled at most once, even
            // when the report is dropped below.
            serverConnection.GameStatusReportEvent -= SS_OnUpdateGameRoom;
            // Reports for another game, or arriving after the tracked game was cleared, are
            // ignored.
            if (currentInvitationalGame == null || currentInvitationalGame.gameId != statusReport.game_id)
            {
                Kilogger.Warn("INVITE SERVICE :: DROPPING GAME UPDATE, BECAUSE THIS IS NOT THE CURRENT GAME");
                return;
            }

            currentInvitationalGame.Pregame_UpdateGame(statusReport);
            // This uses Unity's object truth check, which is false before the load callback has
            // stored the view and after the view is destroyed.
            if (inviteGameRoomView)
                inviteGameRoomView.UpdatePlayerPanels();
        }

        /// <summary>
        /// Any other player's decline of the current invitational game cancels it, since it needs
        /// every invitee.
        /// </summary>
        private void SS_OnInviteAnswered(InvitationAnsweredRequest inviteAnsweredRequest)
        {
            Kilogger.Info("INVITE SERVICE :: PLAYER ANSWERED INVITE " + inviteAnsweredRequest.invitee.name + ", " + inviteAnsweredRequest.accept);
            // The local player's own answers are handled by SS_OnMyAnswerReceived instead.
            if (inviteAnsweredRequest.invitee.w_w_w_id == ssService.Player.w_w_w_id)
            {
                Kilogger.Warn("INVITE SERVICE :: THE INVITE WAS ANWSERED BY ME, DROPPING");
                return;
            }

            if (!inviteAnsweredRequest.accept && currentInvitationalGame != null && currentInvitationalGame.gameId == inviteAnsweredRequest.game_id)
            {
                Kilogger.Warn("INVITE SERVICE :: A PLAYER DISCARDED THE INVITE, CANCELING GAME");
                currentInvitationalGame.SetGameAborted(false);
            }
        }

        /// <summary>
        /// Undoes what OpenInviteGameRoom and the game's creation attached, stops polling, clears
        /// the game and the view, and unloads the room scene. It dereferences
        /// currentInvitationalGame, so a game must still be tracked when it is called.
        /// </summary>
        private void DestroyInvitationalGame()
        {
            currentInvitationalGame.OnDisconnected -= OnDisconnectedInRoom;
            currentInvitationalGame.Pregame_OnGameReady -= OnGameReady;
            currentInvitationalGame.OnGameAborted -= OnGameAborted;
            serverConnection.ErrorEvent -= SS_InvitationalGameCanceled;
            StopGameRoomCoroutine();
            currentInvitationalGame = null;
            inviteGameRoomView = null;
            SceneManager.UnloadSceneAsync(inviteGameRoomScene);
        }
    }
}
