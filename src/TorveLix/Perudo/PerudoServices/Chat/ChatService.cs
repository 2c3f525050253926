/*
 * Routes chat between the server connection and two cached chat lists, one for the lobby and one
 * for the current game. DoInit ties connect and reconnect to WireChats and disconnect to
 * UnwireChats. Incoming chat, blocked and history events go to the game list when game_id is
 * nonzero and matches the cached game; when game_id is zero they go to the lobby list. Outgoing
 * messages first have emote patterns turned into sprite tags, then are multicast with a null game
 * id for the lobby or the game id.
 */
using UnityEngine;

using quarefen.utils;
using quarefen.VSS;

using RentaBex.PlayReal.Plugin.Network;
using com.zenmerix.@async;
using System.Collections.Generic;
using System;
using System.Text.RegularExpressions;

namespace TorveLix.Perudo.PerudoServices.Chat
{
    public class ChatService : Service<ChatServiceData>
    {
        private ScalableServerService scalableService;
        private ServerConnection serverConnection;
    
        private LobbyChatModel lobbyChat;
        /// <summary>
        /// Reading this property creates the model when the field tests false. The handlers check
        /// through the property and then use the field, which that read has filled.
        /// </summary>
        public LobbyChatModel LobbyChat
        {
            get
            {
                if (!lobbyChat)
                {
                    lobbyChat = new LobbyChatModel();
                }
                return lobbyChat;
            }
        }
    
        /// <summary>
        /// Only one game chat is held at a time; GetGameChat replaces it.
        /// </summary>
        private GameChatModel gameChat;
    
        public ChatService() : base()
        {
    
        }
    
        /// <summary>
        /// Returns the cached chat when its gameId matches. Otherwise it destroys the old chat and
        /// creates a new one, so asking for game 7 while game 5 is cached discards game 5's list.
        /// After that, the handlers drop events for game 5.
        /// </summary>
        public GameChatModel GetGameChat(long gameId)
        {
            if (gameChat && gameChat.gameId == gameId)
            {
                return gameChat;
            }
            if (gameChat)
            {
                gameChat.Destroy();
                gameChat = null;
            }
            if (!gameChat)
            {
                gameChat = new GameChatModel(gameId);
            }
            return gameChat;
        }
    
        protected override void DoInit()
        {
            scalableService = Services.Instance.GetService<ScalableServerService>();
            serverConnection = scalableService.ServerConnection;
            // Reconnecting rewires too. WireChats unwires first, so repeated connects do not stack
            // handlers.
            scalableService.OnConnectedToSS += WireChats;
            scalableService.OnReconnectedToSS += WireChats;
            scalableService.OnDisconnectedToSS += UnwireChats;
            // Already connected means no connect event will arrive, so the handlers are wired now.
            if (scalableService.IsConnectedToSS)
            {
                WireChats();
            }
        }
    
        private void WireChats()
        {
            // Removing before adding keeps a single subscription of each handler.
            UnwireChats();
            Kilogger.Info("CHAT SERVICE :: WIRE CHATS");
            serverConnection.ClientChatEvent += SS_OnClientChatEvent;
            serverConnection.ClientChatBlockedEvent += SS_OnClientChatBlockedEvent;
            serverConnection.ClientChatHistoryEvent += SS_OnClientChatHistoryEvent;
        }
    
        private void UnwireChats()
        {
            Kilogger.Info("CHAT SERVICE :: UNWIRE CHATS");
            serverConnection.ClientChatEvent -= SS_OnClientChatEvent;
            serverConnection.ClientChatBlockedEvent -= SS_OnClientChatBlockedEvent;
            serverConnection.ClientChatHistoryEvent -= SS_OnClientChatHistoryEvent;
        }

        /// <summary>
        /// Applies every emote regex in list order, each to the output of the previous one. Matches
        /// become a sprite tag with that emote's index; index 3, for example, gives
        /// &lt;sprite="Emotes" index=3&gt;.
        /// </summary>
        string ReplaceRegEx (string message)
        {
            foreach (var emote in data.emotes)
            {
                message = emote.Regex.Replace(message, "<sprite=\"Emotes\" index="+emote.idSprite+">");

            }
            return message;
        }

        private void SS_OnClientChatHistoryEvent(ClientChatHistoryRequest chatHistoryRequest)
        {
            Kilogger.Info("CHAT SERVICE :: ON CHAT HISTORY");
            if (chatHistoryRequest.game_id != 0)
            {
                if (!gameChat || gameChat.gameId != chatHistoryRequest.game_id)
                {
                    Kilogger.Warn("CHAT SERVICE :: DROPPING CHAT HISTORY BCZ THIS IS NOT THE CURRENT GAME CHAT");
                    return;
                }
                List<GameChatEntry> list = new List<GameChatEntry>();
                OnlineGameService onlineGameService = Services.Instance.GetService<OnlineGameService>();
                // History replaces the list rather than adding to it: the list is cleared, then
                // filled in one AddRange.
                gameChat.Clear();
                foreach (ChatHistoryEntry ssChatEntry in chatHistoryRequest.entry)
                {
                    // entryId concatenates player id and timestamp text, e.g. player 42 at 1700
                    // gives "421700". A game's history gives the sender's in-game id; playerId
                    // holds its global id, as in live entries.
                    var sender = onlineGameService.CurrentGame[ssChatEntry.player_id];
                    // A sender not found in the current game gives playerId 0 and a null player.
                    GameChatEntry gameChatEntry = new GameChatEntry()
                    {
                        message = ssChatEntry.text,
                        date = DateTimeHelper.TimestampMillisecondsToLocaDateTime(ssChatEntry.timestamp),
                        entryId = ssChatEntry.player_id + ssChatEntry.timestamp.ToString(),
                        playerId = sender?.globalId ?? 0,
                        playerName = ssChatEntry.from,
                        blocked = false,
                        player = sender
                    };
                    list.Add(gameChatEntry);
                }
                gameChat.AddRange(list);
            }
            else
            {
                if (!LobbyChat)
                {
                    Kilogger.Warn("CHAT SERVCICE :: DROPPING CHAT HISTORY BCZ THERE IS NO LOBBY CHAT");
                    return;
                }
                List<LobbyChatEntry> list = new List<LobbyChatEntry>();
                PlayersService playersService = Services.Instance.GetService<PlayersService>();
                lobbyChat.Clear();
                foreach(var ssChatEntry in chatHistoryRequest.entry)
                {
                    // Lobby history ids are already global, so player_id is stored as is and
                    // matched against globalId; player stays null when nobody matches.
                    LobbyChatEntry lobbyChatEntry = new LobbyChatEntry()
                    {
                        message = ssChatEntry.text,
                        date = DateTimeHelper.TimestampMillisecondsToLocaDateTime(ssChatEntry.timestamp),
                        entryId = ssChatEntry.player_id + ssChatEntry.timestamp.ToString(),
                        playerId = ssChatEntry.player_id,
                        playerName = ssChatEntry.from,
                        blocked = false,
                        player = playersService.players.Find((p) => p.globalId == ssChatEntry.player_id)
                    };
                    list.Add(lobbyChatEntry);
                }
                lobbyChat.AddRange(list);
            }
        }
    
        private void SS_OnClientChatBlockedEvent(ClientChatBlockedRequest chatBlockedRequest)
        {
            Kilogger.Warn("CHAT SERVICE :: CHAT ENTRY WAS REJECTED");
            if (chatBlockedRequest.game_id != 0)
            {
                if (!gameChat || gameChat.gameId != chatBlockedRequest.game_id)
                {
                    Kilogger.Warn("CHAT SERVICE :: DROPPING CHAT BLOCKED BCZ THIS IS NOT THE CURRENT GAME CHAT");
                    return;
                }
                OnlineGameService onlineGameService = Services.Instance.GetService<OnlineGameService>();
                // Blocked and live entries take a local timestamp and an id of current ticks
                // followed by w_w_w_id, which differs from the id scheme used for history entries.
                GameChatEntry gameChatEntry = new GameChatEntry()
                {
                    blocked = true,
                    date = DateTime.Now,
                    entryId = DateTime.Now.Ticks.ToString() + chatBlockedRequest.sender.w_w_w_id,
                    message = chatBlockedRequest.text,
                    playerId = chatBlockedRequest.sender.w_w_w_id,
                    playerName = chatBlockedRequest.sender.name,
                    player = onlineGameService.CurrentGame[chatBlockedRequest.sender.id]
                };
                gameChat.Add(gameChatEntry);
            }
            else
            {
                if (!LobbyChat)
                {
                    Kilogger.Warn("CHAT SERVCICE :: DROPPING CHAT BLOCKED BCZ THERE IS NO LOBBY CHAT");
                    return;
                }
                PlayersService playersService = Services.Instance.GetService<PlayersService>();
                LobbyChatEntry lobbyChatEntry = new LobbyChatEntry()
                {
                    blocked = true,
                    date = DateTime.Now,
                    entryId = DateTime.Now.Ticks.ToString() + chatBlockedRequest.sender.w_w_w_id,
                    message = chatBlockedRequest.text,
                    playerId = chatBlockedRequest.sender.w_w_w_id,
                    playerName = chatBlockedRequest.sender.name,
                    player = playersService.players.Find((p) => (p.globalId == chatBlockedRequest.sender.w_w_w_id))
                };            
                lobbyChat.Add(lobbyChatEntry);
            }
        }
    
        private void SS_OnClientChatEvent(ClientChatRequest chatRequest)
        {
            Kilogger.Info("CHAT SERVICE :: CHAT ENTRY RECEIVED");
            if (chatRequest.game_id != 0)
            {
                if (!gameChat || gameChat.gameId != chatRequest.game_id)
                {
                    Kilogger.Warn("CHAT SERVICE :: DROPPING CHAT REQUEST BCZ THIS IS NOT THE CURRENT GAME CHAT");
                    return;
                }
                OnlineGameService onlineGameService = Services.Instance.GetService<OnlineGameService>();
                // Built like a blocked entry, except blocked is false.
                GameChatEntry gameChatEntry = new GameChatEntry()
                {
                    blocked = false,
                    date = DateTime.Now,
                    entryId = DateTime.Now.Ticks.ToString() + chatRequest.sender.w_w_w_id,
                    message = chatRequest.text,
                    playerId = chatRequest.sender.w_w_w_id,
                    playerName = chatRequest.sender.name,
                    player = onlineGameService.CurrentGame[chatRequest.sender.id]
                };
                gameChat.Add(gameChatEntry);
            }
            else
            {
                if (!LobbyChat)
                {
                    Kilogger.Warn("CHAT SERVCICE :: DROPPING CHAT REQUEST BCZ THERE IS NO LOBBY CHAT");
                    return;
                }
                PlayersService playersService = Services.Instance.GetService<PlayersService>();
                LobbyChatEntry lobbyChatEntry = new LobbyChatEntry()
                {
                    blocked = false,
                    date = DateTime.Now,
                    entryId = DateTime.Now.Ticks.ToString() + chatRequest.sender.w_w_w_id,
                    message = chatRequest.text,
                    playerId = chatRequest.sender.w_w_w_id,
                    playerName = chatRequest.sender.name,
                    player = playersService.players.Find((p)=> (p.globalId == chatRequest.sender.w_w_w_id))
                };
                lobbyChat.Add(lobbyChatEntry);
            }
        }
    
        private void RetrieveChats()
        {
            if (gameChat) GetChatHistory(gameChat.gameId);
            if (lobbyChat) GetChatHistory();
        }
    
        /// <summary>
        /// Sends a lobby message; the null game id marks it as lobby. The empty check is done by
        /// the models' CanSend, not here.
        /// </summary>
        public void SendMessage(string message)
        {
            Kilogger.Info("CHAT SERVICE :: SEND LOBBY CHAT ENTRY");
            string messageToSend = ReplaceRegEx(message);
            serverConnection.MultiCastChatRequest(messageToSend, null);
        }
    
        /// <summary>
        /// Works like the lobby send, but tagged with gameId.
        /// </summary>
        public void SendMessage(long gameId, string message)
        {
            Kilogger.Info("CHAT SERVICE :: SEND GAME CHAT ENTRY");
            string messageToSend = ReplaceRegEx(message);
            serverConnection.MultiCastChatRequest(messageToSend, gameId);
        }
    
        /// <summary>
        /// The reply arrives later through SS_OnClientChatHistoryEvent, which replaces the lobby
        /// list.
        /// </summary>
        public void GetChatHistory()
        {
            Kilogger.Info("CHAT SERVICE :: GET LOBBY CHAT HISTORY");
            serverConnection.GetChatHistoryRequest(null);
        }
    
        /// <summary>
        /// The reply is dropped unless gameId still matches the cached game chat when it arrives.
        /// </summary>
        public void GetChatHistory(long gameId)
        {
            Kilogger.Info("CHAT SERVICE :: GET GAME CHAT HISTORY");
            serverConnection.GetChatHistoryRequest(gameId);
        }
    }
}
