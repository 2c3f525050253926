/*
 * Keeps the client in the game server's lobby and turns server lobby events into local state,
 * events and callbacks. EnterLobby sends a request, then waits for either a lobby-entered reply or
 * an ALREADY_IN_LOBBY error. After that, IsInLobby is true, and each game-list update replaces
 * Games and raises GameListUpdated. Connection events from ScalableServerService drive it: a
 * disconnect stops list updates, and a connect or reconnect re-enters the lobby only while
 * IsInLobby is still true. CreateGame and JoinGame each store one callback and attach one-shot
 * handlers that detach on the first answer. On success they register the game with
 * OnlineGameService and send analytics tagged with the SessionId made on entry.
 */
using RentaBex.PlayReal.Plugin.Network;
using TorveLix.Perudo.Menu.Online;
using TorveLix.Perudo.PerudoServices.Analytics;
using com.zenmerix.async;
using quarefen.services.analytics;
using quarefen.tools;
using quarefen.VSS;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TorveLix.Perudo.PerudoServices
{
    public class LobbyService : Service<LobbyServiceData>
    {
        /// <summary>
        /// Replaced wholesale by each server game-list update. It starts empty in DoInit, and its
        /// Count is reported on exit.
        /// </summary>
        public List<GameDetails> Games { get; private set; }
        /// <summary>
        /// A new GUID string is made on each EnterLobby. It links the lobby and table analytics
        /// events of one lobby visit.
        /// </summary>
        public string SessionId { get; private set; }
        /// <summary>
        /// True from a confirmed entry until ExitLobby runs or a joined game becomes ready. While
        /// it is true, a reconnect re-enters the lobby.
        /// </summary>
        public bool IsInLobby { get; private set; }
        public event Action OnLobbyEntered;
        public event Action OnLobbyExited;
        public event Action<List<GameDetails>> GameListUpdated;

        private ServerConnection serverConnection;
        private ScalableServerService ssService;
        /// <summary>
        /// Measures time spent in the lobby. It is reset and started on entry, paused on exit, and
        /// read for the stop event.
        /// </summary>
        private Chronometer lobbyChrono;
        /// <summary>
        /// Each of these holds only the latest caller's callback, so a second create (or join) sent
        /// before the answer replaces the first one's callback.
        /// </summary>
        private Action<bool, OnlineGame> gameCreatedCallback;
        private Action<bool, OnlineGame> joinGameCallback;

        public LobbyService() { }
        /// <summary>
        /// Caches the connection of ScalableServerService once, so every later subscription targets
        /// that same object. Reconnects share the first-connect handler.
        /// </summary>
        protected override void DoInit()
        {
            Games = new List<GameDetails>();
            ssService = Services.Instance.GetService<ScalableServerService>();
            IsInLobby = false;
            ssService.OnConnectedToSS += OnConnectedToSS;
            ssService.OnDisconnectedToSS += OnDisconnectedFromSS;
            ssService.OnReconnectedToSS += OnConnectedToSS;
            serverConnection = ssService.ServerConnection;
            lobbyChrono = new Chronometer();
        }

        /// <summary>
        /// Restores lobby state after a connection or reconnection. The player is sent back into
        /// the lobby only if they were in it when the link dropped, because disconnects leave
        /// IsInLobby unchanged.
        /// </summary>
        private void OnConnectedToSS()
        {
            Kilogger.Info("LOBBY SERVICE :: ON CONNECTED TO SS");
            if (IsInLobby)
            {
                EnterLobby();
                ListenToServer();
            }
        }

        /// <summary>
        /// Removing the handler before adding it keeps exactly one subscription. This matters
        /// because both a reconnect and a confirmed entry call this method.
        /// </summary>
        public void ListenToServer()
        {
            Kilogger.Info("LOBBY SERVICE :: LISTENING SERVER");

            serverConnection.LobbyGameListEvent -= SS_OnGameListUpdated;
            serverConnection.LobbyGameListEvent += SS_OnGameListUpdated;
        }

        /// <summary>
        /// Only stops list updates. IsInLobby is left as it is, so OnConnectedToSS can re-enter the
        /// lobby later.
        /// </summary>
        public void OnDisconnectedFromSS()
        {
            StopListeningToServer();
        }

        public void StopListeningToServer()
        {
            Kilogger.Info("LOBBY SERVICE :: STOP LISTENING SERVER");
            serverConnection.LobbyGameListEvent -= SS_OnGameListUpdated;
        }

        /// <summary>
        /// The two reply handlers are attached before the request goes out. Whichever of
        /// SS_OnLobbyEntered or SS_OnLobbyEnterError accepts the entry removes both of them.
        /// </summary>
        public void EnterLobby()
        {
            Kilogger.Debug("LOBBY SERVICE :: ENTER LOBBY");

            serverConnection.LobbyEnteredEvent += SS_OnLobbyEntered;
            serverConnection.ErrorEvent += SS_OnLobbyEnterError;
            serverConnection.EnterLobbyRequest();

            // The start event sends zero for every count. The fresh SessionId groups this visit's
            // later table and stop events.
            SessionId = Guid.NewGuid().ToString();
            AnalyticsService analyticsService = Services.Instance.GetService<AnalyticsService>();
            analyticsService.SendEvent(new LobbyStart
            {
                lobbySessionId = SessionId,
                onlinePlayerCountAvailable = 0,
                onlinePlayerCountTotal = 0,
                onlineOpenTableCount = 0,
                onlineOngoingMatchCount = 0
            });

            // Reset comes before Start, so the time read in ExitLobby covers only this visit.
            lobbyChrono.Reset();
            lobbyChrono.Start();
        }

        /// <summary>
        /// Detaches both entry handlers so one reply completes one request, then takes the same
        /// success path as the already-in-lobby case.
        /// </summary>
        private void SS_OnLobbyEntered(LobbyEnteredRequest lobbyEnteredRequest)
        {
            Kilogger.Info("LOBBY SERVICE :: LOBBY ENTERED");
            serverConnection.LobbyEnteredEvent -= SS_OnLobbyEntered;
            serverConnection.ErrorEvent -= SS_OnLobbyEnterError;

            LobbyEntered();
        }

        /// <summary>
        /// Shared success path: marks the player as in the lobby, starts game-list updates and
        /// raises OnLobbyEntered.
        /// </summary>
        private void LobbyEntered()
        {
            IsInLobby = true;
            ListenToServer();

            if (OnLobbyEntered != null)
            {
                OnLobbyEntered();
            }
        }

        /// <summary>
        /// Being already in the lobby counts as success. Any other error code is ignored here and
        /// leaves both entry handlers attached.
        /// </summary>
        private void SS_OnLobbyEnterError(ErrorRequest errorRequest)
        {
            if (errorRequest.code == ErrorCode.ALREADY_IN_LOBBY)
            {
                Kilogger.Info("LOBBY SERVICE :: PLAYER ALREADY IN LOBBY");

                serverConnection.LobbyEnteredEvent -= SS_OnLobbyEntered;
                serverConnection.ErrorEvent -= SS_OnLobbyEnterError;

                LobbyEntered();
            }
        }

        /// <summary>
        /// IsInLobby is cleared before the exit request is sent. So even if the request throws, a
        /// later reconnect will not pull the player back into the lobby.
        /// </summary>
        public void ExitLobby(Analytics.LobbyEndReason lobbyEndReason)
        {
            Kilogger.Info("LOBBY SERVICE :: EXIT LOBBY");

            serverConnection.LobbyExitedEvent += SS_OnLobbyExited;
            serverConnection.LobbyGameListEvent -= SS_OnGameListUpdated;
            lobbyChrono.Pause();
            IsInLobby = false;
            OnDisconnectedFromSS();
            // A failing exit request is only logged, so the LobbyStop event below is still sent.
            try
            {
                serverConnection.ExitLobbyRequest();
            }
            catch (Exception)
            {
                Kilogger.Error("LOBBY SERVICE :: ERROR WHILE DISCONNECTING FROM LOBBY");
            }

            AnalyticsService analyticsService = Services.Instance.GetService<AnalyticsService>();
            PlayersService playersService = Services.Instance.GetService<PlayersService>();
            // The counts come from PlayersService and from the last received game list.
            // timeActiveSec is the paused chronometer's total for this visit.
            analyticsService.SendEvent(new LobbyStop
            {
                lobbySessionId = SessionId,
                onlinePlayerCountAvailable = playersService.AvailablePlayersCount,
                onlinePlayerCountTotal = playersService.players.Count,
                onlineOpenTableCount = Games.Count,
                onlineOngoingMatchCount = 0,
                timeActiveSec = lobbyChrono.Time,
                endReason = lobbyEndReason
            });
        }

        /// <summary>
        /// One-shot: detaches itself, then raises OnLobbyExited.
        /// </summary>
        private void SS_OnLobbyExited(LobbyExitedRequest lobbyExitedRequest)
        {
            Kilogger.Debug("LOBBY SERVICE :: LOBBY EXITED");
            serverConnection.LobbyExitedEvent -= SS_OnLobbyExited;

            if (OnLobbyExited != null)
            {
                OnLobbyExited();
            }
        }

        /// <summary>
        /// Takes the server's list as the new Games and passes that same list to GameListUpdated
        /// listeners.
        /// </summary>
        private void SS_OnGameListUpdated(GameList gameList)
        {
            Kilogger.Debug("LOBBY SERVICE :: LOBBY GAMES UPDATED");
            this.Games = gameList.games;
            if (GameListUpdated != null)
            {
                GameListUpdated(this.Games);
            }
        }

        /// <summary>
        /// Owner data comes from the current profile and is sent serialized along with the
        /// configuration. Minimum and maximum players are both set to playersCount, so the table
        /// has a fixed size. The answer arrives later through OnMyGameCreated or
        /// OnGameCreationError.
        /// </summary>
        public void CreateGame(OnlineGameSettings gameSettings, Action<bool, OnlineGame> callback)
        {
            Kilogger.Debug("LOBBY SERVICE :: SENDING GAME CREATION REQUEST");

            ProfileService profileService = Services.Instance.GetService<ProfileService>();
            PerudoPlayerPregameData ownerDataPack = new PerudoPlayerPregameData();
            ownerDataPack.playerGlobalId = profileService.Profile.UserId;
            ownerDataPack.avatar = profileService.Profile.Avatar;
            ownerDataPack.cup = profileService.Profile.Cup;
            ownerDataPack.dice = profileService.Profile.Die;
            ownerDataPack.rankscore = profileService.Profile.Rankscore;
            ownerDataPack.isOwner = true;

            gameCreatedCallback = callback;
            // Removed before adding so a second request before the answer never attaches them twice.
            serverConnection.ErrorEvent -= OnGameCreationError;
            serverConnection.LobbyGameCreatedEvent -= OnMyGameCreated;
            serverConnection.ErrorEvent += OnGameCreationError;
            serverConnection.LobbyGameCreatedEvent += OnMyGameCreated;
            serverConnection.CreateOnlineGame(new GameConfiguration()
            {
                lurkable = false,
                min_karma = (int)gameSettings.karmaLevel,
                min_players = gameSettings.playersCount,
                max_players = gameSettings.playersCount,
                first_player = gameSettings.firstPlayer,
                game_mode = GameConfiguration.GameMode.DEFAULT,
                @private = gameSettings.isPrivate,
                name = gameSettings.gameName,
                rated = gameSettings.isRanked,
                timeout = gameSettings.playerClock,
                data = null,
                min_rankscore = 0,
                observable_by = GameConfiguration.Observers.EVERYBODY,
                require_first_user_data_round = false
            }, gameSettings.password, ownerDataPack.ToBytes());
        }

        /// <summary>
        /// Any ErrorEvent raised while a creation is pending lands here and ends it. Both creation
        /// handlers detach, and the stored callback gets false with no game.
        /// </summary>
        private void OnGameCreationError(ErrorRequest error)
        {
            Kilogger.Error(error);
            serverConnection.LobbyGameCreatedEvent -= OnMyGameCreated;
            serverConnection.ErrorEvent -= OnGameCreationError;
            if (gameCreatedCallback != null)
            {
                gameCreatedCallback(false, null);
            }
        }

        /// <summary>
        /// Success path: detaches both creation handlers and builds the OnlineGame from the
        /// returned details. It then reports TableStart with every slot counted as human. Finally
        /// it hands the game to OnlineGameService and moves it into the game room before calling
        /// back with true.
        /// </summary>
        private void OnMyGameCreated(LobbyGameCreatedRequest gameCreatedRequest)
        {
            Kilogger.Debug("LOBBY SERVICE :: GAME CREATED");
            serverConnection.LobbyGameCreatedEvent -= OnMyGameCreated;
            serverConnection.ErrorEvent -= OnGameCreationError;

            OnlineGame onlineGame = new OnlineGame(gameCreatedRequest.game.game_id, true, false, ssService.Player.w_w_w_id, MatchLaunchMethod.create);
            onlineGame.InitFromGameDetails(gameCreatedRequest.game);

            AnalyticsService analyticsService = Services.Instance.GetService<AnalyticsService>();
            analyticsService.SendEvent(new TableStart
            {
                lobbySessionId = SessionId,
                matchSessionId = onlineGame.gameId,
                launchMethod = TableLaunchMethod.create,
                playerCountSlots = onlineGame.gameConfiguration.max_players,
                playerCountHuman = onlineGame.gameConfiguration.max_players,
                playerCountAI = 0,
                playerClockSec = onlineGame.gameConfiguration.timeout,
                isAsynchronous = true,
                isPrivate = onlineGame.gameConfiguration.@private,
                isRanked = onlineGame.gameConfiguration.rated
            });

            OnlineGameService onlineGameService = Services.Instance.GetService<OnlineGameService>();
            onlineGameService.SetGame(onlineGame);
            onlineGameService.SetInGameRoom();

            if (gameCreatedCallback != null)
            {
                gameCreatedCallback(true, onlineGame);
            }
        }

        /// <summary>
        /// The game is registered with OnlineGameService before the request is sent, so
        /// JoinGameGranted and JoinGameDenied can work with CurrentGame. Unlike CreateGame, the
        /// pregame data here leaves isOwner unset.
        /// </summary>
        public void JoinGame(GameDetails game, string password, Action<bool, OnlineGame> callback)
        {
            Kilogger.Info("LOBBY SERVICE :: JOIN GAME");
            OnlineGame onlineGame = new OnlineGame(game.game_id, false, false, ssService.Player.w_w_w_id, MatchLaunchMethod.join);
            onlineGame.InitFromGameDetails(game);

            OnlineGameService onlineGameService = Services.Instance.GetService<OnlineGameService>();
            onlineGameService.SetGame(onlineGame);
            joinGameCallback = callback;

            ProfileService profileService = Services.Instance.GetService<ProfileService>();
            PerudoPlayerPregameData playerPregame = new PerudoPlayerPregameData();
            playerPregame.playerGlobalId = profileService.Profile.UserId;
            playerPregame.avatar = profileService.Profile.Avatar;
            playerPregame.cup = profileService.Profile.Cup;
            playerPregame.dice = profileService.Profile.Die;
            playerPregame.rankscore = profileService.Profile.Rankscore;

            // As in CreateGame, removing before adding keeps one subscription per handler, even if
            // JoinGame is called again before an answer arrives.
            serverConnection.LobbyJoinDeniedEvent -= JoinGameDenied;
            serverConnection.LobbyNewPlayerEvent -= JoinGameGranted;
            serverConnection.LobbyJoinDeniedEvent += JoinGameDenied;
            serverConnection.LobbyNewPlayerEvent += JoinGameGranted;
            serverConnection.LobbyJoinGameRequest(game.game_id, password, playerPregame.ToBytes());
        }

        /// <summary>
        /// The first LobbyNewPlayerEvent after the request is taken as the grant. Leaving the lobby
        /// is deferred to OnJoinedGameCreated, which runs once the current game raises
        /// Pregame_OnGameReady.
        /// </summary>
        private void JoinGameGranted(LobbyNewPlayerRequest lobbyNewPlayerRequest)
        {
            Kilogger.Info("LOBBY SERVICE :: GAME JOINED");
            serverConnection.LobbyJoinDeniedEvent -= JoinGameDenied;
            serverConnection.LobbyNewPlayerEvent -= JoinGameGranted;

            OnlineGameService onlineGameService = Services.Instance.GetService<OnlineGameService>();
            onlineGameService.SetInGameRoom();
            onlineGameService.CurrentGame.Pregame_OnGameReady += OnJoinedGameCreated;

            AnalyticsService analyticsService = Services.Instance.GetService<AnalyticsService>();
            analyticsService.SendEvent(new TableStart
            {
                lobbySessionId = SessionId,
                matchSessionId = onlineGameService.CurrentGame.gameId,
                launchMethod = TableLaunchMethod.join,
                playerCountSlots = onlineGameService.CurrentGame.gameConfiguration.max_players,
                playerCountHuman = onlineGameService.CurrentGame.gameConfiguration.max_players,
                playerCountAI = 0,
                playerClockSec = onlineGameService.CurrentGame.gameConfiguration.timeout,
                isAsynchronous = true,
                isPrivate = onlineGameService.CurrentGame.gameConfiguration.@private,
                isRanked = onlineGameService.CurrentGame.gameConfiguration.rated
            });

            if (joinGameCallback != null)
            {
                joinGameCallback(true, onlineGameService.CurrentGame);
            }
        }

        /// <summary>
        /// One-shot: unsubscribes, then clears IsInLobby and stops list updates. From here on,
        /// reconnects no longer re-enter the lobby.
        /// </summary>
        private void OnJoinedGameCreated()
        {
            OnlineGameService onlineGameService = Services.Instance.GetService<OnlineGameService>();
            onlineGameService.CurrentGame.Pregame_OnGameReady -= OnJoinedGameCreated;

            IsInLobby = false;
            StopListeningToServer();
        }

        /// <summary>
        /// Detaches both join handlers, lets OnlineGameService react through GameJoinDenied, and
        /// reports failure with no game.
        /// </summary>
        private void JoinGameDenied(LobbyJoinDeniedRequest joinDeniedRequest)
        {
            Kilogger.Warn("LOBBY SERVICE :: JOIN GAME DENIED " + joinDeniedRequest.cause);
            serverConnection.LobbyJoinDeniedEvent -= JoinGameDenied;
            serverConnection.LobbyNewPlayerEvent -= JoinGameGranted;

            OnlineGameService onlineGameService = Services.Instance.GetService<OnlineGameService>();
            onlineGameService.GameJoinDenied();

            if (joinGameCallback != null)
            {
                joinGameCallback(false, null);
            }
        }
    }

    /// <summary>
    /// An empty settings asset for this service. The attribute lets one be created from Unity's
    /// Create Assets menu.
    /// </summary>
    [CreateAssetMenu(menuName = "Perudo/Services/Lobby Service Data")]
    public class LobbyServiceData : ServiceData { }
}
