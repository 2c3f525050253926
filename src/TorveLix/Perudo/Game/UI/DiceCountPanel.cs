/*
 * Shows a running dice count with an image of the die face, sliding in from below and back out.
 * Init records the resting position that Show returns to, so it must run before Show. Show resets
 * the count to zero, and UpdateInfos then adds to that count and sets the face.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorveLix.Perudo.Game.UI {
    public class DiceCountPanel : MonoBehaviour {
        [SerializeField] private RectTransform ui;

        [SerializeField] private Transform diceCount;

        [SerializeField] private TextMeshProUGUI diceCountText;

        [SerializeField] private Image dieValueImage;

        [SerializeField] private DieSprites dieSprites;

        [SerializeField] [Range(0f, 1f)] private float punchDuration = 0.3f;

        [SerializeField] [Range(0f, 2f)] private float punchElasticity = 10f;

        [SerializeField] [Range(0f, 2f)] private float punchIntensity = 10;

		private Vector3 uiPos;

		private int count;

		public int Count {
			get {
				return count;
			}
		}

		public void Init () {
            uiPos = ui.anchoredPosition;
            // The panel stays inactive until Show.
            Disable ();
        }

        public void Disable () {
            gameObject.SetActive (false);
        }

        public void Show () {
            count = 0;
            gameObject.SetActive (true);
            // Places the panel 200 units below its origin, then tweens back to the resting
            // position recorded by Init.
            ui.anchoredPosition = Vector3.down * 200;
            ui.DOAnchorPos (uiPos, 0.5f).SetEase (Ease.InBack);
        }

        public void Hide () {
            // Only y changes here, so x keeps its resting value while sliding out; deactivation
            // waits for the tween to finish.
            ui.DOAnchorPosY (-200, 0.5f).SetEase (Ease.InBack).OnComplete (Disable);
        }

        public void UpdateInfos (int diceCount, int diceValue) {
            AddCount (diceCount);
            UpdateValue (diceValue);
        }

        public void AddCount (int diceCount) {
            // Adds rather than sets: calls with 2 and then 3 after Show display 5.
            count += diceCount;
            diceCountText.text = count.ToString ();
        }

        public void UpdateValue (int diceValue) {
            // Faces are 1-based and mapped through the DieSprites indexer.
            dieValueImage.sprite = dieSprites[diceValue];
        }

        public void Punch () {
            transform.DOPunchScale (Vector3.one * punchIntensity, punchDuration, 10, punchElasticity);
        }

        public void ScaleCount (float scale) {
            diceCount.DOScale (Vector3.one * scale, punchDuration).SetEase (Ease.OutElastic);
        }

        public void UnScaleCount () {
            diceCount.DOScale (Vector3.one, punchDuration).SetEase (Ease.InOutSine);
        }

    }

}
