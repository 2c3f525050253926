/*
 * Shows a login dialog. OK hands onOk the login and password field texts, read at click time, and
 * cancel runs onCancel.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorveLix.Perudo.PerudoServices.SSO
{
    public class LoginPopup : MonoBehaviour
    {
        [SerializeField]
        private TMP_InputField login;
        [SerializeField]
        private TMP_InputField password;

        [SerializeField]
        private Button okButton;
        [SerializeField]
        private Button cancelButton;

        public void Show(Action<string, string> onOk, Action onCancel)
        {
            this.gameObject.SetActive(true);
            
            // Each Show clears earlier listeners so only the latest callbacks fire.
            okButton.onClick.RemoveAllListeners();
            okButton.onClick.AddListener(() =>
            {
                if (onOk != null)
                    onOk.Invoke(login.text, password.text);
            });
            
            cancelButton.onClick.RemoveAllListeners();
            cancelButton.onClick.AddListener(() =>
            {
                if (onCancel != null)
                    onCancel.Invoke();
            });
        }

        /// <summary>
        /// Listeners stay bound after hiding until the next Show replaces them.
        /// </summary>
        public void Hide()
        {
            this.gameObject.SetActive(false);
        }
    }
}
