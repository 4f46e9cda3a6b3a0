/*
 * Shows a modal list of the player's active NPCs that pass fixed filters, an optional rank, and an
 * optional Condition. Disciples are listed first. Min and max counts decide whether the list
 * allows single or multiple selection, and they drive an "x/(min-max)" counter and the confirm
 * button. Items that fail EnableCheck are grayed and cannot stay selected. Confirming maps the
 * selected rows back to NPC IDs and passes them to CallBack. Hiding the window any other way
 * passes nothing.
 */
using FairyGUI;
using System;
using System.Collections.Generic;
using ObnoVo;
using ObnoVo.UI.InGame;

public class Wnd_SelectNpc : Window
{
    private UI_WindowSelectNpc UIInfo;
    private Action<List<int>> CallBack;

    /// <summary>
    /// g_emNpcRank.Normal means no rank filter. Any other value keeps only NPCs of that rank.
    /// </summary>
    private g_emNpcRank Mode;
    private int MinCount;
    private int MaxCount;
    /// <summary>
    /// IDs to preselect when the list is filled.
    /// </summary>
    private List<int> selectnpc;
    private bool withvistor;
    private string title;
    private Func<Npc, bool> Condition;
    private Func<Npc, string> ExDescFun;
    /// <summary>
    /// When it returns false, the item is grayed.
    /// </summary>
    private Func<Npc, bool> EnableCheck;
    public static Wnd_SelectNpc Instance
    {
        get { return UILogicMgr.GetWindow<Wnd_SelectNpc>(); }
    }

    protected override void OnInit()
    {
        this.UIInfo = UI_WindowSelectNpc.CreateInstance();
        this.contentPane = this.UIInfo;
        this.closeButton = UIInfo.m_frame.m_n5;
        this.UIInfo.m_n25.onClickItem.Add(this.OnListClick);
        // Confirm maps each selected child index back to the NPC ID stored in its data, hands the
        // list to CallBack, then hides. The close button never calls CallBack, because OnHide is
        // empty.
        this.UIInfo.m_n27.onClick.Add(() =>
        {
            if (this.CallBack != null)
            {
                var list = this.UIInfo.m_n25.GetSelection();
                var retresult = new List<int>();
                foreach (var item in list)
                {
                    var childitem = (this.UIInfo.m_n25.GetChildAt(item) as UI_Bnt_SelectNpcItem);
                    retresult.Add((int)childitem.data);
                }
                this.CallBack(retresult);
            }

            this.Hide();
        });
        this.modal = true;

        this.Center();
    }

    /// <summary>
    /// Also called with null after the list is filled, only to refresh the confirm button and the
    /// counter.
    /// </summary>
    private void OnListClick(EventContext context)
    {
        if (context != null && (this.MaxCount == 1 || (context.data as GObject).grayed))
        {
            var item = context.data as GObject;
            var index = this.UIInfo.m_n25.GetChildIndex(item);
            // A grayed item cannot stay selected. It is deselected, and the method returns before
            // the counter is refreshed.
            if (item.grayed)
            {
                this.UIInfo.m_n25.RemoveSelection(index);
                return;
            }

            // With a maximum of one, a click that leaves the item selected keeps only that item
            // selected. A click that deselected it clears the whole selection.
            var selectidx = this.UIInfo.m_n25.GetSelection();
            if (selectidx.Contains(index))
            {
                this.UIInfo.m_n25.ClearSelection();                    
                this.UIInfo.m_n25.AddSelection(index, false);
            }
            else
            {
                this.UIInfo.m_n25.ClearSelection();
            }                
        }
        
        var selects = this.UIInfo.m_n25.GetSelection();
        // Confirm is enabled only when the selection count lies within MinCount..MaxCount. The
        // counter then reads, for example, 2/(1-3).
        this.UIInfo.m_n27.enabled = selects.Count < MinCount || selects.Count > MaxCount ? false : true;
        this.UIInfo.m_n34.text = string.Format("{0}/({1}-{2})", selects.Count, MinCount, MaxCount);
    }
    /// <summary>
    /// 选择NPC
    /// </summary>
    /// <param name="mincount">最小选择数量</param>
    /// <param name="maxcount">最大选择数量</param>
    /// <param name="con">额外条  件</param>
    /// <param name="t">窗口标题</param>
    /// <param name="cb">回调</param>
    public void Select(Action<List<int>> cb, g_emNpcRank mode = g_emNpcRank.Normal,  int mincount = 1, int maxcount = 1, List<int> selected = null,Func<Npc,bool> con = null,string t = null,Func<Npc,string> exdesc = null,Func<Npc,bool> enablecheck = null,bool vistor = false)
    {
        this.withvistor = vistor;
        this.EnableCheck = enablecheck;
        this.MinCount = mincount;
        this.MaxCount = maxcount;
        this.Mode = mode;
        this.CallBack = cb;
        this.Condition = con;
        this.selectnpc = selected;
        this.ExDescFun = exdesc;
        this.title = t == null ? "请选择" : t;

        this.ShowOrUpdate();
    }

   
    protected override void OnShowUpdate(params object[] objs)
    {
        // Single selection is used only when exactly one NPC is required. Every other range uses
        // multiple selection by single click.
        if (this.MinCount == 1 && this.MaxCount == 1)
            this.UIInfo.m_n25.selectionMode = ListSelectionMode.Single;
        else
            this.UIInfo.m_n25.selectionMode = ListSelectionMode.Multiple_SingleClick;
        this.UIInfo.m_frame.title = this.title;
        this.BringToFront();

        var npcs = WorldMgr.Instance.curWorld.map.Things.GetPlayerActiveNpcs();
        // Disciples come first, then lower IDs. A disciple with ID 5 scores 899999995 and a
        // non-disciple with ID 3 scores -3, so the descending order puts the disciple first. Among
        // non-disciples, ID 3 (-3) precedes ID 7 (-7).
        npcs.Sort((n1, n2) => 
        {
            var n1value = (n1.IsDisciple ? 900000000 : 0) - n1.ID;
            var n2value = (n2.IsDisciple ? 900000000 : 0) - n2.ID;
            return n2value.CompareTo(n1value);
        });                        
        this.UIInfo.m_n25.RemoveChildrenToPool();
        
        for (var i = 0; i < npcs.Count; i++)
        {
            var npc = npcs[i];
                // Skips dead, invalid, hidden, puppet and zombie NPCs, visitors unless withvistor
                // is set, and any race other than Wisdom.
                if (npc.IsDeath 
                    || npc.IsValid == false
                    || (this.withvistor == false && npc.IsVistor)
                    || npc.IsHide
                    || npc.Race.RaceType != g_emNpcRaceType.Wisdom
                    || npc.IsPuppet
                    || npc.IsZombie)
                    continue;

            if (Mode != g_emNpcRank.Normal && npc.Rank != Mode)
                    continue;

                if (this.Condition != null && this.Condition(npc) == false)
                    continue;

                var item = this.UIInfo.m_n25.AddItemFromPool() as UI_Bnt_SelectNpcItem;
                item.title = npc.GetName();                
                item.data = npc.ID;
                item.m_Sex.selectedIndex = npc.Sex == g_emNpcSex.Male ? 0 : 1;
                item.m_n38.value = npc.HealthValue * 100;
                item.m_Nei.selectedIndex = npc.IsDisciple == false ? 0 : 1;
                if(this.EnableCheck != null && EnableCheck(npc) == false)
                {
                item.grayed = true;                        
                }
                else
                {
                    item.grayed = false;                        
                }                    
                // Preselection is applied as each item is added, so the IDs in selectnpc end up
                // selected.
                if(this.selectnpc != null && this.selectnpc.Contains(npc.ID))
                {
                    this.UIInfo.m_n25.AddSelection(this.UIInfo.m_n25.GetChildIndex(item), true);
                }
                if(this.ExDescFun != null)
                    item.tooltips = this.ExDescFun(npc);
                else
                    item.tooltips = null;

                // For disciple-rank NPCs, the gong name and stage level are appended to the
                // tooltip. When ExDescFun is null, this is the only tooltip text.
                if(npc.Rank == g_emNpcRank.Disciple)
                {
                    item.tooltips += string.Format("所修功法：{0}\n{1}", npc.PropertyMgr.Practice.Gong.DisplayName,GameDefine.GongStageLevelTxt[npc.PropertyMgr.Practice.GongStateLevel]);
                }
        }            
        this.OnListClick(null);
    }

    protected override void OnHide()
    {

    }
}
