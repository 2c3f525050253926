/*
 * Animates a bid badge. It sets the dice count text and die sprite, plays one of two entry
 * animations, then waits pauseDuration, moves back to the position recorded in Init, hides itself
 * and runs the caller's callback. Init must run first, while the panel sits at its resting place,
 * because that position is the final target of every animation.
 */
using quarefen.tools;
using quarefen.VSS;
using TMPro;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using System;

namespace TorveLix.Perudo.Game.UI
{
    public class BidDisplayPanel : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI diceCountText;
        [SerializeField]
        private Image diceValue;
        [SerializeField]
        private DieSprites dieSprites;
        [SerializeField]
        private RectTransform povOrigin;
        [SerializeField]
        private RectTransform otherOrigin;
        [SerializeField]
        private RectTransform otherTarget;
        private Vector3 originalPos;
        [SerializeField, Range(0, 1)]
        private float scaleDuration = 0.5f;
        [SerializeField, Range(0, 1)]
        private float pauseDuration = 0.5f;
        [SerializeField, Range(0, 1)]
        private float moveDuration = 0.3f;

        public void Init()
        {
            // The resting position is captured here and reused as the end point of every
            // MoveToLastBid call.
            originalPos = this.transform.position;
            Hide();
        }
        public void UpdateValues(int quantity, int diceValue)
        {
            diceCountText.text = quantity.ToString();

            // dieSprites is indexed by the die value, and activating the object makes the badge
            // visible before any animation starts.
            this.diceValue.sprite = dieSprites[diceValue];
            gameObject.SetActive(true);
        }

        public void ShowFromPosition(int quantity, int diceValue, Vector3 position, Action callback)
        {
            UpdateValues(quantity, diceValue);
            // The offset is a fraction of screen width: at 1080 pixels wide it is 108, so the
            // badge starts 108 left of and 67.5 above the given position.
            var offset = 0.1f * Screen.width;
            transform.position = position+new Vector3(-offset,offset/1.6f,0);

            // From() makes the tween grow from scale 0.5 up to the current scale, with an elastic
            // overshoot.
            transform
                .DOScale(0.5f, scaleDuration)
                .From()
                .SetEase(Ease.OutElastic)
                .OnComplete(() => MoveToLastBid(otherTarget.position, callback));

        }

        public void ShowFromOutside(int quantity, int diceValue, Action callback)
        {
            UpdateValues(quantity, diceValue);
            transform.position = otherOrigin.position;
            // The badge flies in from otherOrigin to otherTarget, then follows the same
            // pause-and-return path as ShowFromPosition.
            transform
                .DOMove(otherTarget.position, moveDuration)
                .SetEase(Ease.OutElastic)
                .OnComplete(() => MoveToLastBid(otherTarget.position, callback));

        }

        public void ShowFromPov(int quantity, int diceValue, Action callback)
        {
            ShowFromPosition(quantity, diceValue, povOrigin.position, callback);
        }

        private void MoveToLastBid(Vector3 position, Action callback)
        {
            // DelayInvoke waits pauseDuration before the return move. Hiding and the callback
            // happen only after that move finishes, so the callback marks the end of the whole
            // sequence.
            this.DelayInvoke(() =>
                                    {
                                        transform
                                            .DOMove(originalPos, moveDuration)
                                            .SetEase(Ease.InBack)
                                            .OnComplete(() =>
                                                            {
                                                                Hide();
                                                                callback?.Invoke();
                                                            });
                                    }, pauseDuration);

        }

        private void Hide()
        {
            gameObject.SetActive(false);
        }

    }
}
