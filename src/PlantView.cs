/*
 * Drives how a plant looks on the map: the main sprite's image, tint and scale, and the glow
 * sprite and light of plants that glow. Init casts the thing to PlantThing, sizes it by the def's
 * TexScale and hides the glow. Cutting switches the glow off, and so does burning, which also
 * tints the main sprite dark. Recovery restores the def colour and lets ShowGlow decide again
 * whether the glow shows.
 */
using UnityEngine;
using ObnoVo;

//植物的表现：主图，夜光，大小，燃烧
public class PlantView : ThingViewBase
{
    public SpriteRenderer MainSpr;
    public SpriteRenderer GlowSpr;
    public PlantThing plant;

    private static readonly Color FireColor = new Color(0.25f, 0.2f, 0.18f, 1f);

    protected override void OnInit(Thing t)
    {
        plant = t as PlantThing;
        transform.localScale = Vector3.one * t.def.TexScale;
        if (GlowSpr != null)
        {
            GlowSpr.enabled = false;
        }
    }

    public void ChangeMainSpr(string path)
    {
        if (MainSpr == null)
            return;
        if (string.IsNullOrEmpty(path))
        {
            MainSpr.enabled = false;
            return;
        }
        MainSpr.enabled = true;
        MainSpr.sprite = RenderPool.Instance.GetSprite(path);
    }

    public void ChangeMainSprColor(Color c)
    {
        if (MainSpr != null)
            MainSpr.color = c;
    }

    public void SetScale(float s)
    {
        // s multiplies the def's TexScale, so s = 1 gives back the size set in Init.
        transform.localScale = Vector3.one * s * thing.def.TexScale;
    }

    public void SetPostion(Vector3 pos)
    {
        // z follows y. For y 3 on a map of Size 100, the value is (int)(3 - 100 - 0.1) =
        // (int)(-97.1) = -97, because the cast truncates toward zero.
        pos.z = (int)(pos.y - thing.map.Size - 0.1);
        transform.position = pos;
    }

    //夜光植物显示光晕，off为关闭
    public void ShowGlow(bool off = false)
    {
        if (GlowSpr == null)
            return;
        string path = plant != null && plant.def.Plant != null ? plant.def.Plant.GlowTexPath : null;
        // The glow shows only if the thing is a PlantThing, GlowPlant is set and its def has a
        // non-empty GlowTexPath. off forces it hidden.
        bool show = !off && plant != null && plant.GlowPlant && !string.IsNullOrEmpty(path);
        GlowSpr.enabled = show;
        if (show)
            GlowSpr.sprite = RenderPool.Instance.GetSprite(path);
        if (show)
            TrunOnLight();
        else
            TrunOffLight();
    }

    //树被砍倒：光和光晕熄灭
    public void CutEnd()
    {
        TrunOffLight();
        ShowGlow(true);
    }

    //野火烧过：变成焦黑
    public void FireRemove()
    {
        ChangeMainSprColor(FireColor);
        ShowGlow(true);
    }

    //恢复
    public void FireRest()
    {
        ChangeMainSprColor(thing.def.Color);
        ShowGlow();
    }
}
