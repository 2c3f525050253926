// Stands in for the game server's SDK: the protocol objects (com.zenmerix, com.zenmerix.async) that the
// server sends and the client fills in. Written from the callers in src/, not the vendor's code; field names
// as the callers use them.
using System.Collections.Generic;

namespace com.zenmerix
{
    /// <summary>A player as the server shows it: id is the per-game id (seat, from 1; 0 outside a game),
    /// w_w_w_id the account's user id.</summary>
    public class Player
    {
        public int id;
        public int w_w_w_id;
        public string name;
        public int nb_games;
        public int rank;
        public double rank_score;
        public int karma;
    }

    /// <summary>A lobby member, as listed in the lobby's player list.</summary>
    public class SmallPlayer
    {
        public int w_w_w_id;
        public string name;
        public int nb_games;
        public int rank;
        public double rank_score;
        public int karma;
    }

    /// <summary>One per ranked player in a game outcome, best first.</summary>
    public class PlayerRankingUpdate
    {
    }
}

namespace com.zenmerix.async
{
    using com.zenmerix;

    /// <summary>The authenticated session (opaque to the client).</summary>
    public class Session
    {
    }

    public enum ErrorCode
    {
        ALREADY_IN_LOBBY,
        JOIN_GAME_DENIED,
        COMMIT_FORMAT_INVALID,
        COMMIT_OUT_OF_SEQUENCE,
        COMMIT_STATE_MISMATCH,
        COMMIT_TURN_MISMATCH,
        COMMIT_TURN_OUT_OF_SEQUENCE,
        COMMIT_ILLEGAL_ACTION
    }

    /// <summary>
    /// A game's status. The server reports pending (open, waiting for players), InvitationPending (waiting
    /// for the invitees' answers), running (started), finished (game over), forfeited (ended by
    /// forfeits: fewer than two players left), aborted (an invitational game cancelled), cancelled (an open game left by all) and
    /// Declined (an invitee declined). preparing, ready, firstcontribution and Inactive are named by the
    /// client and not reported by this server.
    /// </summary>
    public enum GameStatus
    {
        pending,
        preparing,
        firstcontribution,
        ready,
        running,
        Inactive,
        finished,
        forfeited,
        aborted,
        cancelled,
        InvitationPending,
        Declined
    }

    public class GameConfiguration
    {
        public enum GameMode
        {
            DEFAULT,
            invitational,
            Informal,
            Asynchronous
        }

        public enum Observers
        {
            EVERYBODY,
            dont_know_know_nobody
        }

        public bool lurkable;
        public int min_karma;
        public int min_players;
        public int max_players;
        /// <summary>Per-game id of the player who plays first.</summary>
        public int first_player;
        public GameMode game_mode;
        public bool @private;
        public string name;
        public bool rated;
        /// <summary>Seconds a player has for each turn.</summary>
        public int timeout;
        public byte[] data;
        public int min_rankscore;
        public Observers observable_by;
        public bool require_first_user_data_round;
    }

    /// <summary>Data a player handed in when creating, joining or accepting a game.</summary>
    public class PlayerPregameData
    {
        public int player_id;
        public byte[] data;
    }

    public class GameDetails
    {
        public long game_id;
        public GameConfiguration configuration;
        public List<Player> players;
        public List<PlayerPregameData> user_data;
    }

    public class GameList
    {
        public List<GameDetails> games;
    }

    /// <summary>A turn clock, in milliseconds; an armed clock runs from timestamp (Unix ms).</summary>
    public class GameClock
    {
        public int duration;
        public bool armed;
        public bool paused;
        public int remaining;
        public long timestamp;
    }

    public class InvitationDetails
    {
        public class Confirmation
        {
            public int player_id;
            public bool accepted;
        }

        /// <summary>Per-game id of the inviter.</summary>
        public int invited_by;
        /// <summary>One per invitee who has answered.</summary>
        public List<Confirmation> confirmation;
    }

    public class StatusReport
    {
        public class PlayerClock
        {
            public int player_id;
            public GameClock clock;
        }

        public long game_id;
        public GameStatus status;
        public GameConfiguration configuration;
        public List<Player> players;
        /// <summary>The players' pregame data, until a state is committed.</summary>
        public List<PlayerPregameData> user_data;
        /// <summary>Null unless the game is invitational.</summary>
        public InvitationDetails invitation;
        /// <summary>The last committed state, null before the first commit.</summary>
        public byte[] data;
        public List<int> outcome_not_seen;
        public List<int> next_player_ids;
        public List<int> forfeiters;
        public List<int> left_players;
        public List<int> timed_out_players;
        /// <summary>Per-game id of the player whose turn it is (0 when none).</summary>
        public int turn_id;
        /// <summary>Per-game id of the player acting for turn_id when it is not that player (0 when none).</summary>
        public int active_player;
        public List<PlayerClock> clock;
    }

    public class ChatHistoryEntry
    {
        public string text;
        /// <summary>Unix time in milliseconds.</summary>
        public long timestamp;
        /// <summary>The sender's per-game id in a game's history, its w_w_w_id in the lobby's.</summary>
        public int player_id;
        public string from;
    }

    /// <summary>A list of players (buddies or ignores).</summary>
    public class AsyncPlayerList
    {
        public List<Player> player;
    }

    /// <summary>Names a player removed from a list by w_w_w_id.</summary>
    public class AsyncPlayerReference
    {
        public int player_id;
    }

    // Event payloads.

    public class ErrorRequest
    {
        public ErrorCode code;
        public string msg;
        public long game_id;
    }

    public class AsyncConnectedRequest
    {
        public Session session;
        public Player player;
    }

    public class AsyncConnectionErrorRequest
    {
        public string code;
    }

    public class PingRequest
    {
    }

    public class LobbyEnteredRequest
    {
    }

    public class LobbyExitedRequest
    {
    }

    public class LobbyGameCreatedRequest
    {
        public GameDetails game;
    }

    public class LobbyNewPlayerRequest
    {
        public GameDetails game;
        /// <summary>The joining player's w_w_w_id.</summary>
        public int joining_player;
    }

    public class LobbyJoinDeniedRequest
    {
        public string cause;
    }

    public class LobbyPlayerLeftGameRequest
    {
        public GameDetails game;
        public Player leaving_player;
    }

    public class GameCreatedRequest
    {
        public GameDetails details;
        /// <summary>Per-game id of the inviter for an invitation; 0 when the game starts.</summary>
        public int invited_by;
    }

    public class GameOutcomeRequest
    {
        public long game_id;
        public List<PlayerRankingUpdate> ranking_update;
    }

    public class PlayerTimeoutRequest
    {
        public long game_id;
        public int offender_id;
        public List<int> next_player_ids;
        public byte[] state;
    }

    public class PlayerReplacedRequest
    {
        public long game_id;
        public int player_id;
    }

    public class GameForfeitedRequest
    {
        public long game_id;
        /// <summary>True when the forfeit ended the game.</summary>
        public bool aborted;
        public int player_id;
    }

    public class GameAbortedRequest
    {
        public long game_id;
    }

    public class ClientDataRequest
    {
        public long game_id;
        public byte[] data;
    }

    public class ActionRequiredRequest
    {
        public long game_id;
        public List<int> next_player_ids;
        public byte[] state;
        public GameClock player_clock;
    }

    public class ActionCommitedRequest
    {
        public long game_id;
    }

    /// <summary>Per-game ids: in the game, connected elsewhere, not connected.</summary>
    public class PlayerPresenceUpdateRequest
    {
        public long game_id;
        public List<int> in_game;
        public List<int> present;
        public List<int> absent;
    }

    public class ClocksStatusRequest
    {
        public long game_id;
        public List<StatusReport.PlayerClock> clock;
    }

    public class AsyncBuddyListContentRequest
    {
        public AsyncPlayerList buddies;
    }

    public class AsyncBuddyAddedRequest
    {
        public Player added_buddy;
    }

    public class AsyncBuddyRemovedRequest
    {
        public AsyncPlayerReference removed_buddy;
    }

    /// <summary>A buddy connected or disconnected.</summary>
    public class AsyncBuddyPresencePartialUpdateRequest
    {
    }

    public class AsyncIgnoreListContentRequest
    {
        public AsyncPlayerList ignores;
    }

    public class AsyncIgnoreAddedRequest
    {
        public Player added_ignore;
    }

    public class AsyncIgnoreRemovedRequest
    {
        public AsyncPlayerReference removed_ignore;
    }

    public class InvitationAnsweredRequest
    {
        public Player invitee;
        public bool accept;
        public long game_id;
    }

    public class ClientChatRequest
    {
        /// <summary>0 for the lobby.</summary>
        public long game_id;
        public Player sender;
        public string text;
    }

    public class ClientChatBlockedRequest
    {
        public long game_id;
        public Player sender;
        public string text;
    }

    public class ClientChatHistoryRequest
    {
        public long game_id;
        public List<ChatHistoryEntry> entry;
    }
}
