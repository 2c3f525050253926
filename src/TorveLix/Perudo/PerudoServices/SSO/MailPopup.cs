/*
 * Shows an email dialog. OK gives onOk the typed address and the newsletter toggle's state, both
 * read when it is clicked, while cancel and close both call onCancel.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorveLix.Perudo.PerudoServices.SSO
{
    public class MailPopup : MonoBehaviour
    {
        [SerializeField]
        private TMP_InputField mailInput;
        [SerializeField]
        private Toggle newsletter;

        [SerializeField]
        private Button okButton;
        [SerializeField]
        private Button cancelButton;
        [SerializeField]
        private Button closeButton;


        public void Show(Action<string, bool> onOk, Action onCancel)
        {
            this.gameObject.SetActive(true);
            
            // Listeners are cleared before binding, so repeated Show calls leave one handler per
            // button.
            okButton.onClick.RemoveAllListeners();
            okButton.onClick.AddListener(() =>
            {
                // newsletter.isOn is read at click time, so a change made after Show but before OK
                // is passed on.
                if (onOk != null)
                    onOk.Invoke(mailInput.text, newsletter.isOn);
            });

            cancelButton.onClick.RemoveAllListeners();
            cancelButton.onClick.AddListener(() =>
            {
                if (onCancel != null)
                    onCancel.Invoke();
            });
            
            // Close behaves exactly like cancel, including doing nothing when onCancel is null.
            closeButton.onClick.RemoveAllListeners();
            closeButton.onClick.AddListener(() =>
            {
                if (onCancel != null)
                    onCancel.Invoke();
            });
        }

        public void Hide()
        {
            this.gameObject.SetActive(false);
        }
    }
}
