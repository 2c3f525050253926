/*
 * Runs the lobby chat on top of ChatView. Prepare sends submitted input to the lobby chat model,
 * listens for player list updates, new entries and clears, and then asks the model for its
 * history. An entry with a player becomes a message whose click toggles that player's info. An
 * entry without one is added with no click action. Every LobbyPlayer seen is kept in players, so
 * the ShowPlayerInfo handler can be detached from each one in OnDestroy.
 */
using TorveLix.Perudo.Commons.UI;
using TorveLix.Perudo.PerudoServices;
using TorveLix.Perudo.PerudoServices.Chat;
using quarefen.VSS;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TorveLix.Perudo.Menu.Online
{
    public class LobbyChatView : ChatView
    {
        PlayersService playersService;
        LobbyChatModel lobbyChatModel;

        List<LobbyPlayer> players = new List<LobbyPlayer>();

        public override void Prepare()
        {
            base.Prepare();

            playersService = Services.Instance.GetService<PlayersService>();
            lobbyChatModel = Services.Instance.GetService<ChatService>().LobbyChat;

            // Clearing the listeners first leaves a single Submit listener, however many times
            // Prepare runs.
            input.onSubmit.RemoveAllListeners();
            input.onSubmit.AddListener(Submit);


            // Each handler is removed before it is added, so a repeated Prepare never attaches it
            // twice.
            playersService.OnPlayersUpdated -= UpdatePlayers;
            lobbyChatModel.OnElementAdded -= NewPlayerMessage;
            playersService.OnPlayersUpdated += UpdatePlayers;
            lobbyChatModel.OnElementAdded += NewPlayerMessage;

            lobbyChatModel.OnClear -= Clear;
            lobbyChatModel.OnClear += Clear;

            // History is requested only after every handler above is in place.
            lobbyChatModel.GetHistory();
        }

        void OnDestroy()
        {
            // Both services are null if Prepare never ran, so each is checked before its handlers
            // are removed.
            if (lobbyChatModel)
            {
                lobbyChatModel.OnClear -= Clear;
                lobbyChatModel.OnElementAdded -= NewPlayerMessage;
            }
                
            if (playersService)
            {
                playersService.OnPlayersUpdated -= UpdatePlayers;
            }

            players.ForEach((LobbyPlayer player) =>
            {
                player.OnToggleInfos -= ShowPlayerInfo;
            });
        }

        void UpdatePlayers(List<LobbyPlayer> players)
        {
            // Players only in a previous list are kept, with their ShowPlayerInfo handler, so their
            // earlier messages still open their info, and OnDestroy releases them all.
            this.players = this.players.Union(players).ToList();

            // Remove-then-add keeps exactly one ShowPlayerInfo handler on every player, including
            // those already handled by earlier updates.
            this.players.ForEach((LobbyPlayer player) => {
                player.OnToggleInfos -= ShowPlayerInfo;
                player.OnToggleInfos += ShowPlayerInfo;
            });
        }

        //Callbacks

        void NewPlayerMessage(LobbyChatEntry chatEntry)
        {
            // The player's ToggleInfos method becomes the message's click action.
            if (chatEntry.player)
            {
                NewClickablePlayerMessage(chatEntry, chatEntry.player.ToggleInfos);
            }
            else
            {
                NewClickablePlayerMessage(chatEntry, null);
            }
        }

        void Submit(string text)
        {
            // ChatView's OnSubmit is handed to the model as the callback to run once the message
            // is sent.
            lobbyChatModel.SendMessage(text, OnSubmit);
        }
    }
}
