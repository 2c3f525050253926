/*
 * A chat list bound to one game id. After CanSend passes, sending hands the id and text to the
 * chat service, and GetHistory asks for that game's entries. onSent runs as soon as the request is
 * handed off, not when the server confirms it.
 */
using System;

namespace TorveLix.Perudo.PerudoServices.Chat
{
    public class GameChatModel : ChatModel<GameChatEntry>
    {
        public readonly long gameId;
    
        public GameChatModel() : base()
        {
 
        }
    
        public GameChatModel(long gameId) : base()
        {
            this.gameId = gameId;
        }
    
        public override void SendMessage(string message, Action onSent)
        {
            if (!CanSend(message))
            {
                return;
            }
            chatService.SendMessage(gameId, message);
            if (onSent != null) onSent();
        }
    
        public override void GetHistory()
        {
            chatService.GetChatHistory(gameId);
        }
    }
}
