/*
 * Placeholder at the end of the chat list while the local player's message is pending; it can
 * switch to a blocked notice instead.
 */
using TorveLix.Perudo.PerudoServices.Chat;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorveLix.Perudo.Commons.UI
{
    public class PlayerMessageLoadingView : quarefen.VSS.View<ChatEntryModel>
    {
        [SerializeField]
        private GameObject loading;
        public bool IsBlocked { get; private set; } = false;
        [SerializeField]
        private TextMeshProUGUI blockedText;

        public override void Show()
        {
            gameObject.SetActive(true);
            // Moving to the last sibling keeps the placeholder after every message already in the
            // list.
            transform.SetAsLastSibling();
            loading.SetActive(true);
            blockedText.gameObject.SetActive(false);
        }

        public override void Hide()
        {
            gameObject.SetActive(false);
        }

        internal void SetBlocked()
        {
            // Nothing here resets IsBlocked; ChatView relies on it to clone a fresh placeholder
            // instead of reusing a blocked one.
            IsBlocked = true;
            loading.SetActive(false);
            blockedText.gameObject.SetActive(true);
        }
    }
}
