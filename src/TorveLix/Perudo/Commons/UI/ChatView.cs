/*
 * Shows a chat panel that adds one message view per chat entry to a scrolling list and keeps a
 * single loading placeholder for the local player's pending message. OnSubmit clears the input and
 * shows the placeholder. When the local player's own entry later arrives through
 * NewClickablePlayerMessage, the placeholder is hidden or, if the entry is blocked, turned into a
 * blocked notice that stays in the list. New message views are created one frame later, and
 * UpdateScroll eases the list back to position 0 two frames after it is called. Prepare must run
 * before messages arrive, because it fetches the profile service used to tell own entries from
 * others.
 */
using System;
using TorveLix.Perudo.PerudoServices;
using TorveLix.Perudo.PerudoServices.Chat;
using DG.Tweening;
using quarefen.tools;
using quarefen.VSS;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorveLix.Perudo.Commons.UI
{
    public class ChatView : View
    {
        protected static int ANIM_OPEN = Animator.StringToHash("open");
        protected static int ANIM_CLOSE = Animator.StringToHash("close");
        [SerializeField]
        protected Animator animator;
        [SerializeField]
        protected ScrollableRect scroll;
        [SerializeField]
        protected PlayerMessageView playerMessageTemplate;
        [SerializeField]
        protected PlayerMessageView otherPlayerMessageTemplate;
        [SerializeField]
        protected PlayerMessageLoadingView playerMessageLoadingView;

        [SerializeField]
        protected ChatPlayerInfoView playerInfo;
        [SerializeField]
        protected TMP_InputField input;

        protected ProfileService profileService;

        public override void Prepare()
        {
            profileService = Services.Instance.GetService<ProfileService>();
            scroll.verticalNormalizedPosition = 0f;
            playerInfo.Hide();
        }

        protected void NewClickablePlayerMessage(ChatEntryModel chatEntry, Action onMessageClick)
        {
            // The distance from position 0 is the normalized position times the content height.
            // For example, 0.05 on 3000-unit content gives 150, which is under 200, so the view
            // follows new messages. A reader scrolled further away is not pulled back.
            var willscroll = (scroll.verticalNormalizedPosition * scroll.content.rect.height) < 200f;
            var isOwn = (chatEntry.playerId == profileService.Profile.UserId);
            var messageTemplate = isOwn ? playerMessageTemplate : otherPlayerMessageTemplate;
            if (isOwn)
            {
                // The local player's own messages always bring the list back to position 0,
                // wherever the reader has scrolled.
                willscroll = true;
                // A blocked own entry creates no message view: the placeholder switches to its
                // blocked notice and stays in the list in place of the message.
                if (chatEntry.blocked)
                {
                    playerMessageLoadingView.SetBlocked();
                    UpdateScroll();
                    return;
                }
                else
                {
                    playerMessageLoadingView.Hide();
                }
            }
            this.DelayInvokeFrames(() =>
            {
                // The new view is parented under the scroll content with worldPositionStays false,
                // so it takes the content's local layout rather than keeping the template's world
                // position.
                var instance = GameObject.Instantiate<PlayerMessageView>(messageTemplate, scroll.content, false);
                instance.Prepare(chatEntry);
                instance.OnClick += () =>
                {
                    onMessageClick?.Invoke();
                };
                instance.Show();
                if (willscroll)
                {
                    UpdateScroll();
                }
            }, 1);
        }

        protected void OnSubmit()
        {
            input.text = string.Empty;

            if(playerMessageLoadingView.IsBlocked)
            {
                // A placeholder that already shows a blocked notice is left in the list. A copy of
                // it is cloned for the next pending message, and the field now points at that
                // copy.
                playerMessageLoadingView = GameObject.Instantiate<PlayerMessageLoadingView>(playerMessageLoadingView, scroll.content, false);
            }
            // Show also moves the placeholder after every message already in the list.
            playerMessageLoadingView.Show();
        }

        protected void UpdateScroll()
        {
            this.DelayInvokeFrames(() =>
            {
                // DOKill stops a scroll tween that is still running, so overlapping calls do not
                // fight. The list then eases to position 0 over 0.2 seconds.
                scroll.DOKill();
                scroll.DOVerticalNormalizedPos(0f, 0.2f);
            }, 2);
        }

        public void ShowPlayerInfo(LobbyPlayer player)
        {
            playerInfo.Prepare(player);
            playerInfo.Show();
        }

        public void Clear()
        {
            foreach (Transform tf in scroll.content.transform)
            {
                // The placeholder is skipped so it survives Clear and can be reused. Children
                // created as blocked-notice copies are destroyed like messages.
                if (tf == transform || tf == playerMessageLoadingView.transform)
                {
                    continue;
                }
                GameObject.Destroy(tf.gameObject);
            }
        }

        public event Action<bool> OnShowChanged;
        /// <summary>
        /// The setter raises OnShowChanged on every assignment, even when the value does not
        /// change.
        /// </summary>
        public bool IsShown
        {
            get
            {
                return isShown;
            }
            private set
            {
                isShown = value;
                OnShowChanged?.Invoke(value);
            }
        }
        private bool isShown = false;
        public void Toggle()
        {
            Toggle(!IsShown);
        }

        public void Toggle(bool state)
        {
            if (state)
            {
                Show();
            }
            else
            {
                Hide();
            }
        }

        public override void Show()
        {
            gameObject.SetActive(true);
            animator.SetTrigger(ANIM_OPEN);
            // Each open resets the list to position 0.
            scroll.verticalNormalizedPosition = 0f;
            IsShown = true;
        }

        public override void Hide()
        {
            // Hide only fires the close trigger; the object is not deactivated here.
            animator.SetTrigger(ANIM_CLOSE);
            IsShown = false;
        }
    }
}
