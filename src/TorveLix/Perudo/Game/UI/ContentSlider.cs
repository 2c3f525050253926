/*
 * Slides a set of RectTransforms in from one screen edge and back out, staggered by index. Awake
 * turns the chosen origin into an offset of 2000 units and records each item's resting anchored
 * position, which Show and Hide match to items by index.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using quarefen.tools;
using quarefen.tools.animation;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorveLix.Perudo.Game.UI {
    public class ContentSlider : MonoBehaviour {

        public enum Origin {
            Left,
            Right,
            Top,
            Bottom
        }

		[SerializeField] private Origin slideOrigin;

		private Vector3 outPos;

		[SerializeField] [Range(0f, 2f)] public float slideDelay = 0;

		[SerializeField] private RectTransform[] slidingItems;

		[SerializeField] private Ease slideEaseIn = Ease.OutCubic;

		[SerializeField] private Ease slideEaseOut = Ease.InCubic;

		[SerializeField] [Range(0f, 2f)] public float slideDuration = 1f;

		[SerializeField] [Range(0f, 2f)] public float itemsDelay = 0.07f;

		private List<Vector3> originalPositions = new List<Vector3> ();

		public void Awake () {
            switch (slideOrigin) {
                case Origin.Left:
                    outPos = Vector3.left;
                    break;
                case Origin.Right:
                    outPos = Vector3.right;
                    break;
                case Origin.Top:
                    outPos = Vector3.up;
                    break;
                case Origin.Bottom:
                    outPos = Vector3.down;
                    break;
            }
            // Left, for example, gives (-2000, 0, 0) added to every resting position.
            outPos *= 2000;
            originalPositions = new List<Vector3> ();
            foreach (var item in slidingItems) {
                originalPositions.Add (item.anchoredPosition);
            }
        }

        public void Show () {
            int i = 0;
            foreach (var item in slidingItems) {
                // Snapping to the off-screen spot first makes each Show replay the slide from the
                // edge.
                item.anchoredPosition = originalPositions[i] + outPos;
                // Item i starts i*itemsDelay later and runs that much shorter, so all items land
                // together at slideDelay+slideDuration; with duration 1 and itemsDelay 0.07, item
                // 2 starts 0.14 s late and lasts 0.86 s.
                item.DOAnchorPos (originalPositions[i], slideDuration - i * itemsDelay)
                    .SetDelay (slideDelay + i * itemsDelay).SetEase (slideEaseIn);
                i++;
            }
        }

        public void Hide () {
            int i = 0;
            foreach (var item in slidingItems) {
                // Hide starts from wherever each item currently is, without snapping.
                item.DOAnchorPos (originalPositions[i] + outPos, slideDuration - i * itemsDelay)
                    .SetDelay (slideDelay + i * itemsDelay).SetEase (slideEaseOut);
                i++;
            }
        }

    }

}
