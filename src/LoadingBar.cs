/*
 * Animates a bar's right anchor to the fraction count/total and raises onComplete when it arrives,
 * at once if the per-100 time is near zero.
 */
using DG.Tweening;
using System;
using UnityEngine;

public class LoadingBar : MonoBehaviour
{
    [SerializeField]
    private RectTransform bar;

    [SerializeField]
    private Ease easeFunction;

    public Action onComplete;

    [SerializeField]
    [Range(0, 2.0f)]
    private float animTimeFor100Count = 0.1f;

    public void UpdateBar(float total, float count)
    {
        // Epsilon keeps the division finite when total is 0; total 200 and count 50 give an x of
        // about 0.25.
        Vector2 targetAnchorMax = new Vector2(count / (total + Mathf.Epsilon), bar.anchorMax.y);
        if (animTimeFor100Count < Mathf.Epsilon)
        {
            bar.anchorMax = targetAnchorMax;
            OnComplete();
            return;
        }

        // Duration scales with count, not with the distance moved: count 50 with the default 0.1
        // gives 0.1 × 50 × 0.01 = 0.05.
        bar.DOAnchorMax(targetAnchorMax, animTimeFor100Count * count * 0.01f).SetEase(easeFunction).OnComplete(() =>
        {
            OnComplete();
        });
    }

    private void OnComplete()
    {
        onComplete?.Invoke();
    }
}
