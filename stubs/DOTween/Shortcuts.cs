// Stand-in for DOTween's shortcut extensions (not DOTween's code), written from the game's callers:
// each DO... call starts a tween of one value of its target (the transform, rect transform, graphic,
// canvas group or scroll rect it is called on); DOKill kills the tweens started on that very object.
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        private static Tweener Start<T>(object target, System.Func<T> getter, System.Action<T> setter, T end, float duration,
            System.Func<T, T, float, T> lerp) =>
            DOTween.Add(new ValueTweener<T>(target, getter, setter, end, duration, lerp));

        private static Tweener Move(Transform t, System.Func<Vector3> getter, System.Action<Vector3> setter, Vector3 end, float duration) =>
            Start(t, getter, setter, end, duration, Vector3.LerpUnclamped);

        // Transform

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) =>
            Move(target, () => target.position, v => target.position = v, endValue, duration);

        public static Tweener DOMoveX(this Transform target, float endValue, float duration) =>
            Start(target, () => target.position.x, x => target.position = new Vector3(x, target.position.y, target.position.z),
                endValue, duration, Mathf.LerpUnclamped);

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration) =>
            Move(target, () => target.localPosition, v => target.localPosition = v, endValue, duration);

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration) =>
            Start(target, () => target.localPosition.y, y => target.localPosition = new Vector3(target.localPosition.x, y, target.localPosition.z),
                endValue, duration, Mathf.LerpUnclamped);

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) =>
            Move(target, () => target.localScale, v => target.localScale = v, endValue, duration);

        public static Tweener DOScale(this Transform target, float endValue, float duration) =>
            target.DOScale(Vector3.one * endValue, duration);

        /// <summary>Turns by the shortest way to the given euler angles.</summary>
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration) =>
            Start(target, () => target.rotation, q => target.rotation = q, Quaternion.Euler(endValue), duration, Quaternion.SlerpUnclamped);

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration) =>
            Start(target, () => target.localRotation, q => target.localRotation = q, Quaternion.Euler(endValue), duration, Quaternion.SlerpUnclamped);

        /// <summary>Turns by the given euler angles, on top of whatever else turns the target.</summary>
        public static Tweener DOBlendableRotateBy(this Transform target, Vector3 byValue, float duration) =>
            DOTween.Add(new DeltaTweener(target, duration, share => target.Rotate(byValue * share)));

        /// <summary>
        /// Scales away from the start scale by punch and springs back to it: vibrato half-swings, each
        /// smaller, the swings past the start scale shrunk by elasticity (0 to 1).
        /// </summary>
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f) =>
            Start(target, () => target.localScale, v => target.localScale = v, Vector3.zero, duration, (start, _, t) =>
            {
                if (t >= 1f) return start;
                float swing = Mathf.Sin(t * Mathf.Max(1, vibrato) * Mathf.PI);
                if (swing < 0f) swing *= Mathf.Clamp01(elasticity);
                return start + punch * (swing * (1f - t));
            });

        /// <summary>Kills the tweens started on this object; with complete they jump to their end and call OnComplete.</summary>
        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);

        // RectTransform

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration) =>
            Start(target, () => target.anchoredPosition, v => target.anchoredPosition = v, endValue, duration, Vector2.LerpUnclamped);

        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration) =>
            Start(target, () => target.anchoredPosition.x, x => target.anchoredPosition = new Vector2(x, target.anchoredPosition.y),
                endValue, duration, Mathf.LerpUnclamped);

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration) =>
            Start(target, () => target.anchoredPosition.y, y => target.anchoredPosition = new Vector2(target.anchoredPosition.x, y),
                endValue, duration, Mathf.LerpUnclamped);

        public static Tweener DOAnchorMax(this RectTransform target, Vector2 endValue, float duration) =>
            Start(target, () => target.anchorMax, v => target.anchorMax = v, endValue, duration, Vector2.LerpUnclamped);

        // Graphics (Image, TextMeshPro text and other UI graphics), CanvasGroup, ScrollRect

        public static Tweener DOColor(this Graphic target, Color endValue, float duration) =>
            Start(target, () => target.color, c => target.color = c, endValue, duration, LerpColor);

        public static Tweener DOFade(this Graphic target, float endValue, float duration) =>
            Start(target, () => target.color.a, a => target.color = new Color(target.color.r, target.color.g, target.color.b, a),
                endValue, duration, Mathf.LerpUnclamped);

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration) =>
            Start(target, () => target.alpha, a => target.alpha = a, endValue, duration, Mathf.LerpUnclamped);

        public static Tweener DOVerticalNormalizedPos(this ScrollRect target, float endValue, float duration) =>
            Start(target, () => target.verticalNormalizedPosition, v => target.verticalNormalizedPosition = v, endValue, duration, Mathf.LerpUnclamped);

        private static Color LerpColor(Color a, Color b, float t) =>
            new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
    }
}
