/*
 * Runs the in-game chat on top of ChatView. Prepare wires the toggle and submit handlers, then
 * attaches to the ChatService's chat model for this game and requests its history. Each new
 * message is shown as a clickable entry and fades in a notification dot while the chat is hidden;
 * showing the chat fades the dot out. OnDestroy detaches from the model's events.
 */
using TorveLix.Perudo.Commons.UI;
using TorveLix.Perudo.PerudoServices;
using TorveLix.Perudo.PerudoServices.Chat;
using DG.Tweening;
using quarefen.tools;
using quarefen.VSS;
using UnityEngine;
using UnityEngine.UI;

namespace TorveLix.Perudo.Game.UI
{
    public class GameChat : ChatView
    {
        [Header("Toggle")]
        [SerializeField]

        private Button toggleButton;
        [SerializeField]
        private Image toggleNotif;
        private GameChatModel gameChatModel;
        public void Prepare(GameUIData data)
        {
            base.Prepare();
            toggleButton.onClick.RemoveAllListeners();
            toggleButton.onClick.AddListener(Toggle);

            // Removing before adding keeps exactly one subscription however many times Prepare
            // runs.
            OnShowChanged -= ToggleNotif;
            OnShowChanged += ToggleNotif;


            input.onEndEdit.RemoveAllListeners();
            // Cleared before adding, as for the toggle, so each Prepare call leaves one Submit
            // listener.
            input.onSubmit.RemoveAllListeners();
            input.onSubmit.AddListener(Submit);



            // The chat model is looked up by gameId, so this view follows only that game's chat.
            gameChatModel = quarefen.VSS.Services.Instance.GetService<ChatService>().GetGameChat(data.gameId);

            // The same remove-then-add pattern keeps a single handler on the model's events across
            // repeated Prepare calls.
            gameChatModel.OnElementAdded -= NewPlayerMessage;
            gameChatModel.OnElementAdded += NewPlayerMessage;
            gameChatModel.OnClear -= Clear;
            gameChatModel.OnClear += Clear;
            gameChatModel.GetHistory();
            profileService = quarefen.VSS.Services.Instance.GetService<ProfileService>();

        }

        private void OnDestroy()
        {
            // The model is tested through its implicit bool conversion, so nothing is detached if
            // Prepare never ran.
            if (gameChatModel)
            {
                gameChatModel.OnElementAdded -= NewPlayerMessage;
                gameChatModel.OnClear -= Clear;
            }
        }

        private void Submit(string text)
        {
            gameChatModel.SendMessage(text, OnSubmit);

        }

        /// <summary>
        /// Only showing the panel acts here: the dot is cleared, and NewPlayerMessage lights it
        /// again for messages that arrive while hidden.
        /// </summary>
        private void ToggleNotif(bool isPanelShown)
        {
            if (isPanelShown)
            {
                toggleNotif.DOFade(0, 0.2f);

            }
        }

        private void NewPlayerMessage(GameChatEntry chatEntry)
        {
            // Messages that arrive while the panel is open are added without lighting the dot.
            if (!IsShown)
            {
                toggleNotif.DOFade(1, 0.2f);
            }
            NewClickablePlayerMessage(chatEntry, null);
        }



    }
}
