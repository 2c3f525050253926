/*
 * Presents a calza call for one player: Prepare fills avatar, name and ribbon colour from the
 * caller data, Show plays an action animation, and ShowResult plays a success or failure animation
 * chosen from the calza outcome. In pass-and-play mode a modal slides up first, and the action
 * animation starts only after its button slides it back down. Each phase stores a callback that
 * its animation-end method runs.
 */
using System;
using TorveLix.Perudo.Commons;
using quarefen.tools.animation;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using TorveLix.Perudo.PerudoServices;
using quarefen.VSS;

namespace TorveLix.Perudo.Game.UI {

    public class CalzaPanel : View<GameCalzaPanelData> {

        [SerializeField] private PerudoAvatarsData perudoAvatars;

        [SerializeField] private Animator animator;

        [SerializeField] private SlideablePanel ppModal;

        [SerializeField] private Button ppModalButton;

        [SerializeField] private Image playerAvatar;

        [SerializeField] private Image playerRibbon;

        [SerializeField] private TextMeshProUGUI playerName;

		static int ANIM_ACTION = Animator.StringToHash("action");

		static int ANIM_RESULT_SUCCESS = Animator.StringToHash("result_success");

		static int ANIM_RESULT_FAIL = Animator.StringToHash("result_fail");

		public bool IsSuccess {
            get {
                return viewData.calzaData.calzaSuccess;
            }
        }

        private bool IsPP {
            get {
                return viewData.gameMode == GameMode.PassAndPlay;
            }
        }

        private Action OnActionEnd;

        private Action OnResultEnd;


        void Awake () {
            // The modal slides out downward and ShowAction is handed to ExitTo, so the action
            // animation follows the exit.
            ppModalButton.onClick.AddListener(() => {
                ppModal.ExitTo(Vector3.down, null, ShowAction);
            });
        }

        public override void Prepare(GameCalzaPanelData data) {
            base.Prepare (data);
            playerAvatar.sprite = perudoAvatars[data.caller.avatar].sprite;

            // Two sentinel names are swapped for localized strings from LanguageService; any other
            // name is shown as given.
            if (data.caller.name == "tutorial_player_name")
            {
                var languageService = Services.Instance.GetService<LanguageService>();
                playerName.text = languageService.GetString("tutorial_player_name");
            }
            else if (data.caller.name == "Unknown Pirate")
            {
                var languageService = Services.Instance.GetService<LanguageService>();
                playerName.text = languageService.GetString("unknown_pirate");
            }
            else
            {
                playerName.text = data.caller.name;
            }
            
            playerRibbon.color = data.caller.color.color;
        }

        public override void Show () {
            // Passing null means nothing runs when the action animation ends.
            Show (null);
        }

        public void Show (Action callback) {
            OnActionEnd = callback;
            gameObject.SetActive (true);
            // The modal starts hidden in every mode, so it appears only when pass-and-play enters
            // it.
            ppModal.gameObject.SetActive (false);
            if (IsPP) {
                ppModal.EnterFrom (Vector3.down);
            } else {
                ShowAction ();
            }
        }

        public override void Hide () {
            gameObject.SetActive (false);
        }

        void ShowAction () {
            animator.SetTrigger (ANIM_ACTION);
        }

        /// <summary>
        /// Runs the callback stored by Show(Action), if one was given.
        /// </summary>
        void OnActionAnimEnd () {
            if (OnActionEnd != null) {
                OnActionEnd ();
            }
        }

        public void ShowResult (Action callback) {
            OnResultEnd = callback;
            // The trigger is chosen from the calza outcome in the view data.
            animator.SetTrigger (IsSuccess?ANIM_RESULT_SUCCESS:ANIM_RESULT_FAIL);
        }

        void OnResultAnimEnd () {
            // The panel is deactivated before the callback runs.
            gameObject.SetActive (false);
            if (OnResultEnd != null) {
                OnResultEnd ();
            }
        }

    }

}
