/*
 * Shows a modal list of every gong name from PracticeMgr, sorted so gongs in the school's list
 * come first, then locked ones, then hidden ones. Clicking a row expands it and collapses the
 * others, and expanding fills in its details. Those details are two star charts (the gong's
 * requirements, and the chosen NPC's values when one is given), a stage list with tooltips, and a
 * choose button. Choosing stores the gong name and hides the window. OnHide then passes that name
 * to CallBack, calls CloseCallBack, and resumes the game that OnShowUpdate paused.
 */
using System;
using System.Linq;
using FairyGUI;
using UnityEngine;
using ObnoVo;
using ObnoVo.UI.InGame;

public class Wnd_SelectGongs2 : Window
{
    private UI_WindowSelectGong2 UIInfo;
    private Action<string> CallBack;
    private Action CloseCallBack;

    /// <summary>
    /// Name reported to CallBack on hide. Select seeds it and only a confirmed choice overwrites
    /// it, so closing without choosing reports the preselected name or null.
    /// </summary>
    private string selectGong;
    /// <summary>
    /// When set, the expanded panel shows a second chart and a match percentage for this NPC. When
    /// null, the NPC chart is hidden.
    /// </summary>
    private Npc npc;

    /// <summary>
    /// Both charts are created once and reused. Only their wrappers are rebuilt, so one chart moves
    /// to whichever panel is expanded.
    /// </summary>
    private StarofDavid SoDObjUnder;
    private StarofDavid SoDObjNpc;
    private GoWrapper wrapperunder;
    private GoWrapper wrappernpc;

    /// <summary>
    /// Records whether this window paused the game, so OnShowUpdate pauses only once and OnHide
    /// resumes only a pause it made.
    /// </summary>
    private bool pause;

    public static Wnd_SelectGongs2 Instance
    {
        get { return UILogicMgr.GetWindow<Wnd_SelectGongs2>(); }
    }

    protected override void OnInit()
    {
        this.UIInfo = UI_WindowSelectGong2.CreateInstance();
        this.draggable = false;
        this.contentPane = this.UIInfo;
        this.closeButton = this.UIInfo.m_n59;
        this.modal = true; //不允许操作父界面
        this.UIInfo.m_list.scrollItemToViewOnClick = true;
        this.UIInfo.m_list.foldInvisibleItems = true;
        // Stretches the window to the full root width before centering it.
        this.width = GRoot.inst.width;

        this.Center();
    }

    /// <summary>
    /// Lazily creates the requirement chart, then hosts it in the given panel's m_FiveBaseUnder
    /// slot and feeds it the six axis values.
    /// </summary>
    private void ShowSODUnder(UI_panel_Gong panel,float[] values)
    {
        if(this.SoDObjUnder == null)
        {
            this.SoDObjUnder = StarofDavid.NewView(new Color32(0xff,0x8e,0x00, 200),1);
            this.SoDObjUnder.transform.localPosition = Vector3.zero;
            this.SoDObjUnder.transform.localScale = Vector3.one * 70;
        }
        if(this.wrapperunder != null)
        {
            // Clearing wrapTarget before Dispose detaches the shared chart object, so disposing
            // the old wrapper does not destroy it.
            this.wrapperunder.wrapTarget = null;
            this.wrapperunder.Dispose();
        }            
        // A fresh wrapper is placed in this panel's slot, which takes the chart away from the
        // previously expanded panel.
        this.wrapperunder = new GoWrapper(this.SoDObjUnder.gameObject);
        panel.m_FiveBaseUnder.SetNativeObject(this.wrapperunder);
        
        this.SoDObjUnder.UpdateData(values);
    }

    private void ShowSODNpc(UI_panel_Gong panel, float[] values)
    {
        // A null array means there is no NPC. The existing chart is hidden, not destroyed, and no
        // wrapper is touched.
        if (values == null)
        {
            if (this.SoDObjNpc != null)
                this.SoDObjNpc.gameObject.SetActive(false);
            return;
        }                

        if (this.SoDObjNpc == null)
        {
            this.SoDObjNpc = StarofDavid.NewView(new Color32(0x70, 0xc9, 0xca, 170), 1);
            this.SoDObjNpc.transform.localPosition = Vector3.zero;
            this.SoDObjNpc.transform.localScale = Vector3.one * 70;
        }

        if (this.wrappernpc != null)
        {
            this.wrappernpc.wrapTarget = null;
            this.wrappernpc.Dispose();
        }
        // Reactivated here because an earlier call without an NPC may have hidden it.
        this.SoDObjNpc.gameObject.SetActive(true);
        this.wrappernpc = new GoWrapper(this.SoDObjNpc.gameObject);
        panel.m_FiveBaseNpc.SetNativeObject(this.wrappernpc);

        this.SoDObjNpc.UpdateData(values);
    }

    private void OnSelectGongUnit(EventContext context)
    {
        // The clicked child sits inside a UI_panel_Gong, so its parent identifies the row.
        var item = ((context.sender as GObject).parent as UI_panel_Gong);
        this.OnSelectItem(item);
    }

    /// <summary>
    /// Collapses every row except item (Mode index 0), then sets item's own state. A null item
    /// leaves all rows collapsed.
    /// </summary>
    private void OnSelectItem(UI_panel_Gong item, bool notclick = false)
    {
        for (var i = 0; i < this.UIInfo.m_list.numChildren; i++)
        {
            var target = (this.UIInfo.m_list.GetChildAt(i) as UI_panel_Gong);
            if (target == item)
                continue;
            target.m_Mode.selectedIndex = 0; 
        }

        if (item != null)
        {
            // A click (notclick false) toggles the row. Reopening from OnShowUpdate only opens it,
            // so a preselected row that is already expanded stays expanded.
            if(notclick == false || item.m_Mode.selectedIndex == 0)
                item.m_Mode.selectedIndex = item.m_Mode.selectedIndex == 1 ? 0 : 1;
            // Details are refreshed only on expand. Collapsing leaves the panel contents
            // untouched.
            if (item.m_Mode.selectedIndex == 1)
                this.UpdateGongData(item);
        }
        
    }

    private void UpdateGongData(UI_panel_Gong panel)
    {            
        // m_n48 is hidden only for hidden gongs (lock state 2).
        panel.m_n48.visible = panel.m_lock.selectedIndex == 2 ? false : true;
        var def = PracticeMgr.Instance.GetGongDef(panel.data as string);
        panel.m_desc.text = def.Desc;
        var list = def.Stages;
        panel.m_stages.foldInvisibleItems = true;                                    

        // The button carries the internal gong name that OnSelectGong reads back. It is clickable
        // only for gongs in the school list (lock state 0).
        panel.m_n39.data = def.Name;
        panel.m_n39.onClick.Add(this.OnSelectGong);
        panel.m_n39.enabled = panel.m_lock.selectedIndex == 0;

        var scolor = GameUlt.HtmlString2Color("#6f905a");
        var ecolor = GameUlt.HtmlString2Color("#dd7c35");

        // There are six chart axes. The first five come from the gong's requirements: -1 is drawn
        // as 0.1, and any other value is divided by 10, so 30 becomes 3. The sixth is fixed at
        // 0.1.
        var Values = new float[6];
        var fiveneed = def.GetFiveBaseNeed();
        for (var i = 0; i < fiveneed.Length; i++)
        {
            if (fiveneed[i] == -1)
            {
                Values[i] = 0.1f;
                continue;
            }
            Values[i] = fiveneed[i] / 10f;
        }
        
        Values[5] = (1.0f * 10) / 100f;

        // The requirement chart is fed before the same array is overwritten with the NPC's values
        // below.
        this.ShowSODUnder(panel, Values);

        if (this.npc != null)
        {
            for (var i = 0; i < 5; i++)
            {
                // Casting 0 to 4 to g_emNpcBasePropertyType reads the NPC's first five base
                // properties, each divided by 10 like the requirements.
                var val = this.npc.PropertyMgr.BaseData.GetValue((g_emNpcBasePropertyType)i) / 10;
                Values[i] = val;
            }

            // The sixth axis is Potential times 15, divided by 100. A potential of 2 gives 0.3.
            var exp = this.npc.PropertyMgr.Practice.Potential * 15f;
            Values[5] = exp / 100;
            this.ShowSODNpc(panel, Values);

            var glue = NpcPractice.GetFiveBaseEfficiency(def, this.npc);
            // The efficiency is shown as a whole-number percentage through the P0 format.
            panel.m_n40.text = string.Format("匹配程度：{0:P0}", glue);                                
        }
        else
        {                
            this.ShowSODNpc(panel, null);
        }

        // Stage rows beyond the gong's stage count are hidden. The first row always gets m_NoLine
        // index 1.
        for (int i = 0; i < panel.m_stages.numItems; i++)
        {
            var item = panel.m_stages.GetChildAt(i).asLabel;
            if(i == 0)
                (item as UI_GongStateUnit2).m_NoLine.selectedIndex = 1;
            if (i < list.Count)
            {
                item.visible = true;
                var next = list[i];
                item.title = next.DisplayName;                                                            
                // Stage title colors blend from scolor to ecolor by i/(Count-1). With three
                // stages, the blend factors are 0, 0.5 and 1.
                var color = Color.Lerp(scolor, ecolor, (i * 1.0f) / (list.Count - 1));
                item.titleColor = color;
                // The tooltip is built with UBB markup: the level text from GongStageLevelTxt,
                // then each neck's name, then every esoterica name collected under a separate
                // section.
                var dic = string.Format("[align=center]{1}[color=#FF8211]({0})[/color][/align]", GameDefine.GongStageLevelTxt[GameDefine.GetGongStageLevel(next.Level)], next.DisplayName);

                dic += "瓶颈\n";
                string alltxt = string.Empty;
                foreach (var neck in next.Necks)
                {                        
                    if(neck.Esoterocas != null)
                    {
                        foreach (var sears in neck.Esoterocas)
                        {
                            EsotericaData esotericaData = EsotericaMgr.Instance.GetSysEsoterica(sears);
                            alltxt += "[align=center][" + esotericaData.DisplayName +"][/align]";
                        }
                    }                        
                    dic += string.Format("[align=center][color=#ff0000]{0}[/color][/align]", neck.DisplayName);
                }
                if (!string.IsNullOrEmpty(alltxt))
                {
                    dic += string.Format("秘籍:\n[color=#483721]{0}[/color]\n", alltxt);
                }
                // When the stage has its own description, it is placed before the generated
                // tooltip text.
                if (string.IsNullOrEmpty(next.Desc))
                {
                    item.GetChild("title").tooltips = dic;
                }
                else
                {
                    item.GetChild("title").tooltips = next.Desc + "\n\n" + dic;
                }
            }
            else
            {
                item.visible = false;
            }
        }

        // m_Select switches between the no-NPC view (0) and the NPC view (1). The choose button
        // shows only when a result callback was given.
        panel.m_Select.selectedIndex = this.npc == null ? 0 : 1;
        panel.m_n39.visible = this.CallBack == null ? false : true;
    }

    /// <summary>
    /// Reads the gong name from the button. If the gong has SelectDesc, a confirmation message
    /// appears and the choice commits only when its result is "1". Committing sets selectGong and
    /// hides the window, and OnHide delivers the name.
    /// </summary>
    private void OnSelectGong(EventContext context)
    {
        var name = (context.sender as GObject).data as string;
        var def = PracticeMgr.Instance.GetGongDef(name);

        if(!string.IsNullOrEmpty(def.SelectDesc))
        {
            var title = string.Format("《{0}》", def.DisplayName);
            Wnd_Message.Show(def.SelectDesc, 2, (string rs) =>                 
             {
                 if (rs == "1")                    
                 {
                     this.selectGong = name;
                     this.Hide();
                 }
             }, true, title);
        }
        else
        {
            this.selectGong = name;
            this.Hide();
        }

        
    }

    /// <summary>
    /// Stores the callbacks, NPC and preselected name, then shows or refreshes the window, which
    /// runs OnShowUpdate.
    /// </summary>
    public void Select(Npc n, Action<string> cb = null, string selected = null, Action hide = null)
    {
        this.CloseCallBack = hide;
        this.CallBack = cb;
        this.npc = n;
        this.selectGong = selected;
        this.ShowOrUpdate();            
    }

    /// <summary>
    /// Sort key: 0 for gongs in the school list, 1 for others with Hide &lt;= 0, and 2 for hidden
    /// ones. These match the lock states set in OnShowUpdate.
    /// </summary>
    private int GetSortKValue(string name)
    {
        int result = 0;
        if(!SchoolMgr.Instance.GongList.Contains(name))
        {
            var def = PracticeMgr.Instance.GetGongDef(name);
            if(def.Hide <= 0)
            {
                result = 1;
            }
            else
            {
                result = 2;
            }
        }
        return result;
    }

    protected override void OnShowUpdate(params object[] objs)
    {
        if (this.pause == false)
        {
            MainManager.Instance.Pause(true);
            this.pause = true;
        }

        var gonlist = PracticeMgr.Instance.GetAllGongName();
        // Names are ordered by key alone. List.Sort is not stable, so the order within one key is
        // not guaranteed.
        gonlist.Sort((n1, n2) => 
        {

            return GetSortKValue(n1).CompareTo(
                GetSortKValue(n2));
        });

        UI_panel_Gong selectitem = null;

        // The list has a fixed set of children. Names fill them in order, and leftover children
        // are hidden.
        for (var i = 0; i < this.UIInfo.m_list.numItems; i++)
        {
            var item = (this.UIInfo.m_list.GetChildAt(i) as UI_panel_Gong);
                           
            if (i < gonlist.Count)
            {
                item.visible = true;
                var name = gonlist[i];
                var def = PracticeMgr.Instance.GetGongDef(name);
                item.title = def.DisplayName;                    
                item.data = def.Name;

                // Remembers the row that matches the preselected name, so it can be expanded after
                // the loop.
                if (def.Name == this.selectGong)
                    selectitem = item;
                item.m_element.m_Fouls.selectedIndex =(int) def.ElementKind;

                // Hidden gongs outside the school list get lock state 2 and a placeholder title in
                // place of their display name.
                if (SchoolMgr.Instance.GongList.Contains(name) == false)
                {
                    if(def.Hide <= 0)
                        item.m_lock.selectedIndex = 1;
                    else
                    {
                        item.m_lock.selectedIndex = 2;
                        item.title = "未知";
                    }
                        
                }
                else
                    item.m_lock.selectedIndex = 0;
                item.m_n0.onClick.Add(this.OnSelectGongUnit);
            }
            else
            {
                item.visible = false;
            }
        }

        // Opens the preselected row without toggling it. If no row matched, selectitem is null and
        // every row collapses.
        this.OnSelectItem(selectitem, true);
        GameWatch.Instance.PlayUIAudio("Sound/UI/Story");
    }

    

    /// <summary>
    /// CallBack runs before CloseCallBack, and both run before the game resumes.
    /// </summary>
    protected override void OnHide()
    {
        if (this.CallBack != null)
        {
            this.CallBack(this.selectGong);
        }

        if (this.CloseCallBack != null)
            this.CloseCallBack();

        if (this.pause)
        {
            MainManager.Instance.Play(0, true);
            this.pause = false;
        }
    }
}
