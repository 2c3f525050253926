// Stands in for the game server behind the RentaBex / com.zenmerix SDK, written from the callers in src/,
// not the vendor's code: accounts' players, lobby, games, turns, chat, buddies and invitations kept in
// memory, in this process. Connections (ServerConnection) call it; it answers through them on the next
// frame. A connection is the player of the account it authenticated as (w_w_w_id = the account's user id).
using System;
using System.Collections.Generic;
using System.Linq;
using com.zenmerix;
using com.zenmerix.async;
using RentaBex.PlayReal.Plugin.Network;
using Score = RentaBex.Common.Plugin.Utils.Tuple<int, int>;

namespace RentaBex.PlayReal.Server
{
    /// <summary>What the server keeps about an account that has connected.</summary>
    internal class PlayerRecord
    {
        public int UserId;
        public string Name;
        public int NbGames;
        public double RankScore;
        /// <summary>0-100; nothing lowers it here.</summary>
        public int Karma = 100;
        public readonly List<int> Buddies = new List<int>();
        public readonly List<int> Ignores = new List<int>();
    }

    internal class Seat
    {
        /// <summary>Per-game player id, from 1.</summary>
        public int Id;
        public PlayerRecord Player;
        public byte[] UserData;
        /// <summary>An invitee's answer; null until answered.</summary>
        public bool? Answer;
        public bool Forfeited;
        public bool Left;
    }

    internal class ChatLine
    {
        public int SenderId;
        public ChatHistoryEntry Entry;
    }

    internal class Game
    {
        public long Id;
        public GameConfiguration Config;
        public string Password;
        public bool Invitational;
        public int InvitedBy;
        public GameStatus Status;
        public readonly List<Seat> Seats = new List<Seat>();
        public byte[] Data;
        public List<int> NextPlayerIds = new List<int>();
        public int TurnId;
        public int ActivePlayer;
        public DateTime TurnStart;
        public List<int> OutcomeNotSeen = new List<int>();
        public readonly List<ChatLine> Chat = new List<ChatLine>();

        public Seat this[int seatId] => Seats.Find(s => s.Id == seatId);
        public Seat SeatOf(PlayerRecord player) => Seats.Find(s => s.Player == player);
        public bool IsFull => Seats.Count >= Config.max_players;
        public bool IsLive => Status == GameStatus.pending || Status == GameStatus.InvitationPending || Status == GameStatus.running;
    }

    public sealed class GameServer
    {
        public static GameServer Instance { get; } = new GameServer();

        /// <summary>The game this server hosts, under its account server name: rated outcomes go to its rankings there.</summary>
        private const string AccountGame = "PeruBlack";

        private readonly List<ServerConnection> connections = new List<ServerConnection>();
        private readonly Dictionary<int, PlayerRecord> players = new Dictionary<int, PlayerRecord>();
        private readonly List<Game> games = new List<Game>();
        private readonly List<ChatLine> lobbyChat = new List<ChatLine>();
        private long nextGameId = 1;

        private GameServer() { }

        /// <summary>For tests: empties the server; every connection is dropped silently.</summary>
        public static void Reset()
        {
            GameServer s = Instance;
            foreach (ServerConnection c in s.connections.ToArray())
                c.Cut();
            s.connections.Clear();
            s.players.Clear();
            s.games.Clear();
            s.lobbyChat.Clear();
            s.nextGameId = 1;
        }

        #region Connections

        internal void Attach(ServerConnection connection, int userId, string name)
        {
            if (!players.TryGetValue(userId, out PlayerRecord record))
                players[userId] = record = new PlayerRecord { UserId = userId };
            record.Name = name;
            connection.Account = record;
            connections.Add(connection);
            BuddyPresence(record);
            PresenceChanged(record);
        }

        internal void Detach(ServerConnection connection)
        {
            PlayerRecord record = connection.Account;
            connections.Remove(connection);
            connection.Account = null;
            if (connection.InLobby)
            {
                connection.InLobby = false;
                LobbyPlayersChanged();
            }
            connection.SwitchedGame = null;
            BuddyPresence(record);
            PresenceChanged(record);
        }

        private IEnumerable<ServerConnection> ConnectionsOf(PlayerRecord player)
        {
            return connections.Where(c => c.Account == player).ToList();
        }

        private IEnumerable<ServerConnection> ConnectionsOf(Game game)
        {
            return game.Seats.SelectMany(s => ConnectionsOf(s.Player)).ToList();
        }

        private void BuddyPresence(PlayerRecord record)
        {
            foreach (ServerConnection c in connections.Where(c => c.Account.Buddies.Contains(record.UserId)).ToList())
                c.SendBuddyPresence();
        }

        #endregion

        #region Players

        internal Player ToPlayer(PlayerRecord record, int seatId)
        {
            return new Player
            {
                id = seatId,
                w_w_w_id = record.UserId,
                name = record.Name,
                nb_games = record.NbGames,
                rank = Rank(record),
                rank_score = record.RankScore,
                karma = record.Karma
            };
        }

        private SmallPlayer ToSmallPlayer(PlayerRecord record)
        {
            return new SmallPlayer
            {
                w_w_w_id = record.UserId,
                name = record.Name,
                nb_games = record.NbGames,
                rank = Rank(record),
                rank_score = record.RankScore,
                karma = record.Karma
            };
        }

        private int Rank(PlayerRecord record)
        {
            return 1 + players.Values.Count(p => p.RankScore > record.RankScore);
        }

        #endregion

        #region Lobby

        internal void EnterLobby(ServerConnection connection)
        {
            if (connection.InLobby)
            {
                connection.SendError(ErrorCode.ALREADY_IN_LOBBY, "Already in the lobby", 0);
                return;
            }
            connection.InLobby = true;
            connection.SendLobbyEntered();
            connection.SendGameList(OpenGames());
            LobbyPlayersChanged();
        }

        internal void ExitLobby(ServerConnection connection)
        {
            bool wasIn = connection.InLobby;
            connection.InLobby = false;
            connection.SendLobbyExited();
            if (wasIn)
                LobbyPlayersChanged();
        }

        private IEnumerable<ServerConnection> LobbyMembers()
        {
            return connections.Where(c => c.InLobby).ToList();
        }

        private GameList OpenGames()
        {
            return new GameList
            {
                games = games.Where(g => !g.Invitational && g.Status == GameStatus.pending).Select(Details).ToList()
            };
        }

        private void LobbyGamesChanged()
        {
            foreach (ServerConnection c in LobbyMembers())
                c.SendGameList(OpenGames());
        }

        private void LobbyPlayersChanged()
        {
            List<PlayerRecord> present = LobbyMembers().Select(c => c.Account).Distinct().ToList();
            foreach (ServerConnection c in LobbyMembers())
                c.SendLobbyPlayers(present.Select(ToSmallPlayer).ToList());
        }

        #endregion

        #region Open games: create, join, leave, start

        private Game Find(long gameId)
        {
            return games.Find(g => g.Id == gameId);
        }

        private GameDetails Details(Game game)
        {
            return new GameDetails
            {
                game_id = game.Id,
                configuration = game.Config,
                players = game.Seats.Select(s => ToPlayer(s.Player, s.Id)).ToList(),
                user_data = PregameData(game)
            };
        }

        private static List<PlayerPregameData> PregameData(Game game)
        {
            return game.Seats.Where(s => s.UserData != null)
                .Select(s => new PlayerPregameData { player_id = s.Id, data = s.UserData }).ToList();
        }

        private static GameConfiguration Copy(GameConfiguration c)
        {
            return new GameConfiguration
            {
                lurkable = c.lurkable, min_karma = c.min_karma, min_players = c.min_players, max_players = c.max_players,
                first_player = c.first_player, game_mode = c.game_mode, @private = c.@private, name = c.name,
                rated = c.rated, timeout = c.timeout, data = c.data, min_rankscore = c.min_rankscore,
                observable_by = c.observable_by, require_first_user_data_round = c.require_first_user_data_round
            };
        }

        private Game NewGame(GameConfiguration configuration, PlayerRecord owner, byte[] ownerData)
        {
            var game = new Game { Id = nextGameId++, Config = Copy(configuration) };
            game.Seats.Add(new Seat { Id = 1, Player = owner, UserData = ownerData });
            games.Add(game);
            return game;
        }

        internal void CreateGame(ServerConnection connection, GameConfiguration configuration, string password, byte[] ownerData)
        {
            Game game = NewGame(configuration, connection.Account, ownerData);
            game.Password = password;
            game.Status = GameStatus.pending;
            connection.SendLobbyGameCreated(new LobbyGameCreatedRequest { game = Details(game) });
            LobbyGamesChanged();
            if (game.IsFull)
                Start(game);
        }

        internal void JoinGame(ServerConnection connection, long gameId, string password, byte[] data)
        {
            Game game = Find(gameId);
            string cause = null;
            if (game == null || game.Invitational)
                cause = "No such game";
            else if (game.Status != GameStatus.pending)
                cause = "The game is not open";
            else if (game.SeatOf(connection.Account) != null)
                cause = "Already in the game";
            else if (game.IsFull)
                cause = "The game is full";
            else if (game.Config.@private && password != game.Password)
                cause = "Wrong password";
            if (cause != null)
            {
                connection.SendJoinDenied(new LobbyJoinDeniedRequest { cause = cause });
                return;
            }

            int seatId = 1;
            while (game[seatId] != null)
                seatId++;
            game.Seats.Add(new Seat { Id = seatId, Player = connection.Account, UserData = data });
            game.Seats.Sort((a, b) => a.Id.CompareTo(b.Id));

            foreach (ServerConnection c in ConnectionsOf(game))
                c.SendNewPlayer(new LobbyNewPlayerRequest { game = Details(game), joining_player = connection.Account.UserId });
            LobbyGamesChanged();
            if (game.IsFull)
                Start(game);
        }

        internal void LeaveGame(ServerConnection connection, long gameId)
        {
            Game game = Find(gameId);
            Seat seat = game?.SeatOf(connection.Account);
            if (seat == null)
                return;
            if (game.Invitational || game.Status != GameStatus.pending)
            {
                Forfeit(connection, gameId);
                return;
            }

            List<ServerConnection> told = ConnectionsOf(game).ToList();
            game.Seats.Remove(seat);
            if (game.Seats.Count == 0)
                game.Status = GameStatus.cancelled;
            foreach (ServerConnection c in told)
                c.SendPlayerLeft(new LobbyPlayerLeftGameRequest { game = Details(game), leaving_player = ToPlayer(seat.Player, seat.Id) });
            LobbyGamesChanged();
            PresenceChanged(game);
        }

        /// <summary>Seats are full: the game runs, the first player's turn starts.</summary>
        private void Start(Game game)
        {
            game.Status = GameStatus.running;
            game.TurnId = game[game.Config.first_player] != null ? game.Config.first_player : game.Seats[0].Id;
            game.TurnStart = DateTime.UtcNow;
            foreach (ServerConnection c in ConnectionsOf(game))
                c.SendGameCreated(new GameCreatedRequest { details = Details(game), invited_by = 0 });
            if (!game.Invitational)
                LobbyGamesChanged();
            PresenceChanged(game);
        }

        #endregion

        #region Invitations

        internal void CreateInvitationGame(ServerConnection connection, GameConfiguration configuration, List<int> invitees, byte[] ownerData)
        {
            List<int> ids = invitees ?? new List<int>();
            if (ids.Any(id => !players.ContainsKey(id) || id == connection.Account.UserId) || ids.Distinct().Count() != ids.Count)
            {
                connection.SendError(ErrorCode.JOIN_GAME_DENIED, "Unknown or repeated invitee", 0);
                return;
            }

            Game game = NewGame(configuration, connection.Account, ownerData);
            game.Invitational = true;
            game.InvitedBy = 1;
            game.Status = GameStatus.InvitationPending;
            foreach (int id in ids)
                game.Seats.Add(new Seat { Id = game.Seats.Count + 1, Player = players[id] });

            foreach (ServerConnection c in ConnectionsOf(game))
                c.SendGameCreated(new GameCreatedRequest { details = Details(game), invited_by = game.InvitedBy });
        }

        internal void AnswerInvitation(ServerConnection connection, long gameId, bool accept, byte[] data)
        {
            Game game = Find(gameId);
            Seat seat = game?.SeatOf(connection.Account);
            if (seat == null || !game.Invitational || game.Status != GameStatus.InvitationPending
                || seat.Id == game.InvitedBy || seat.Answer.HasValue)
            {
                connection.SendError(ErrorCode.JOIN_GAME_DENIED, "The invitation is not open", gameId);
                return;
            }

            seat.Answer = accept;
            if (accept)
                seat.UserData = data;
            else
                game.Status = GameStatus.Declined;

            foreach (ServerConnection c in ConnectionsOf(game))
                c.SendInvitationAnswered(new InvitationAnsweredRequest { invitee = ToPlayer(seat.Player, seat.Id), accept = accept, game_id = game.Id });

            if (accept && game.Seats.All(s => s.Id == game.InvitedBy || s.Answer == true))
                Start(game);
        }

        #endregion

        #region Status reports, presence, clocks

        private StatusReport StatusOf(Game game)
        {
            return new StatusReport
            {
                game_id = game.Id,
                status = game.Status,
                configuration = game.Config,
                players = game.Seats.Select(s => ToPlayer(s.Player, s.Id)).ToList(),
                user_data = game.Data == null ? PregameData(game) : new List<PlayerPregameData>(),
                invitation = game.Invitational
                    ? new InvitationDetails
                    {
                        invited_by = game.InvitedBy,
                        confirmation = game.Seats.Where(s => s.Answer.HasValue)
                            .Select(s => new InvitationDetails.Confirmation { player_id = s.Id, accepted = s.Answer.Value }).ToList()
                    }
                    : null,
                data = game.Data,
                outcome_not_seen = new List<int>(game.OutcomeNotSeen),
                next_player_ids = new List<int>(game.NextPlayerIds),
                forfeiters = game.Seats.Where(s => s.Forfeited).Select(s => s.Id).ToList(),
                left_players = game.Seats.Where(s => s.Left).Select(s => s.Id).ToList(),
                timed_out_players = new List<int>(),
                turn_id = game.TurnId,
                active_player = game.ActivePlayer,
                clock = ClocksOf(game)
            };
        }

        internal void Report(ServerConnection connection, long gameId)
        {
            Game game = Find(gameId);
            if (game != null)
                connection.SendStatus(StatusOf(game));
        }

        internal void ReportAll(ServerConnection connection)
        {
            connection.SendStatusAll(games.Where(g => g.SeatOf(connection.Account) != null).Select(StatusOf).ToList());
        }

        /// <summary>A turn clock: the timeout (seconds) for each turn, armed for the player whose turn it is.</summary>
        private static GameClock ClockOf(Game game, Seat seat)
        {
            int duration = game.Config.timeout * 1000;
            bool armed = game.Status == GameStatus.running && seat.Id == game.TurnId;
            int elapsed = (int)Math.Min(int.MaxValue, (DateTime.UtcNow - game.TurnStart).TotalMilliseconds);
            return new GameClock
            {
                duration = duration,
                armed = armed,
                paused = game.Status != GameStatus.running,
                remaining = armed ? Math.Max(0, duration - elapsed) : duration,
                timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
            };
        }

        private static List<StatusReport.PlayerClock> ClocksOf(Game game)
        {
            return game.Seats.Select(s => new StatusReport.PlayerClock { player_id = s.Id, clock = ClockOf(game, s) }).ToList();
        }

        internal void Clocks(ServerConnection connection, long gameId)
        {
            Game game = Find(gameId);
            if (game != null)
                connection.SendClocks(new ClocksStatusRequest { game_id = game.Id, clock = ClocksOf(game) });
        }

        internal void SwitchToGame(ServerConnection connection, long? gameId)
        {
            Game previous = connection.SwitchedGame.HasValue ? Find(connection.SwitchedGame.Value) : null;
            connection.SwitchedGame = gameId;
            Game game = gameId.HasValue ? Find(gameId.Value) : null;
            Seat seat = game?.SeatOf(connection.Account);
            if (seat != null)
                seat.Left = false;
            if (previous != null && previous != game)
                PresenceChanged(previous);
            PresenceChanged(game);
        }

        internal void LeaveSyncGame(ServerConnection connection, long gameId)
        {
            Game game = Find(gameId);
            Seat seat = game?.SeatOf(connection.Account);
            if (seat == null)
                return;
            seat.Left = true;
            if (connection.SwitchedGame == gameId)
                connection.SwitchedGame = null;
            PresenceChanged(game);
        }

        private void PresenceChanged(PlayerRecord record)
        {
            foreach (Game game in games.Where(g => g.SeatOf(record) != null).ToList())
                PresenceChanged(game);
        }

        /// <summary>Tells a live game's players who is in the game, connected elsewhere, or not connected.</summary>
        private void PresenceChanged(Game game)
        {
            if (game == null || !game.IsLive)
                return;
            var inGame = new List<int>();
            var present = new List<int>();
            var absent = new List<int>();
            foreach (Seat seat in game.Seats)
            {
                List<ServerConnection> own = ConnectionsOf(seat.Player).ToList();
                if (own.Any(c => c.SwitchedGame == game.Id))
                    inGame.Add(seat.Id);
                else if (own.Count > 0)
                    present.Add(seat.Id);
                else
                    absent.Add(seat.Id);
            }
            foreach (ServerConnection c in ConnectionsOf(game))
                c.SendPresence(new PlayerPresenceUpdateRequest
                {
                    game_id = game.Id,
                    in_game = new List<int>(inGame),
                    present = new List<int>(present),
                    absent = new List<int>(absent)
                });
        }

        #endregion

        #region Play: commits, data, forfeit, game over

        internal void Commit(ServerConnection connection, long gameId, int playerId, List<int> nextPlayerIds, byte[] state)
        {
            Game game = Find(gameId);
            Seat seat = game?.SeatOf(connection.Account);
            if (seat == null || seat.Forfeited)
            {
                connection.SendError(ErrorCode.COMMIT_ILLEGAL_ACTION, "Not a player of this game", gameId);
                return;
            }
            if (game.Status != GameStatus.running)
            {
                connection.SendError(ErrorCode.COMMIT_OUT_OF_SEQUENCE, "The game is not running", gameId);
                return;
            }
            if (playerId != game.TurnId || (seat.Id != playerId && seat.Id != game.ActivePlayer))
            {
                connection.SendError(ErrorCode.COMMIT_TURN_MISMATCH, "Not this player's turn", gameId);
                return;
            }
            if (state == null || nextPlayerIds == null || nextPlayerIds.Count == 0 || nextPlayerIds.Any(id => game[id] == null))
            {
                connection.SendError(ErrorCode.COMMIT_FORMAT_INVALID, "A commit needs a state and the next players", gameId);
                return;
            }

            game.Data = state;
            game.NextPlayerIds = new List<int>(nextPlayerIds);
            game.TurnId = nextPlayerIds[0];
            game.TurnStart = DateTime.UtcNow;
            connection.SendActionCommited(new ActionCommitedRequest { game_id = game.Id });
            RequireAction(game);
        }

        /// <summary>
        /// Hands the turn to game.TurnId: ActionRequired to that player; if they forfeited, the next player
        /// still in the game plays for them (PlayerTimeout to that player, who is then the active player).
        /// </summary>
        private void RequireAction(Game game)
        {
            game.ActivePlayer = 0;
            Seat turn = game[game.TurnId];
            if (turn == null)
                return;
            if (!turn.Forfeited)
            {
                foreach (ServerConnection c in ConnectionsOf(turn.Player))
                    c.SendActionRequired(new ActionRequiredRequest
                    {
                        game_id = game.Id,
                        next_player_ids = new List<int>(game.NextPlayerIds),
                        state = game.Data,
                        player_clock = ClockOf(game, turn)
                    });
                return;
            }

            Seat substitute = game.NextPlayerIds.Select(id => game[id]).Concat(game.Seats)
                .FirstOrDefault(s => s != null && !s.Forfeited);
            if (substitute == null)
                return;
            game.ActivePlayer = substitute.Id;
            if (game.Data != null)
                foreach (ServerConnection c in ConnectionsOf(substitute.Player))
                    c.SendPlayerTimeout(new PlayerTimeoutRequest
                    {
                        game_id = game.Id,
                        offender_id = turn.Id,
                        next_player_ids = new List<int>(game.NextPlayerIds),
                        state = game.Data
                    });
        }

        internal void MultiCastData(ServerConnection connection, long gameId, List<int> playerIds, byte[] data)
        {
            Game game = Find(gameId);
            if (game == null || playerIds == null)
                return;
            foreach (Seat seat in playerIds.Distinct().Select(id => game[id]).Where(s => s != null))
                foreach (ServerConnection c in ConnectionsOf(seat.Player))
                    c.SendData(new ClientDataRequest { game_id = game.Id, data = data });
        }

        internal void Forfeit(ServerConnection connection, long gameId)
        {
            Game game = Find(gameId);
            Seat seat = game?.SeatOf(connection.Account);
            if (seat == null)
                return;
            switch (game.Status)
            {
                case GameStatus.pending:
                    LeaveGame(connection, gameId);
                    break;

                case GameStatus.InvitationPending:
                    // An invitational game needs everyone: a player who cancels aborts it.
                    seat.Forfeited = true;
                    game.Status = GameStatus.aborted;
                    foreach (ServerConnection c in ConnectionsOf(game).Where(c => c.Account != seat.Player))
                        c.SendGameAborted(new GameAbortedRequest { game_id = game.Id });
                    break;

                case GameStatus.running:
                    if (seat.Forfeited)
                        return;
                    // The forfeiter's seat is played by the others from now on; with fewer than two
                    // players left the game ends.
                    seat.Forfeited = true;
                    bool ended = game.Seats.Count(s => !s.Forfeited) < 2;
                    if (ended)
                    {
                        game.Status = GameStatus.forfeited;
                        game.TurnId = 0;
                        game.ActivePlayer = 0;
                    }
                    foreach (ServerConnection c in ConnectionsOf(game))
                        c.SendGameForfeited(new GameForfeitedRequest { game_id = game.Id, aborted = ended, player_id = seat.Id });
                    if (ended)
                        foreach (Seat left in game.Seats.Where(s => !s.Forfeited))
                            foreach (ServerConnection c in ConnectionsOf(left.Player))
                                c.SendGameAborted(new GameAbortedRequest { game_id = game.Id });
                    else if (game.TurnId == seat.Id || game.ActivePlayer == seat.Id)
                        RequireAction(game);
                    break;

                case GameStatus.finished:
                    // Declining to see the outcome.
                    game.OutcomeNotSeen.Remove(seat.Id);
                    break;
            }
        }

        internal void GameOver(ServerConnection connection, long gameId, List<Score> scores, byte[] state, bool rated)
        {
            Game game = Find(gameId);
            Seat seat = game?.SeatOf(connection.Account);
            if (seat == null || game.Status != GameStatus.running)
            {
                connection.SendError(ErrorCode.COMMIT_OUT_OF_SEQUENCE, "The game is not running", gameId);
                return;
            }

            game.Status = GameStatus.finished;
            if (state != null)
                game.Data = state;
            game.TurnId = 0;
            game.ActivePlayer = 0;
            game.NextPlayerIds = new List<int>();
            game.OutcomeNotSeen = game.Seats.Where(s => !s.Forfeited).Select(s => s.Id).ToList();

            List<Score> ranking = (scores ?? new List<Score>()).Where(s => game[s.Item1] != null).OrderByDescending(s => s.Item2).ToList();
            foreach (Seat s in game.Seats)
                s.Player.NbGames++;
            if (rated)
                foreach (Score score in ranking)
                {
                    PlayerRecord player = game[score.Item1].Player;
                    player.RankScore += score.Item2;
                    TorsaNix.Server.AccountServer.Instance.RecordScore(player.UserId, AccountGame, (int)player.RankScore);
                }

            foreach (ServerConnection c in ConnectionsOf(game))
                c.SendOutcome(new GameOutcomeRequest { game_id = game.Id, ranking_update = ranking.Select(s => new PlayerRankingUpdate()).ToList() });
        }

        internal void ConfirmOutcome(ServerConnection connection, long gameId, int playerId)
        {
            Game game = Find(gameId);
            if (game != null && game.SeatOf(connection.Account) != null)
                game.OutcomeNotSeen.Remove(playerId);
        }

        #endregion

        #region Buddies and ignores

        private AsyncPlayerList ListOf(List<int> ids)
        {
            return new AsyncPlayerList { player = ids.Where(players.ContainsKey).Select(id => ToPlayer(players[id], 0)).ToList() };
        }

        internal void BuddyList(ServerConnection connection)
        {
            connection.SendBuddyList(new AsyncBuddyListContentRequest { buddies = ListOf(connection.Account.Buddies) });
        }

        internal void IgnoreList(ServerConnection connection)
        {
            connection.SendIgnoreList(new AsyncIgnoreListContentRequest { ignores = ListOf(connection.Account.Ignores) });
        }

        /// <summary>Adds a known player other than oneself; true when the list changed.</summary>
        private bool AddTo(List<int> list, PlayerRecord owner, int userId)
        {
            if (!players.ContainsKey(userId) || userId == owner.UserId || list.Contains(userId))
                return false;
            list.Add(userId);
            return true;
        }

        internal void AddBuddy(ServerConnection connection, int userId)
        {
            PlayerRecord me = connection.Account;
            if (AddTo(me.Buddies, me, userId))
                foreach (ServerConnection c in ConnectionsOf(me))
                    c.SendBuddyAdded(new AsyncBuddyAddedRequest { added_buddy = ToPlayer(players[userId], 0) });
        }

        internal void RemoveBuddy(ServerConnection connection, int userId)
        {
            PlayerRecord me = connection.Account;
            if (me.Buddies.Remove(userId))
                foreach (ServerConnection c in ConnectionsOf(me))
                    c.SendBuddyRemoved(new AsyncBuddyRemovedRequest { removed_buddy = new AsyncPlayerReference { player_id = userId } });
        }

        internal void AddIgnore(ServerConnection connection, int userId)
        {
            PlayerRecord me = connection.Account;
            if (AddTo(me.Ignores, me, userId))
                foreach (ServerConnection c in ConnectionsOf(me))
                    c.SendIgnoreAdded(new AsyncIgnoreAddedRequest { added_ignore = ToPlayer(players[userId], 0) });
        }

        internal void RemoveIgnore(ServerConnection connection, int userId)
        {
            PlayerRecord me = connection.Account;
            if (me.Ignores.Remove(userId))
                foreach (ServerConnection c in ConnectionsOf(me))
                    c.SendIgnoreRemoved(new AsyncIgnoreRemovedRequest { removed_ignore = new AsyncPlayerReference { player_id = userId } });
        }

        #endregion

        #region Chat

        /// <summary>
        /// Sends the text to the lobby's members (gameId 0) or to the game's players, the sender included.
        /// A recipient who ignores the sender does not get it, and the sender then gets it back as blocked
        /// instead of its own copy.
        /// </summary>
        internal void Chat(ServerConnection connection, string text, long gameId)
        {
            PlayerRecord sender = connection.Account;
            List<ServerConnection> recipients;
            List<ChatLine> history;
            int seatId = 0;
            if (gameId == 0)
            {
                recipients = LobbyMembers().ToList();
                history = lobbyChat;
            }
            else
            {
                Game game = Find(gameId);
                if (game == null)
                    return;
                recipients = ConnectionsOf(game).ToList();
                history = game.Chat;
                seatId = game.SeatOf(sender)?.Id ?? 0;
            }
            Player from = ToPlayer(sender, seatId);

            bool blocked = false;
            foreach (ServerConnection c in recipients.Where(c => c != connection).Distinct())
            {
                if (c.Account.Ignores.Contains(sender.UserId))
                    blocked = true;
                else
                    c.SendChat(new ClientChatRequest { game_id = gameId, sender = from, text = text });
            }
            if (blocked)
                connection.SendChatBlocked(new ClientChatBlockedRequest { game_id = gameId, sender = from, text = text });
            else
                connection.SendChat(new ClientChatRequest { game_id = gameId, sender = from, text = text });

            history.Add(new ChatLine
            {
                SenderId = sender.UserId,
                Entry = new ChatHistoryEntry
                {
                    text = text,
                    timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                    player_id = gameId == 0 ? sender.UserId : seatId,
                    from = sender.Name
                }
            });
        }

        /// <summary>The lobby's (gameId 0) or a game's chat, without the lines of players the asker ignores.</summary>
        internal void ChatHistory(ServerConnection connection, long gameId)
        {
            List<ChatLine> history = gameId == 0 ? lobbyChat : Find(gameId)?.Chat;
            if (history == null)
                return;
            connection.SendChatHistory(new ClientChatHistoryRequest
            {
                game_id = gameId,
                entry = history.Where(l => !connection.Account.Ignores.Contains(l.SenderId)).Select(l => l.Entry).ToList()
            });
        }

        #endregion
    }
}
