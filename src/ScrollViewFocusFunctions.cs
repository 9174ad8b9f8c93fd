/*
 * Scrolls a ScrollRect so a chosen point of its content sits at the viewport centre, either at
 * once or eased over time. Both public paths feed a content-space point into
 * FocusedScrollPosition, which turns it into a normalized position; FocusOnItem first converts an
 * item's centre into that space.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public static class ScrollViewFocusFunctions
{
    public static void FocusAtPoint(ScrollRect scrollView, Vector2 focusPoint)
    {
        scrollView.normalizedPosition = FocusedScrollPosition(scrollView, focusPoint);
    }

    public static void FocusOnItem(ScrollRect scrollView, RectTransform item)
    {
        Vector2 itemCenterPoint = scrollView.content.InverseTransformPoint(item.TransformPoint(item.rect.center));
        // Local points are measured from the content pivot; adding size times pivot measures them
        // from the bottom-left corner instead, as FocusedScrollPosition expects.
        FocusAtPoint(scrollView, itemCenterPoint + Vector2.Scale(scrollView.content.rect.size, scrollView.content.pivot));
    }

    public static IEnumerator FocusAtPointCoroutine(ScrollRect scrollView, Vector2 focusPoint, float duration = 0.25f)
    {
        var startPosition = scrollView.normalizedPosition;
        var targetPosition = FocusedScrollPosition(scrollView, focusPoint);
        for (var timer = 0f; timer < duration; timer += Time.unscaledDeltaTime)
        {
            var ratio = 1 - timer / duration;
            // Eases out with 1 - (1 - t)^2, e.g. halfway through gives 0.75; unscaled time keeps
            // it moving while timeScale is zero.
            scrollView.normalizedPosition = Vector2.Lerp(startPosition, targetPosition, 1 - ratio * ratio);
            yield return null;
        }

        scrollView.normalizedPosition = targetPosition;
    }

    private static Vector2 FocusedScrollPosition(ScrollRect scrollView, Vector2 focusPoint)
    {
        Vector2 contentScale = scrollView.content.localScale;
        var contentSize = Vector2.Scale(scrollView.content.rect.size, contentScale);
        var viewportSize = ((RectTransform)scrollView.content.parent).rect.size;
        focusPoint = Vector2.Scale(focusPoint, contentScale);

        var scrollPosition = scrollView.normalizedPosition;
        // Centres the point: content 3840 wide, viewport 1920, point 1920 gives (1920 - 960) /
        // 1920 = 0.5; an axis whose content fits keeps its current value.
        if (contentSize.x > viewportSize.x)
            scrollPosition.x = Mathf.Clamp01((focusPoint.x - viewportSize.x * 0.5f) / (contentSize.x - viewportSize.x));
        if (contentSize.y > viewportSize.y)
            scrollPosition.y = Mathf.Clamp01((focusPoint.y - viewportSize.y * 0.5f) / (contentSize.y - viewportSize.y));
        return scrollPosition;
    }
}
