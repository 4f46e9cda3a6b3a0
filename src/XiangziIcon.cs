/*
 * After each enable, checks every frame until the parent NpcView's NPC holds an item. It then
 * shows that item's sprite tinted with its colour, or with its stuff's main-material colour when
 * it has one, and stops checking.
 */
using ObnoVo;
using UnityEngine;


public class XiangziIcon : MonoBehaviour
{
    public SpriteRenderer sr;

    private void OnEnable()
    {
        needupdate = true;
    }

    bool needupdate = false;
    void Update()
    {
        if (needupdate == false)
            return;
        NpcView nh = transform.GetComponentInParent<NpcView>();
        if (nh != null && nh.npc.ItemInHand != null)
        {
            ItemThing it = nh.npc.ItemInHand;
            sr.sprite = RenderPool.Instance.GetSprite(it.def.TexPath);
            Color c = it.def.Color;
            if (it.StuffDef != null)
                c = it.StuffDef.Item.BeMaterial.ColorWhenBeMain;
            sr.color = c;
            needupdate = false;
        }
    }
}
