/*
 * Shows unlocked items over a fading background. Show fades the background in with the item
 * hidden. ShowItem fills the sprite and text, keeps the close action and shows the item animator.
 * The close button fires the hide trigger, and when the animator's Hide state ends, OnHideEnd
 * hides the item and calls the kept action. Hide fades out and deactivates the popup.
 */
using TorveLix.Perudo.Commons;
using TorveLix.Perudo.PerudoServices;
using DG.Tweening;
using quarefen.tools.animation;
using quarefen.VSS;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorveLix.Perudo.Menu.UI
{
    public class UnlockedItemPopup : View<PerudoUnlockable>
    {
        [SerializeField] private CanvasGroup background;
        [SerializeField] private Animator itemAnim;
        [SerializeField] private AnimatorEventHandler itemAnimHandler;
        [SerializeField] private TextMeshProUGUI itemText;
        [SerializeField] private Image itemImage;
        [SerializeField] private Button closeButton;

        /// <summary>
        /// The lowercase hash is the animator trigger that starts hiding; the capitalised one names
        /// the state whose end calls OnHideEnd.
        /// </summary>
        private static readonly int ANIM_TRIGGER_HIDE = Animator.StringToHash("hide");
        private static readonly int ANIM_HIDE = Animator.StringToHash("Hide");

        /// <summary>
        /// Replaced on each ShowItem, so only the item shown last gets its close action.
        /// </summary>
        private Action ClosedCallback;

        private void Awake()
        {
            // Clearing first leaves HideItem as the close button's only listener.
            closeButton.onClick.RemoveAllListeners();
            closeButton.onClick.AddListener(HideItem);
        }

        public override void Hide()
        {
            Hide(null);
        }

        public void Hide(Action callback)
        {
            // Killing the running fade stops a show fade from fighting this hide fade.
            background.DOKill();
            background.DOFade(0, 0.3f).SetEase(Ease.InOutCirc).OnComplete(() =>
            {
                gameObject.SetActive(false);
                callback?.Invoke();
            });
        }

        public override void Show()
        {
            Show(null);
        }

        public void Show(Action callback)
        {
            gameObject.SetActive(true);
            // The item stays hidden until ShowItem fills it in.
            itemAnim.gameObject.SetActive(false);

            // Removing before adding keeps a single end-state subscription across repeated Show
            // calls.
            itemAnimHandler.UnsubscribeEndState(ANIM_HIDE, OnHideEnd);
            itemAnimHandler.SubscribeEndState(ANIM_HIDE, OnHideEnd);

            background.DOKill();
            background.DOFade(1, 0.3f).SetEase(Ease.InOutCirc).OnComplete(() =>
            {
                callback?.Invoke();
            });
        }

        public void ShowItem(PerudoUnlockable item, Action onClose)
        {
            ClosedCallback = onClose;

            itemImage.sprite = item.sprite;
            LanguageService lang = Services.Instance.GetService<LanguageService>();
            // An unlockable of any other type leaves itemText with the text it already had.
            switch (item)
            {
                case PerudoDice perudoDice:
                    itemText.text = lang.GetString("unlocked_dice");
                    break;
                case PerudoCup perudoCup:
                    itemText.text = lang.GetString("unlocked_cup");
                    break;
                case PerudoAvatarsData.PerudoAvatarData perudoAvatar:
                    itemText.text = lang.GetString("unlocked_avatar");
                    break;
            }

            itemAnim.gameObject.SetActive(true);
        }

        private void HideItem()
        {
            itemAnim.SetTrigger(ANIM_TRIGGER_HIDE);
        }

        private void OnHideEnd()
        {
            itemAnim.gameObject.SetActive(false);
            ClosedCallback?.Invoke();
        }
    }
}
