/*
 * Full-screen overlay that fades a CanvasGroup in and out with DOTween, using the background
 * colour, optional text and fade time from a LoadingOverlaySetup. Prepare must run before Show or
 * Hide, since both read the fade duration from the prepared data.
 */
using System;
using DG.Tweening;
using quarefen.VSS;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorveLix.Perudo.Commons.UI {
    [Serializable]
    public class LoadingOverlaySetup {
        public string text = "Loading...";
        public Color backgroundColor = new Color(0f, 0f, 0f, 0.7f);
        [Range(0, 2)]
        public float fadeDuration = 0.3f;
    }

    public class LoadingOverlay : View<LoadingOverlaySetup> {
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private Image background;
        [SerializeField] private TextMeshProUGUI loadingText;

        public override void Prepare(LoadingOverlaySetup setup) {
            base.Prepare(setup);
            background.color = setup.backgroundColor;
            // A null or empty text hides the label entirely.
            var hasText = !string.IsNullOrEmpty(setup.text);
            loadingText.gameObject.SetActive(hasText);
            loadingText.text = setup.text;
        }

        public bool IsShown { get; private set; }
        public override void Show() {
            Show(null);
        }

        public void Show(Action callback) {
            IsShown = true;
            gameObject.SetActive(true);
            // DOKill drops a fade in progress without running its completion. A Hide followed
            // quickly by Show therefore does not later deactivate the object or call the old
            // callback.
            canvasGroup.DOKill();
            canvasGroup.DOFade(1f, viewData.fadeDuration).OnComplete(() => {
                callback?.Invoke();
            });
        }
        public override void Hide() {
            Hide(null);
        }
        public void Hide(Action callback) {
            IsShown = false;
            canvasGroup.DOKill();
            canvasGroup.DOFade(0f, viewData.fadeDuration).OnComplete(() => {
                // The object is deactivated only after the fade-out completes, and the callback
                // runs after that.
                gameObject.SetActive(false);
                callback?.Invoke();
            });
        }
    }

    
}
