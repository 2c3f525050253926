/*
 * A lobby chat list that sends through the service's lobby overload after the empty-message check
 * and then calls onSent at once. It also requests lobby history, whose reply refills the service's
 * lobby list.
 */
using System;

namespace TorveLix.Perudo.PerudoServices.Chat
{
    public class LobbyChatModel : ChatModel<LobbyChatEntry>
    {
        public LobbyChatModel() : base() { }
    
        public override void SendMessage(string message, Action onSent)
        {
            if (!CanSend(message))
            {
                return;
            }
            chatService.SendMessage(message);
            if (onSent != null) onSent();
        }
    
        public override void GetHistory()
        {
            chatService.GetChatHistory();
        }
    }
}
