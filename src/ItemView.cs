/*
 * Presents an item in the world. InitItem shows either a model or a tinted sprite, gives treasures
 * a rarity-tinted halo, turns on lighting and may show a ray. SetLayer and SetSprVisable change
 * the sprites together, and Leave removes the icon, the model and the view itself.
 */
using UnityEngine;
using ObnoVo;

public class ItemView : ThingViewBase
{
    public SpriteRenderer MainSpr;
    public SpriteRenderer HaloSpr;
    public TrailRenderer Trail;
    public LightHepler Light;
    private GameObject mod;
    public ItemThing it;
    protected override void OnInit(Thing t)
    {
        // The view's scale comes from the definition's TexScale.
        transform.localScale = Vector3.one * t.def.TexScale;
    }

    public void SetLayer(string name, int order = 0)
    {
        if (MainSpr != null)
        {
            MainSpr.sortingLayerName = name;
            MainSpr.sortingOrder = order;
        }

        if (HaloSpr != null)
        {
            HaloSpr.sortingLayerName = name;
            HaloSpr.sortingOrder = order;
        }
    }

    public void SetSprVisable(bool b)
    {
        if (MainSpr != null)
        {
            MainSpr.enabled = b;
        }
        if (HaloSpr != null)
        {
            HaloSpr.enabled = b;
        }

		// icon is inherited from ThingViewBase and can be null.
		if (icon != null) {
            icon.enabled = b;
		}
    }

    public void InitItem(ItemThing item, string txtpath)
    {
        it = item;
        if (Trail != null)
        {
            Trail.enabled = false;
        }

        if (Light != null)
        {
            Light.gameObject.SetActive(false);
        }

        // A model path takes priority over the sprite. The model sits at the view's origin and
        // MainSpr is hidden.
        if (!string.IsNullOrEmpty(item.GetModPath()))
        {
            mod = ResourceLoader.Inst.NewGameObject(item.GetModPath(), string.Empty);
            mod.transform.SetParent(transform);
            mod.transform.localPosition = Vector3.zero;
            mod.transform.localRotation = Quaternion.identity;
            MainSpr.enabled = false;
        }



        else
        {
            MainSpr.enabled = true;
            // When this branch runs, the item's name is logged and a fallback sprite path is used
            // in its place.
            if (GException.G_LogProcessError(!string.IsNullOrEmpty(txtpath)))
            {
                KLog.Err("have no tex:" + item.def.Name);
                txtpath = "res/Sprs/object/object_wood001";
            }
            MainSpr.sprite = RenderPool.Instance.GetSprite(txtpath);
            // Items in a storage area keep a fixed facing. Elsewhere flipX is random, true for 49
            // of the 100 possible values (51 to 99).
            if (item.SpaceThing != null && item.SpaceThing.ParentArea != null && item.SpaceThing.ParentArea.def.IsStorage>0) {
                MainSpr.flipX = false;
            } else {
                MainSpr.flipX = Random.Range(0, 100) > 50;
            }
            Color c = item.def.Color;
            // The stuff material's color replaces the definition color only when the whole chain
            // is present.
            if (item.StuffDef != null && item.StuffDef.Item != null && item.StuffDef.Item.BeMaterial != null)
            {
                c = item.StuffDef.Item.BeMaterial.ColorWhenBeMain;
            }
            MainSpr.color = c;

        }
        if (item.IsFaBao)
        {
            var c = GameDefine.GetRateColor(item.Rate);
            // A white rarity color becomes grey. Alpha is then scaled by 0.4, so the grey ends at
            // alpha 0.32.
            if (c == Color.white)
            {
                c = new Color(0.7f, 0.7f, 0.7f, 0.8f);
            }
            c *= new Color(1, 1, 1, 0.4f);
            HaloSpr.color = c;
        }
        TrunOnLight();

        // The ray is shown only for items that need a click and have rate 3 or higher.
        if (item.NeedClick && item.Rate >= 3)
        {
            ShowItemRay(GameDefine.GetRateColor(item.Rate));
        }

    }

    protected override void OnPickUp()
    {
        HideItemRay();
    }

    public void Leave()
    {
        RemoveIcon();
        ResourceLoader.Destroy(mod);
        ResourceLoader.Destroy(gameObject);
    }
}
