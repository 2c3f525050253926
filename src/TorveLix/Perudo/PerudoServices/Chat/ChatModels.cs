/*
 * Chat entry models: a shared base with id, date, sender, text and a blocked flag, plus game and
 * lobby variants that add the resolved sender.
 */
using quarefen.VSS;

using System;

namespace TorveLix.Perudo.PerudoServices.Chat
{
    public class ChatEntryModel : Model
    {
        public string entryId;
        public DateTime date;
        public int playerId;
        public string playerName;
        public string message;
        public bool blocked;
    }

    public class GameChatEntry : ChatEntryModel
    {
        public OnlineGamePlayer player;
    }

    public class LobbyChatEntry : ChatEntryModel
    {
        public LobbyPlayer player;
    }
}
