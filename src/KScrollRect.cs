/*
 * Each read recomputes both bounds into ScrollRect's own fields. The view is the viewport's local
 * rect (or this object's own rect when there is no viewport), and the content is its rect shifted
 * by its anchored position.
 */
using UnityEngine;
using UnityEngine.UI;

//! 滚动区域：给WrapList_UGUI提供内容和可视区的范围（在可视区的坐标下）。
public class KScrollRect : ScrollRect
{
    public Bounds ContentBounds
    {
        get
        {
            UpdateBounds();
            return m_ContentBounds;
        }
    }

    public Bounds ViewBounds
    {
        get
        {
            UpdateBounds();
            return m_ViewBounds;
        }
    }

    void UpdateBounds()
    {
        RectTransform view = viewport != null ? viewport : transform as RectTransform;
        Rect rcView = view != null ? view.rect : new Rect();
        m_ViewBounds = new Bounds(rcView.center, rcView.size);
        if (content == null)
        {
            // With no content, the content is treated as filling the view exactly.
            m_ContentBounds = m_ViewBounds;
            return;
        }
        Rect rcContent = content.rect;
        Vector2 offset = content.anchoredPosition;
        // A content rect centred at (0,-100) with anchoredPosition (0,50) gives a centre of
        // (0,-50).
        m_ContentBounds = new Bounds(rcContent.center + offset, rcContent.size);
    }
}
