/*
 * Runs the dudo announcement: it shows the caller and previous bidder avatars, then hides after a
 * button press in pass-and-play or after duration seconds otherwise. Hiding plays the popup's hide
 * trigger and slides both avatars out, then after exitDuration deactivates the panel and runs the
 * callback.
 */
using System;
using quarefen.tools;
using UnityEngine;

namespace TorveLix.Perudo.Game.UI {

    public class DudoPanel : MonoBehaviour {
        [SerializeField] private DudoAvatarPanel avatar1;

        [SerializeField] private DudoAvatarPanel avatar2;

        [SerializeField] private DudoPopupPanel popup;

		private Action OnExit;

		[SerializeField] [Range(0f, 5f)] private float duration = 1f;

		[SerializeField] [Range(0f, 5f)] private float exitDuration = 0.5f;

		public void Init () {
            gameObject.SetActive (false);
        }

        public void Show (Action callback, GameMode gameMode, PlayerGraphicData caller, PlayerGraphicData previous) {
            OnExit = callback;
            gameObject.SetActive (true);
            avatar1.Show (caller);
            avatar2.Show (previous);

            switch (gameMode) {
                case GameMode.PassAndPlay:
                    popup.ShowModal (Hide);
                    break;
                default:
                    MonobehaviourTools.DelayInvoke (this, Hide, duration);
                    break;
            }
        }

        void Hide () {
            popup.Hide ();
            avatar1.Hide ();
            avatar2.Hide ();
            // The default exitDuration of 0.5 s outlasts the 0.3 s avatar slide.
            MonobehaviourTools.DelayInvoke (this, () => {
                gameObject.SetActive (false);
                if (OnExit != null) {
                    OnExit ();
                }

            }, exitDuration);
        }

    }

}
