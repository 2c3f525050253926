/*
 * Base for a chat list of one entry type. The constructor looks up the chat service, which
 * subclasses use to send messages and request history. CanSend rejects empty messages.
 */
using System;

using quarefen.VSS;

namespace TorveLix.Perudo.PerudoServices.Chat
{
    public abstract class ChatModel<CE> : ListModel<CE> where CE : ChatEntryModel
    {
        protected ChatService chatService;

        public ChatModel():base()
        {
            this.chatService = Services.Instance.GetService<ChatService>();
        }
        
        protected bool CanSend(string message)
        {
            if (message.Length < 1)
            {
                return false;
            }
            return true;
        }
        
        public abstract void SendMessage(string message, Action onSent);
        public abstract void GetHistory();
    }
}
