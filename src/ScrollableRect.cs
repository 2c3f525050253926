/*
 * Scrolls a ScrollRect's content so a chosen child rect lands at the view's origin or center. The
 * positions of the content and the target are both brought into the scroll rect's own local space.
 * Their difference becomes the wanted content anchoredPosition, which is optionally shifted by
 * half the view size and then clamped so the content never scrolls past its edges. The Snap
 * methods write the result straight into content.anchoredPosition, with no animation.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollableRect : ScrollRect
{
    public Vector2 ContentLocalPos
    {
        get
        {
            return transform.InverseTransformPoint(content.position);
        }
    }

    public Vector2 TargetLocalPos(RectTransform target)
    {
        return transform.InverseTransformPoint(target.position);
    }


    public Vector2 TargetRelativeLocalPos(RectTransform target)
    {
        // Content minus target gives the offset from the target to the content in the scroll
        // rect's local space, and that offset is used directly as the content's anchored position.
        return ContentLocalPos - TargetLocalPos(target);
    }


    public Vector2 TargetRelativeLocalPosCenteredClamped(RectTransform target, bool centerX = false, bool centerY = false)
    {
        Vector2 targetRelativeContentPos = TargetRelativeLocalPos(target);
        if (centerX)
            targetRelativeContentPos += new Vector2(viewRect.rect.width * 0.5f, 0);

        if (centerY)
            targetRelativeContentPos += new Vector2(0, viewRect.rect.height * 0.5f);

        // Each axis is held to the scroll range, which the pivot splits. With content width 1000,
        // view width 400 and pivot x 0, x is held in [-600, 0]; with pivot x 0.5 it is held in
        // [-300, 300].
        Vector2 clampedTargetRelativeContentPos = new Vector2(
                                                    Mathf.Clamp(
                                                        targetRelativeContentPos.x,
                                                        -(content.rect.width - viewRect.rect.width) * (1 - content.pivot.x),
                                                        (content.rect.width - viewRect.rect.width) * content.pivot.x),
                                                    Mathf.Clamp(
                                                        targetRelativeContentPos.y,
                                                        -(content.rect.height - viewRect.rect.height) * (1 - content.pivot.y),
                                                        (content.rect.height - viewRect.rect.height) * content.pivot.y)
                                                    );
        return clampedTargetRelativeContentPos;
    }


    public void SnapTo(RectTransform target, bool centerX = false, bool centerY = false)
    {
        content.anchoredPosition = TargetRelativeLocalPosCenteredClamped(target, centerX, centerY);
    }

    public void SnapXTo(RectTransform target, bool center = false)
    {
        // Only x is replaced and y keeps its current value; center is passed on as centerX.
        content.anchoredPosition =
                new Vector2(
                    TargetRelativeLocalPosCenteredClamped(target, center).x,
                    content.anchoredPosition.y);
    }

    public void SnapYTo(RectTransform target, bool center = false)
    {
        // Only y is replaced; x keeps its value, and center is passed as centerY with centerX
        // forced false.
        content.anchoredPosition =
                new Vector2(
                    content.anchoredPosition.x,
                    TargetRelativeLocalPosCenteredClamped(target, false, center).y);
    }
}
