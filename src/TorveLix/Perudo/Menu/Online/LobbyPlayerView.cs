/*
 * Shows one row of the lobby player list for a LobbyPlayer. A row holds the player's name, score
 * as "# " plus the number, a league icon picked from the score, and markers for buddies online or
 * offline. The connected, buddy and ignored flags read false on the local user's own row, which is
 * found by comparing the profile's UserId with the player's globalId. The selected, selectable and
 * disabled states are written to Animator bools. Change events are subscribed when the row is
 * enabled, or from Prepare if it is already active. They are dropped when the row is prepared with
 * another player or destroyed.
 */
using TorveLix.Perudo.PerudoServices;
using quarefen.VSS;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorveLix.Perudo.Menu.Online
{
    public class LobbyPlayerView : View<LobbyPlayer>
    {
        [SerializeField]
        private PerudoLeagues leagues;

        [SerializeField]
        private Button button;

        [SerializeField]
        private TextMeshProUGUI playerName;

        [SerializeField]
        private TextMeshProUGUI playerRank;

        [SerializeField]
        private Image rankIcon;

        [SerializeField]
        private Image connected;

        [SerializeField]
        private Image notConnected;

        [SerializeField]
        private Animator animator;

        public event Action OnClick;

        public bool IsConnected
        {
            get
            {
                // The local user's own row never counts as connected, even if the data says so.
                return viewData.IsConnected && !isMyself;
            }
        }

        public bool IsBuddy
        {
            get
            {
                return viewData.IsBuddy && !isMyself;
            }
        }

        public bool IsIgnored
        {
            get
            {
                return viewData.IsIgnored && !isMyself;
            }
        }

        public int globalId
        {
            get
            {
                return viewData.globalId;
            }
        }

        public LobbyPlayer LobbyPlayer => viewData;

        // ANIM

        public bool IsSelectable
        {
            set
            {
                animator.SetBool(ANIM_SELECTABLE, value);
            }
        }

        private bool isSelected = false;
        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                // The value is stored here because the getter reads this field, not the Animator
                // parameter.
                isSelected = value;
                animator.SetBool(ANIM_SELECTED, value);
            }
        }

        public bool IsDisabled
        {
            set
            {
                animator.SetBool(ANIM_DISABLED, value);
            }
        }

        private bool isMyself = false;
        public bool IsMyself
        {
            get
            {
                return isMyself;
            }
        }

        /// <summary>
        /// The parameter names are hashed once, when the type is set up, and reused for every
        /// SetBool.
        /// </summary>
        private static int ANIM_SELECTED = Animator.StringToHash("selected");
        private static int ANIM_SELECTABLE = Animator.StringToHash("selectable");
        private static int ANIM_DISABLED = Animator.StringToHash("disabled");
        private void Awake()
        {
            button.onClick.AddListener(() => { OnClick?.Invoke(); });
        }

        public override void Prepare(LobbyPlayer player)
        {
            // The previous player's handlers are removed before viewData is replaced.
            if (viewData != null)
            {
                viewData.OnBuddyChange -= UpdateConnected;
                viewData.OnConnectedChange -= UpdateConnected;
            }

            base.Prepare(player);

            playerName.text = viewData.name;
            playerRank.text = "# " + viewData.Score;
            // Which league a score falls into is decided by the PerudoLeagues indexer.
            rankIcon.sprite = leagues[viewData.Score].sprite;

            // The markers are driven by viewData directly, so they ignore isMyself, which is set
            // only afterwards.
            UpdateConnected();

            ProfileService profileService = Services.Instance.GetService<ProfileService>();
            // isMyself is set after base.Prepare, so the Is* properties read it for the new
            // player.
            isMyself = profileService.Profile.UserId == viewData.globalId;

            // Unity's own OnEnable may have run before this player was set. When the row is
            // already active it is called by hand, and inactive rows subscribe when they are next
            // enabled.
            if (isActiveAndEnabled)
                OnEnable();
        }

        void OnEnable()
        {
            if (viewData != null)
            {
                // Remove-then-add keeps a single handler per event even after repeated enables or
                // Prepare calls.
                viewData.OnBuddyChange -= UpdateConnected;
                viewData.OnConnectedChange -= UpdateConnected;
                viewData.OnBuddyChange += UpdateConnected;
                viewData.OnConnectedChange += UpdateConnected;
            }
        }

        void OnDestroy()
        {
            if (viewData != null)
            {
                viewData.OnBuddyChange -= UpdateConnected;
                viewData.OnConnectedChange -= UpdateConnected;
            }
        }

        public void UpdateConnected()
        {
            // Either marker may be unassigned. For non-buddies both are off; for buddies exactly
            // one is on, depending on connection.
            if (connected!=null)
                connected.gameObject.SetActive(viewData.IsBuddy && viewData.IsConnected);

            if (notConnected != null)
                notConnected.gameObject.SetActive(viewData.IsBuddy && !viewData.IsConnected);
        }

        public void Show(bool status)
        {
            gameObject.SetActive(status);
        }

        public override void Show()
        {
            gameObject.SetActive(true);
        }

        public override void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
