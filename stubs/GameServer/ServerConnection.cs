// Stands in for the game server's SDK (RentaBex PlayReal network plugin): the client's connection to the
// game server. Written from the callers in src/, not the vendor's code. No socket: requests go to the
// in-process server (RentaBex.PlayReal.Server.GameServer) and every answer and event arrives on the next
// frame (UnityEngine.Host.NextFrame). Several connections in one process are several players.
using System;
using System.Collections.Generic;
using com.zenmerix.async;
using RentaBex.PlayReal.Server;
using TorsaNix.Foundation;
using UnityEngine;

namespace RentaBex.PlayReal.Plugin.Network
{
    public class ServerConnection
    {
        /// <summary>Bumped whenever the link drops: answers queued before then are not delivered.</summary>
        private int link;

        /// <summary>The account this connection is (or was last) authenticated as.</summary>
        private int userId;
        private string loginName;
        private bool hasAccount;

        public ConnectionState ConnectionState { get; private set; }

        internal PlayerRecord Account { get; set; }
        internal bool InLobby { get; set; }
        /// <summary>The game the client says it is looking at (SwitchedToGameRequest), or null.</summary>
        internal long? SwitchedGame { get; set; }

        /// <summary>The parameters name no address here: the server is the one in this process.</summary>
        public ServerConnection(NetworkParameters parameters)
        {
            ConnectionState = ConnectionState.NotConnected;
        }

        #region Events

        public event Action ConnectedToServerEvent;
        public event Action DisconnectedFromServerEvent;
        public event Action ReconnectedToServerEvent;
        public event Action<ErrorRequest> ErrorEvent;
        public event Action<AsyncConnectedRequest> AsyncAuthenticatedEvent;
        public event Action<AsyncConnectionErrorRequest> AsyncAuhtenticationErrorEvent;
        public event Action<PingRequest> PingEvent;

        public event Action<GameList> LobbyGameListEvent;
        public event Action<LobbyEnteredRequest> LobbyEnteredEvent;
        public event Action<LobbyExitedRequest> LobbyExitedEvent;
        public event Action<LobbyGameCreatedRequest> LobbyGameCreatedEvent;
        public event Action<LobbyJoinDeniedRequest> LobbyJoinDeniedEvent;
        public event Action<LobbyNewPlayerRequest> LobbyNewPlayerEvent;
        public event Action<LobbyPlayerLeftGameRequest> LobbyPlayerLeftGameEvent;
        public event Action<List<com.zenmerix.SmallPlayer>> LobbyPlayerListEvent;

        public event Action<GameCreatedRequest> GameCreatedEvent;
        public event Action<StatusReport> GameStatusReportEvent;
        public event Action<List<StatusReport>> GameStatusReportAllEvent;
        public event Action<ActionRequiredRequest> ActionRequiredEvent;
        public event Action<ActionCommitedRequest> ActionCommitedEvent;
        public event Action<ClientDataRequest> ClientDataEvent;
        public event Action<GameAbortedRequest> GameAbortedEvent;
        public event Action<GameForfeitedRequest> GameForfeitedEvent;
        public event Action<GameOutcomeRequest> GameOutcomeEvent;
        public event Action<PlayerPresenceUpdateRequest> PlayerPresenceUpdatedEvent;
        public event Action<PlayerReplacedRequest> PlayerReplacedEvent;
        public event Action<PlayerTimeoutRequest> PlayerTimeoutEvent;
        public event Action<ClocksStatusRequest> ClocksStatusEvent;

        public event Action<AsyncBuddyAddedRequest> AsyncBuddyAddedEvent;
        public event Action<AsyncBuddyListContentRequest> AsyncBuddyListContentEvent;
        public event Action<AsyncBuddyPresencePartialUpdateRequest> AsyncBuddyPresencePartialUpdateEvent;
        public event Action<AsyncBuddyRemovedRequest> AsyncBuddyRemovedEvent;
        public event Action<AsyncIgnoreListContentRequest> AsyncIgnoreListContentEvent;
        public event Action<AsyncIgnoreAddedRequest> AsyncIgnoreAddedEvent;
        public event Action<AsyncIgnoreRemovedRequest> AsyncIgnoreRemovedEvent;
        public event Action<InvitationAnsweredRequest> InvitationAnsweredEvent;

        public event Action<ClientChatRequest> ClientChatEvent;
        public event Action<ClientChatBlockedRequest> ClientChatBlockedEvent;
        public event Action<ClientChatHistoryRequest> ClientChatHistoryEvent;

        #endregion

        #region Connection

        public void Connect()
        {
            if (ConnectionState >= ConnectionState.Connected)
                return;
            ConnectionState = ConnectionState.WaitingConnection;
            Post(() =>
            {
                ConnectionState = ConnectionState.Connected;
                ConnectedToServerEvent?.Invoke();
            });
        }

        /// <summary>Authenticates as the account signed in on the account server (TorsaNix).</summary>
        public void AuthenticateUser()
        {
            var user = CoreApplication.Instance.OAuthGate.UserDetails;
            if (user == null)
                Authenticate(false, 0, null);
            else
                Authenticate(true, user.UserId, user.LoginName);
        }

        /// <summary>
        /// For tests: authenticates this connection as the given account (user id and login name of the
        /// account server), so a test can play other seats with connections of its own.
        /// </summary>
        public void AuthenticateUser(int userId, string loginName)
        {
            Authenticate(true, userId, loginName);
        }

        private void Authenticate(bool signedIn, int id, string login)
        {
            if (ConnectionState < ConnectionState.Connected || !signedIn)
            {
                string code = ConnectionState < ConnectionState.Connected ? "NOT_CONNECTED" : "NOT_SIGNED_IN";
                Post(() => AsyncAuhtenticationErrorEvent?.Invoke(new AsyncConnectionErrorRequest { code = code }));
                return;
            }
            if (Account != null)
                GameServer.Instance.Detach(this);
            ConnectionState = ConnectionState.WaitingAuthentication;
            userId = id;
            loginName = login;
            hasAccount = true;
            Post(() =>
            {
                GameServer.Instance.Attach(this, userId, loginName);
                ConnectionState = ConnectionState.Authenticated;
                AsyncAuthenticatedEvent?.Invoke(new AsyncConnectedRequest
                {
                    session = new Session(),
                    player = GameServer.Instance.ToPlayer(Account, 0)
                });
            });
        }

        /// <summary>Drops the link; the client hears DisconnectedFromServerEvent on the next frame.</summary>
        public void Disconnect()
        {
            if (ConnectionState < ConnectionState.WaitingConnection)
                return;
            Drop();
            Post(() => DisconnectedFromServerEvent?.Invoke());
        }

        /// <summary>Connects again and authenticates as the account it last had, then ReconnectedToServerEvent.</summary>
        public void Reconnect()
        {
            if (ConnectionState >= ConnectionState.WaitingConnection)
                Drop();
            ConnectionState = ConnectionState.WaitingConnection;
            Post(() =>
            {
                ConnectionState = ConnectionState.Connected;
                if (hasAccount)
                {
                    GameServer.Instance.Attach(this, userId, loginName);
                    ConnectionState = ConnectionState.Authenticated;
                }
                ReconnectedToServerEvent?.Invoke();
            });
        }

        public void Dispose()
        {
            if (ConnectionState >= ConnectionState.WaitingConnection)
                Drop();
        }

        /// <summary>Answered with PingEvent while connected; a ping on a dropped link gets no answer.</summary>
        public void PingToServer()
        {
            if (ConnectionState >= ConnectionState.Connected)
                Post(() => PingEvent?.Invoke(new PingRequest()));
        }

        private void Drop()
        {
            link++;
            ConnectionState = ConnectionState.NotConnected;
            if (Account != null)
                GameServer.Instance.Detach(this);
            Account = null;
            InLobby = false;
            SwitchedGame = null;
        }

        /// <summary>The server was reset: the link is gone, silently.</summary>
        internal void Cut()
        {
            link++;
            ConnectionState = ConnectionState.NotConnected;
            Account = null;
            InLobby = false;
            SwitchedGame = null;
        }

        private GameServer Server
        {
            get
            {
                if (ConnectionState != ConnectionState.Authenticated)
                    throw new InvalidOperationException("Not authenticated on the game server");
                return GameServer.Instance;
            }
        }

        #endregion

        #region Requests

        public void EnterLobbyRequest() { Server.EnterLobby(this); }
        public void ExitLobbyRequest() { Server.ExitLobby(this); }

        public void CreateOnlineGame(GameConfiguration configuration, string password, byte[] ownerData)
        {
            Server.CreateGame(this, configuration, password, ownerData);
        }

        public void LobbyJoinGameRequest(long gameId, string password, byte[] data) { Server.JoinGame(this, gameId, password, data); }
        public void LobbyLeaveGameRequest(long gameId) { Server.LeaveGame(this, gameId); }

        public void CreateInvitationGame(GameConfiguration configuration, List<int> invitees, byte[] ownerData)
        {
            Server.CreateInvitationGame(this, configuration, invitees, ownerData);
        }

        public void AcceptInvitation(long gameId, byte[] data) { Server.AnswerInvitation(this, gameId, true, data); }
        public void DeclineInvitation(long gameId) { Server.AnswerInvitation(this, gameId, false, null); }

        /// <summary>Status reports of all the games the account plays in (GameStatusReportAllEvent).</summary>
        public void WhatsNewPussycat() { Server.ReportAll(this); }
        /// <summary>Status report of one game (GameStatusReportEvent).</summary>
        public void WhatsNewPussycat(long gameId) { Server.Report(this, gameId); }

        public void SwitchedToGameRequest(long? gameId) { Server.SwitchToGame(this, gameId); }

        public void CommitAction(long gameId, int playerId, List<int> nextPlayerIds, byte[] state)
        {
            Server.Commit(this, gameId, playerId, nextPlayerIds, state);
        }

        public void MultiCastDataRequest(long gameId, List<int> playerIds, byte[] data) { Server.MultiCastData(this, gameId, playerIds, data); }
        public void GetClocksRequest(long gameId) { Server.Clocks(this, gameId); }

        public void GameOverRequest(long gameId, List<Common.Plugin.Utils.Tuple<int, int>> scores, byte[] state, bool rated)
        {
            Server.GameOver(this, gameId, scores, state, rated);
        }

        public void GameOutcomeConfirmationRequest(long gameId, int playerId) { Server.ConfirmOutcome(this, gameId, playerId); }
        public void GameForfeitRequest(long gameId) { Server.Forfeit(this, gameId); }
        public void LeaveSyncGameRequest(long gameId) { Server.LeaveSyncGame(this, gameId); }

        public void AsyncBuddyListRequest() { Server.BuddyList(this); }
        public void AddBuddy(int userId) { Server.AddBuddy(this, userId); }
        public void RemoveBuddy(int userId) { Server.RemoveBuddy(this, userId); }
        public void AsyncIgnoreListRequest() { Server.IgnoreList(this); }
        public void AddToIgnore(int userId) { Server.AddIgnore(this, userId); }
        public void RemoveFromIgnore(int userId) { Server.RemoveIgnore(this, userId); }

        /// <summary>Chat to the lobby (gameId null or 0) or to a game's players.</summary>
        public void MultiCastChatRequest(string text, long? gameId) { Server.Chat(this, text, gameId ?? 0); }
        public void GetChatHistoryRequest(long? gameId) { Server.ChatHistory(this, gameId ?? 0); }

        #endregion

        #region Delivery (called by the server)

        /// <summary>Runs the action on the next frame, unless the link dropped in between.</summary>
        private void Post(Action raise)
        {
            int at = link;
            Host.NextFrame(() =>
            {
                if (at == link)
                    raise();
            });
        }

        internal void SendError(ErrorCode code, string msg, long gameId) { Post(() => ErrorEvent?.Invoke(new ErrorRequest { code = code, msg = msg, game_id = gameId })); }
        internal void SendGameList(GameList list) { Post(() => LobbyGameListEvent?.Invoke(list)); }
        internal void SendLobbyEntered() { Post(() => LobbyEnteredEvent?.Invoke(new LobbyEnteredRequest())); }
        internal void SendLobbyExited() { Post(() => LobbyExitedEvent?.Invoke(new LobbyExitedRequest())); }
        internal void SendLobbyGameCreated(LobbyGameCreatedRequest r) { Post(() => LobbyGameCreatedEvent?.Invoke(r)); }
        internal void SendJoinDenied(LobbyJoinDeniedRequest r) { Post(() => LobbyJoinDeniedEvent?.Invoke(r)); }
        internal void SendNewPlayer(LobbyNewPlayerRequest r) { Post(() => LobbyNewPlayerEvent?.Invoke(r)); }
        internal void SendPlayerLeft(LobbyPlayerLeftGameRequest r) { Post(() => LobbyPlayerLeftGameEvent?.Invoke(r)); }
        internal void SendLobbyPlayers(List<com.zenmerix.SmallPlayer> r) { Post(() => LobbyPlayerListEvent?.Invoke(r)); }
        internal void SendGameCreated(GameCreatedRequest r) { Post(() => GameCreatedEvent?.Invoke(r)); }
        internal void SendStatus(StatusReport r) { Post(() => GameStatusReportEvent?.Invoke(r)); }
        internal void SendStatusAll(List<StatusReport> r) { Post(() => GameStatusReportAllEvent?.Invoke(r)); }
        internal void SendActionRequired(ActionRequiredRequest r) { Post(() => ActionRequiredEvent?.Invoke(r)); }
        internal void SendActionCommited(ActionCommitedRequest r) { Post(() => ActionCommitedEvent?.Invoke(r)); }
        internal void SendData(ClientDataRequest r) { Post(() => ClientDataEvent?.Invoke(r)); }
        internal void SendGameAborted(GameAbortedRequest r) { Post(() => GameAbortedEvent?.Invoke(r)); }
        internal void SendGameForfeited(GameForfeitedRequest r) { Post(() => GameForfeitedEvent?.Invoke(r)); }
        internal void SendOutcome(GameOutcomeRequest r) { Post(() => GameOutcomeEvent?.Invoke(r)); }
        internal void SendPresence(PlayerPresenceUpdateRequest r) { Post(() => PlayerPresenceUpdatedEvent?.Invoke(r)); }
        internal void SendPlayerTimeout(PlayerTimeoutRequest r) { Post(() => PlayerTimeoutEvent?.Invoke(r)); }
        internal void SendClocks(ClocksStatusRequest r) { Post(() => ClocksStatusEvent?.Invoke(r)); }
        internal void SendBuddyAdded(AsyncBuddyAddedRequest r) { Post(() => AsyncBuddyAddedEvent?.Invoke(r)); }
        internal void SendBuddyList(AsyncBuddyListContentRequest r) { Post(() => AsyncBuddyListContentEvent?.Invoke(r)); }
        internal void SendBuddyPresence() { Post(() => AsyncBuddyPresencePartialUpdateEvent?.Invoke(new AsyncBuddyPresencePartialUpdateRequest())); }
        internal void SendBuddyRemoved(AsyncBuddyRemovedRequest r) { Post(() => AsyncBuddyRemovedEvent?.Invoke(r)); }
        internal void SendIgnoreList(AsyncIgnoreListContentRequest r) { Post(() => AsyncIgnoreListContentEvent?.Invoke(r)); }
        internal void SendIgnoreAdded(AsyncIgnoreAddedRequest r) { Post(() => AsyncIgnoreAddedEvent?.Invoke(r)); }
        internal void SendIgnoreRemoved(AsyncIgnoreRemovedRequest r) { Post(() => AsyncIgnoreRemovedEvent?.Invoke(r)); }
        internal void SendInvitationAnswered(InvitationAnsweredRequest r) { Post(() => InvitationAnsweredEvent?.Invoke(r)); }
        internal void SendChat(ClientChatRequest r) { Post(() => ClientChatEvent?.Invoke(r)); }
        internal void SendChatBlocked(ClientChatBlockedRequest r) { Post(() => ClientChatBlockedEvent?.Invoke(r)); }
        internal void SendChatHistory(ClientChatHistoryRequest r) { Post(() => ClientChatHistoryEvent?.Invoke(r)); }

        #endregion
    }
}
