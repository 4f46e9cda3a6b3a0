/*
 * Pops up a translucent circle that marks how far an element reaches. The Thing overload works out
 * a radius and a color. The float overload then grows the sprite's parent from zero scale with a
 * bouncing tween.
 */
using UnityEngine;
using DG.Tweening;
using ObnoVo;

public class ElementAreaShow : MonoBehaviour
{
    public SpriteRenderer spr;
    // Use this for initialization
    void Start()
    {

    }

  

    public void Show(Thing t)
    {
        transform.position = t.ViewPos;
        float r = 0;
        g_emElementKind kind = g_emElementKind.None;
        if(t != null && t.ElementSource!=null)
        {
            r = t.ElementSource.realR;
            // The source kind is shifted down by 6 and cast to g_emElementKind, and a result of
            // None shows nothing.
            kind = (g_emElementKind)(t.ElementSource.kind - 6);
            if (kind == g_emElementKind.None)
                return;
        }

        var c = GameDefine.GetElementColor(kind);
        c.a = 0.3f;
        Show(r,c);
    }
    public void Show(float r,Color c)
    {
        spr.transform.parent.gameObject.SetActive(true);
        spr.color = c;
        spr.transform.parent.localScale = Vector3.zero;
        spr.transform.parent.DOKill(true);
        // The scale is twice the radius, so r = 3 gives 6, but r of exactly 1 gives 1.
        var s = r * 2;
        if (r == 1)
        {
            s = 1;
        }
        spr.transform.parent.DOScale(Vector3.one * s, 0.5f).SetEase(Ease.InBounce);
    }
}
