/*
 * Slides a UI panel in and out along a direction and plays a card-style flip around its Y axis,
 * using DOTween with unscaled time so the motion still runs when Time.timeScale is zero. Init
 * records the rest position once and marks the panel busy, and each tween's completion clears
 * isBusy. EnterFrom and ExitTo do nothing while isBusy is set. ExitTo hides the panel and restores
 * the rest position, so the next EnterFrom ends at the same place.
 */
using DG.Tweening;
using UnityEngine;

public class SlideablePanel : MonoBehaviour
{
    internal RectTransform rectTransform;
    internal Vector3 originalPos;
    Vector3 originalAnchorPos;
    internal bool isBusy;
    internal bool isOpen;

    [SerializeField] [Range(0, 2)] public float slideDuration = 0.5f;
    [SerializeField] [Range(0, 2)] public float flipDuration = 0.5f;

    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    void Init()
    {
        // The rest positions are taken only on the first call, while rectTransform is still unset;
        // later calls just mark the panel busy.
        if (!rectTransform)
        {
            rectTransform = GetComponent<RectTransform>();
            originalPos = rectTransform.position;
            originalAnchorPos = rectTransform.anchoredPosition;
        }

        isBusy = true;

    }

    public void EnterFrom(Vector3 origin, System.Action onStart = null, System.Action onEnd = null)
    {
        if (isBusy)
            return;

        Init();
        Show();
        isOpen = true;
        if (onStart != null)
            onStart();
        // From() makes the tween start at the offset point and end at the current anchored
        // position; origin (1,0,0) starts the panel 2000 units to the right.
        rectTransform.DOAnchorPos(originalAnchorPos + origin * 2000, slideDuration).From().SetEase(Ease.InOutQuad).SetUpdate(true).OnComplete(() =>
        {
            isBusy = false;
            if (onEnd != null)
                onEnd();
        });
    }

    public void ExitTo(Vector3 origin, System.Action onStart = null, System.Action onEnd = null)
    {
        if (isBusy)
            return;

        Init();
        isOpen = false;
        if (onStart != null)
            onStart();
        rectTransform.DOAnchorPos(originalAnchorPos + origin * 2000, slideDuration).SetEase(Ease.InOutQuad).SetUpdate(true).OnComplete(() =>
        {
            Hide();
            // Putting the panel back at its rest position while it is hidden lets the next
            // EnterFrom tween end in the right place.
            rectTransform.anchoredPosition = originalAnchorPos;
            isBusy = false;
            if (onEnd != null)
                onEnd();
        });
    }

    public void Flip(System.Action onHalf = null, System.Action onEnd = null, System.Action onStart = null)
    {
        // A flip is allowed during a slide: the rectTransform's running tweens jump to their end
        // first.
        if (isBusy)
            rectTransform.DOKill(true);

        Init();
        if (onStart != null)
            onStart();

        // The net rotation is zero: +90 over the first half, -180 at the midpoint, and +90 over
        // the second half, so 0 goes to 90, then to -90, then back to 0.
        rectTransform.DOBlendableRotateBy(Vector3.up * 90, flipDuration / 2).SetEase(Ease.InBack).SetUpdate(true).OnComplete(() =>
        {
            // Rotates back 180 degrees at the halfway point, so the panel comes in from the far
            // side instead of showing its back face. The second half also uses unscaled update
            // time.
            rectTransform.Rotate(Vector3.up, -180);
            if (onHalf != null)
                onHalf();
            rectTransform.DOBlendableRotateBy(Vector3.up * 90, flipDuration / 2).SetEase(Ease.OutBack).SetUpdate(true).OnComplete(() =>
                        {
                            isBusy = false;
                            if (onEnd != null)
                                onEnd();
                        });

        });
    }
}
