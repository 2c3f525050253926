/*
 * A popup asking the user to answer an invitation. InvitationVD carries the game and inviter names
 * that fill a localized message. InvitationView maps its three buttons to the callbacks: ok
 * submits true, no submits false, and cancel calls the separate cancel action.
 */
using quarefen.VSS;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorveLix.Perudo.PerudoServices.Invite
{
    public class InvitationVD
    {
        public string gameName;
        public string inviterName;
    }

    public class InvitationView : FormView<InvitationVD, bool>
    {
        [SerializeField]
        private TextMeshProUGUI message;
        [SerializeField]
        private Button ok;
        [SerializeField]
        private Button no;
        [SerializeField]
        private Button cancel;

        public override void Prepare(InvitationVD data)
        {
            base.Prepare(data);

            LanguageService languageService = Services.Instance.GetService<LanguageService>();
            // The names fill the localized string's arguments in this order: game name first, then
            // inviter name.
            message.text = languageService.GetString("invitational_received_invite", new string[] { viewData.gameName, viewData.inviterName });
        }

        /// <summary>
        /// Clearing the listeners first means a second call replaces the earlier callbacks instead
        /// of adding to them. A null callback makes its button do nothing.
        /// </summary>
        public override void Show(Action<bool> onSubmit, Action onCancel)
        {
            ok.onClick.RemoveAllListeners();
            no.onClick.RemoveAllListeners();
            cancel.onClick.RemoveAllListeners();

            ok.onClick.AddListener(() =>
            {
                if (onSubmit != null)
                    onSubmit(true);
            });

            no.onClick.AddListener(() =>
            {
                if (onSubmit != null)
                    onSubmit(false);
            });

            cancel.onClick.AddListener(() =>
            {
                if (onCancel != null)
                    onCancel();
            });
        }

        /// <summary>
        /// Only deactivates this object. After an answer, InvitationService unloads the whole
        /// invitation scene.
        /// </summary>
        public override void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
