/*
 * Floating text shown at a screen position that rises and fades out, then hides itself and runs
 * the callback.
 */
using DG.Tweening;
using quarefen.VSS;
using System;
using TMPro;
using UnityEngine;

namespace TorveLix.Perudo.Game.UI
{
    public class TextPopup : View
    {
        [SerializeField] TextMeshProUGUI text = null;
        [SerializeField] CanvasGroup canvasGroup = null;
        [SerializeField, Range(0, 500)] float minusOneAnimHeight = 100;
        [SerializeField, Range(0, 5)] float minusOneAnimDuration = 1;

        public override void Prepare()
        {
        }

        /// <summary>
        /// The parameterless View entry point shows "-1" at the current position with no callback.
        /// </summary>
        public override void Show()
        {
            Show("-1", transform.position, null);
        }

        /// <summary>
        /// Text position and alpha are reset because the previous run left them raised and at zero.
        /// Both tweens share one duration, so fade completion marks the end of the whole animation.
        /// </summary>
        public void Show(string text, Vector3 position, Action callback)
        {
            gameObject.SetActive(true);
            transform.position = position;
            this.text.text = text;

            this.text.transform.localPosition = Vector3.zero;
            this.text.transform.DOLocalMoveY(minusOneAnimHeight, minusOneAnimDuration).SetEase(Ease.OutQuad);
            canvasGroup.alpha = 1;
            canvasGroup.DOFade(0f, minusOneAnimDuration).SetEase(Ease.OutQuad).OnComplete(() =>
            {
                Hide();
                callback?.Invoke();
            });
        }

        public override void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
