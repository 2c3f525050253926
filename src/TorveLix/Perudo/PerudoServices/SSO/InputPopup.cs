/*
 * Shows a one-field text dialog and ties its buttons to the caller's callbacks. OK passes the
 * field's current text, while cancel and close both run onCancel, so the caller cannot tell which
 * one was pressed.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorveLix.Perudo.PerudoServices.SSO
{
    public class InputPopup : MonoBehaviour
    {
        [SerializeField]
        private TMP_InputField input;

        [SerializeField]
        private Button okButton;
        [SerializeField]
        private Button cancelButton;
        [SerializeField]
        private Button closeButton;


        public void Show(Action<string> onOk, Action onCancel)
        {
            this.gameObject.SetActive(true);
            
            // Old listeners are removed first, so each Show replaces the previous call's callbacks
            // rather than stacking them.
            okButton.onClick.RemoveAllListeners();
            okButton.onClick.AddListener(() =>
            {
                if (onOk != null)
                    onOk.Invoke(input.text);
            });
            
            cancelButton.onClick.RemoveAllListeners();
            cancelButton.onClick.AddListener(() =>
            {
                if (onCancel != null)
                    onCancel.Invoke();
            });
            
            // The close button reuses onCancel, so a null onCancel leaves both cancel and close
            // doing nothing.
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
