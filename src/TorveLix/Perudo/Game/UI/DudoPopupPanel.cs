/*
 * Animates the dudo title and an optional continue modal. Awake records the title's default
 * position and the modal's resting position; ShowModal slides the modal up from modalOrigin while
 * moving the title to modalTitleTarget, and the continue button slides both back before running
 * the caller's callback.
 */
using System;
using DG.Tweening;
using quarefen.tools;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorveLix.Perudo.Game.UI {
    public class DudoPopupPanel : MonoBehaviour {

        [SerializeField] private Transform title;

        [SerializeField] private Animator titleAnimator;

        [SerializeField] private Transform modal;

        [SerializeField] private Transform modalOrigin;

        [SerializeField] private Transform modalTitleTarget;

        [SerializeField] private Button continueButton;

		private Vector3 titleDefaultPos;

		private Vector3 modalTargetPos;

		private static int TITLEHIDE = Animator.StringToHash("hide");

		public void Awake () {
            // Replaces any Animator assigned in the inspector with the one on title.
            titleAnimator = title.GetComponent<Animator> ();
            titleDefaultPos = title.localPosition;
            modalTargetPos = modal.localPosition;
            // The modal's position at Awake is where ShowModal moves it, and it starts hidden.
            modal.gameObject.SetActive (false);
        }

        public void ShowModal (System.Action callback) {
            modal.gameObject.SetActive (true);
            modal.localPosition = modalOrigin.localPosition;
            modal.DOLocalMove (modalTargetPos, 0.3f);
            title.localPosition = titleDefaultPos;
            title.DOLocalMove (modalTitleTarget.localPosition, 0.3f);
            // Clearing first leaves only the newest callback on the button across repeated
            // ShowModal calls.
            continueButton.onClick.RemoveAllListeners ();
            continueButton.onClick.AddListener (() => {
                HideModal ();
                if (callback != null) {
                    callback ();
                }
            });
        }

        public void Hide () {
            titleAnimator.SetTrigger (TITLEHIDE);
        }

        public void HideModal () {
            modal.DOLocalMove (modalOrigin.localPosition, 0.2f).OnComplete (() => {
                modal.gameObject.SetActive (false);
            });
            title.DOLocalMove (titleDefaultPos, 0.4f);
        }
    }
}
