/*
 * One chat message item: it fills the name and text from a ChatEntryModel and forwards button
 * clicks through its OnClick event.
 */
using System;
using TorveLix.Perudo.PerudoServices.Chat;
using quarefen.VSS;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace TorveLix.Perudo.Commons.UI
{
    public class PlayerMessageView : View<ChatEntryModel>
    {
        [SerializeField]
        private TextMeshProUGUI message;
        [SerializeField]
        private TextMeshProUGUI playerName;
        [SerializeField]
        private Button button;
        [SerializeField]
        private Image background;

        public event Action OnClick;

        private void Awake()
        {
            // The button listener is added once. Handlers attached to OnClick later, such as
            // ChatView's, are reached through it.
            button.onClick.AddListener(() =>
            {
                OnClick?.Invoke();
            });
        }

        public override void Prepare(ChatEntryModel data)
        {
            base.Prepare(data);
            message.text = data.message;
            playerName.text = data.playerName;
        }

        public override void Show()
        {
            gameObject.SetActive(true);
            // Rebuilding the layout right after activation sizes the item to its new text at once,
            // instead of at the next layout pass.
            LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
        }

        public override void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
