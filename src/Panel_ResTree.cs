/*
 * Shows items lying on the ground as a two-level tree with seven fixed group nodes, each holding
 * one node per item definition whose label maps to that group. Init builds the groups, attaches a
 * node for each ground item and writes the group totals. After that, warehouse change events queue
 * item names, and OnUpdate refreshes those items and the totals at most once per world frame.
 * Nodes are cached in one dictionary keyed by group name or item name, so each is created once and
 * reused. Clicking an item node steps through matching found ground items, selecting and centering
 * the camera on the next one.
 */
using System.Collections.Generic;
using FairyGUI;
using UnityEngine;
using ObnoVo;
using ObnoVo.UI.InGame;

public class Panel_ResTree : Panel_Base
{
    /// <summary>
    /// Maps an item label to a 1-based group index from 1 to 7; items whose label is absent get no
    /// node.
    /// </summary>
    private static Dictionary<g_emItemLable, int> LableType;
    private static List<string> GroupNames;
    private static List<string> GroupIcon;
    
    private UI_panel_Res Panel;
    private FairyGUI.TreeViewRes Restree;

    private Dictionary<string, TreeNode> NodeObjs = new Dictionary<string, TreeNode>();

    public Panel_ResTree(UI_panel_Res p)
    {
        Panel = p;

        // With this set on the list, group cells hidden in Init take no space until an item of
        // theirs appears.
        p.m_n76.foldInvisibleItems = true;

        Restree = new TreeViewRes(p.m_n76);
        Restree.treeNodeRender = RenderTreeNode;
        Restree.OnAfterExpanded += OnAfterExpanded;


        Panel.opaque = false;
        p.m_n76.opaque = false;
    }

    /// <summary>
    /// Creates and caches an empty node on first request, so later calls with the same key return
    /// the same node.
    /// </summary>
    private TreeNode GetNode(string key)
    {
        TreeNode Node = null;

        if (!NodeObjs.TryGetValue(key, out Node))
        {
            Node = new TreeNode(false);
            NodeObjs[key] = Node;
        }

        return Node;
    }


    /// <summary>
    /// Group indices are 1-based, so group 3 reads GroupNames[2].
    /// </summary>
    private string GetGroupName(int index)
    {
        return GroupNames[index - 1];
    }

    public void Init()
    {
        // NodeObjs is not cleared here, so group and item nodes cached by an earlier Init are
        // re-added.
        Restree.root.RemoveChildren();

        int index = 1;
        foreach (var g in GroupNames)
        {
            var ndGroup = GetNode(g);
            // A nonzero ndata marks a group node for RenderTreeNode; item nodes keep 0 and carry
            // their item name in data2 instead.
            ndGroup.ndata = index;
            ndGroup.SetHasChild(true);
            Restree.root.AddChild(ndGroup);
            ndGroup.cell.visible = false;
            index++;
        }

        foreach (var kv in World.Instance.Warehouse.m_mapItemsAtGround)
        {
            var itNode = GetItemNode(kv.Key);
            if (itNode != null)
            {
                itNode.parent.cell.visible = true;
            }
        }
        UpdateLableCount();
    }

    public override void OnShow(object[] objs = null)
    {
        EventMgr.Instance.RegisterEvent(g_emEvent.WarehouseItemChange, OnWarehouseItemChange);
    }

    private void OnWarehouseItemChange(Thing sender, object[] obs)
    {
        // Only queues the name; duplicates are simply processed again in the next OnUpdate.
        ItemNeedUpdate.Add((string)obs[0]);
    }

    void UpdateLableCount()
    {
        // Seven slots, one per group, indexed by group number minus 1.
        int[] lableCount = new int[7];
        int[] lableCountReserved = new int[7];
        foreach (var kv in LableType)
        {
            var data = World.Instance.Warehouse.GetItemLableData(kv.Key);
            if (data != null)
            {
                // Several labels can share a slot, for example Wood and WoodBlock both add into
                // slot 2.
                lableCount[kv.Value - 1] += data[0];
                lableCountReserved[kv.Value - 1] += data[1];
            }
        }

        for (int i = 0; i < lableCount.Length; i++)
        {
            var g = GetGroupName(i + 1);
            var ndGroup = GetNode(g);
            (ndGroup.cell as GButton).title = string.Format("{0}", lableCount[i]);
        }
    }

    /// <summary>
    /// Item cells exist and are visible only after their group is expanded, so the children are
    /// refreshed at that point.
    /// </summary>
    private void OnAfterExpanded(TreeNode node)
    {
        for (int i = 0; i < node.numChildren; i++)
        {
            var child = node.GetChildAt(i);
            UpdateItem((string)child.data2);
        }
    }

    void UpdateData()
    {
    }


    private void RenderTreeNode(FairyGUI.TreeNode node)
    {
        var Panel = (UI_ResTreeNode)node.cell;
        // Cells are reused across nodes, so old handlers are cleared before new ones are added.
        Panel.onClick.Clear();

        if (node.data2 != null)
        {
            var def = ThingMgr.Instance.GetDef(g_emThingType.Item, (string)node.data2);
            Panel.icon = string.Format("thing://{0},{1},{2}", (int)def.Type, def.Name, null);
            Panel.m_icon.color = def.Color;
            Panel.data3 = def.Name;
            Panel.onClick.Add(OnClick);
            Panel.tooltips = def.ThingName + "\n" + def.Desc;
        }

        if (node.ndata != 0)
        {
            Panel.icon = "res\\Sprs\\object\\" + GroupIcon[node.ndata - 1];
            Panel.tooltips = GetGroupName(node.ndata);
        }

        Panel.onClick.Add(
            () =>
            {
                node.expanded = !node.expanded;
            }
        );
    }

    /// <summary>
    /// Kept across clicks so repeated clicks on one item step to the next matching thing instead of
    /// the same one.
    /// </summary>
    private int lastindex = -1;

    void OnClick(EventContext context)
    {
        var btn = (GButton)context.sender;
        var name = (string)btn.data3;
        var ts = ThingMgr.Instance.GetThingList(g_emThingType.Item);
        // Keeps the start in range if the list shrank; with 5 things and lastindex 4, the first
        // step wraps to 0.
        lastindex = Mathf.Clamp(lastindex, 0, ts.Count - 1);
        // At most one full lap, starting just after the previous hit; returns on the first found
        // ground item with the clicked name.
        for (int i = 0; i < ts.Count; i++)
        {
            lastindex++;
            if (lastindex == ts.Count)
            {
                lastindex = 0;
            }

            if (ts[lastindex] is ItemThing it)
            {
                if (it.AtG && it.BeFound)
                {
                    if (it.def.Name == name)
                    {
                        UILogicMode_Select.Instance.SelectThing(ts[lastindex]);
                        MapCamera.Instance.LookKey(ts[lastindex].Key);
                        return;
                    }
                }
            }
        }
    }

    public override void OnHide()
    {
    }


    /// <summary>
    /// Returns null when the item's label has no group; otherwise the new node is added under its
    /// group once.
    /// </summary>
    private TreeNode GetItemNode(string name)
    {
        TreeNode ndItem = null;
        if (!NodeObjs.TryGetValue(name, out ndItem))
        {
            var def = ThingMgr.Instance.GetDef(g_emThingType.Item, name);
            int group = 0;
            if (!LableType.TryGetValue(def.Item.Lable, out group))
            {
                return null;
            }

            ndItem = GetNode(name);
            ndItem.data2 = name;

            var ndGroup = GetNode(GetGroupName(group));
            ndGroup.AddChild(ndItem);
            return ndItem;
        }

        return ndItem;
    }

    private void UpdateItem(string name)
    {
        var ndItem = GetItemNode(name);
        if (ndItem == null)
        {
            return;
        }

        // Reveals the group once any of its items is updated.
        ndItem.parent.cell.visible = true;

        // Nothing to write until the group has been expanded and the item cell is shown.
        if (ndItem.cell == null || !ndItem.cell.visible)
        {
            return;
        }

        var datas = World.Instance.Warehouse.GetItemData(name);
        int v = 0, r = 0;
        if (datas != null)
        {
            v = datas[0];
            r = datas[1];
        }

        // With v=5 and r=2 the title is "5(-2)"; with r=0 it is just "5".
        var txt = string.Format("{0}{1}", v, (r > 0 ? string.Format("(-{0})", r) : string.Empty));

        // For example v=1 and r=3 turns the title red.
        if (v < r)
        {
            txt = GameDefine.BindUBBColor(Color.red, txt);
        }

        (ndItem.cell as GButton).title = txt;
    }

    private int lastItemupdate;
    private List<string> ItemNeedUpdate = new List<string>();

    public override void OnUpdate(float dt)
    {
        // Several OnUpdate calls in one world frame do the queued work only once.
        if (lastItemupdate == World.Instance.FrameCount)
        {
            return;
        }

        lastItemupdate = World.Instance.FrameCount;

        foreach (var item in ItemNeedUpdate)
        {
            UpdateItem(item);
        }

        if (ItemNeedUpdate.Count > 0)
        {
            UpdateLableCount();
        }

        ItemNeedUpdate.Clear();
    }

    /// <summary>
    /// Fills the static tables once; each list's order must match the group indices used in
    /// LableType.
    /// </summary>
    static Panel_ResTree()
    {
        var dic = new Dictionary<g_emItemLable, int>();
        dic.Add(g_emItemLable.Food, 1);
        dic.Add(g_emItemLable.Ingredient, 1);
        dic.Add(g_emItemLable.Meat, 1);
        dic.Add(g_emItemLable.Drug, 2);
        dic.Add(g_emItemLable.Wood, 3);
        dic.Add(g_emItemLable.WoodBlock, 3);
        dic.Add(g_emItemLable.Rock, 4);
        dic.Add(g_emItemLable.RockBlock, 4);
        dic.Add(g_emItemLable.Metal, 5);
        dic.Add(g_emItemLable.MetalBlock, 5);
        dic.Add(g_emItemLable.PlantProduct, 6);
        dic.Add(g_emItemLable.Leather, 6);
        dic.Add(g_emItemLable.Cloth, 6);
        dic.Add(g_emItemLable.LingStone, 7);
        dic.Add(g_emItemLable.SpellPaper, 7);
        dic.Add(g_emItemLable.Spell, 7);
        dic.Add(g_emItemLable.Dan, 7);
        dic.Add(g_emItemLable.SoulCrystal, 7);

        LableType = dic;

        GroupNames = new List<string> { "食物", "药物", "木头", "石头", "金属", "皮毛布料", "修行相关" };
        GroupIcon = new List<string>
            { "object_food001", "object_herbal", "object_wood", "object_stone", "object_ironingot", "object_ApieceOfFur", "object_fuzhou03b" };
    }
}
