/*
 * A window that edits the storage filter of one AreaStorage: excluded item labels grouped by item
 * kind, six element toggles, a priority chosen from m_Level, a two-handle tier range and five
 * quality toggles. Select stores the area and shows the window, and OnShowUpdate loads the area's
 * settings into the controls. Element toggles and priority write to the area immediately. Labels,
 * tier range and qualities are copied back only in OnHide, which then calls CleanExcludeItems.
 * OnUpdate hides the window once the selection moves to another area, and reopens it when the new
 * area has the same def.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FairyGUI;
using UnityEngine;
using ObnoVo;
using ObnoVo.UI.InGame;

public class Wnd_StorageArea:Window
{
    public static Wnd_StorageArea Instance {
        get { return UILogicMgr.GetWindow<Wnd_StorageArea>(); }
    }

    UI_WindowStorage UIInfo;
    protected override void OnInit()
    {
        UIInfo = UI_WindowStorage.CreateInstance();
        contentPane = UIInfo;
        closeButton = UIInfo.m_frame.m_n5;
        UIInfo.m_rate.m_left.IntMode = true;
        UIInfo.m_rate.m_right.IntMode = true;

        // Both handles share OnRangeChanged, which tells them apart by the sender's name.
        UIInfo.m_rate.m_left.onChanged.Add(OnRangeChanged);
        UIInfo.m_rate.m_right.onChanged.Add(OnRangeChanged);

        if (bnts == null)
        {
            bnts = new GButton[]
            {
            UIInfo.m_n58,
            UIInfo.m_n43,
            UIInfo.m_n46,
            UIInfo.m_n49,
            UIInfo.m_n52,
            UIInfo.m_n55,
            };
        }
        // Toggle i writes area.IncludeElement[i]. The index is kept in data so the shared lambda
        // knows which slot to set. The lambda reads the area field when the event fires, so it
        // follows whatever Select stored last.
        for(int i=0;i<bnts.Length;i++)
        {
            bnts[i].data = i;
            bnts[i].onChanged.Add((context) =>
            {
                GButton b = context.sender as GButton;
                area.IncludeElement[(int)b.data] = b.selected;
            });
        }

        // Priority is the number parsed from the clicked item's text, while OnShowUpdate sets the
        // selection by using area.Priority as an index.
        UIInfo.m_Level.onClickItem.Add((context) =>
        {
            GButton d = context.data as GButton;
            int p = int.Parse(d.text);
            area.Priority = p;
        });

        Center();
    }

    /// <summary>
    /// Keeps the handles from crossing: moving the left handle sets the right handle's lower
    /// MoveRange bound, and moving the right one sets the left handle's upper bound. Labels show
    /// value+1 floored, so a value of 2.6 shows as 3.
    /// </summary>
    private void OnRangeChanged(EventContext context)
    {
        UI_SliderH ml = UIInfo.m_rate.m_left;
        UI_SliderH mr = UIInfo.m_rate.m_right;
        GSlider gs = context.sender as GSlider;
        bool b = gs.name == "left";
        if(b)
        {
            mr.MoveRange.x= (float)gs.value;
            UIInfo.m_n34.text = string.Format("[{0:N0}阶", Mathf.FloorToInt((float)gs.value+1));
        }
        else
        {
            ml.MoveRange.y = (float)gs.value;
            UIInfo.m_n35.text = string.Format("{0:N0}阶]", Mathf.FloorToInt((float)gs.value + 1));
        }
    }

    private void OnClickItem(EventContext context)
    {
    }

    AreaStorage area;
    GButton[] bnts;
    public void Select(AreaStorage a)
    {
        area = a;
        ShowOrUpdate();
    }
    protected override void OnShowUpdate(params object[] objs)
    {
        string[] names = new string[] {
        "杂项",
        "材料",
        "装备",
        "消耗",
        "修炼"
        };
        // Kinds None through Practice are cast to indexes 0..4, which pick the child of m_n25 and
        // the entry in names.
        for (g_emItemKind i = g_emItemKind.None; i <= g_emItemKind.Practice; i++)
        {
            UI_Item_Storage ui = UIInfo.m_n25.GetChildAt((int)i) as UI_Item_Storage;
            ui.m_title.data = (int)i;
            // Clicking a kind's title checkbox selects or clears all of that kind's labels through
            // AllSelect.
            ui.m_title.onClick.Add((context) =>
            {
                UI_Checkbox s = context.sender as UI_Checkbox;
                AllSelect((g_emItemKind)s.data, s.selected);
            });
            ui.title = names[(int)i];

            ui.m_n17.RemoveChildrenToPool();

            List<g_emItemLable> lables = GameDefine.ItemKindLinkLables[i];
            // The title starts checked and is unchecked if any label of the kind is excluded, so
            // it stays checked only when the whole kind is included; unchecking a label by click
            // also clears it.
            ui.m_title.selected = true;
            for (int k=0;k< lables.Count;k++)
            {
                g_emItemLable l = lables[k];
                UI_Checkbox st = ui.m_n17.AddItemFromPool() as UI_Checkbox;
                st.title = GameDefine.GetItemLalbeName(l);
                st.data = (int)l;
                st.onClick.Add((context) =>
               {
                   UI_Checkbox s = context.sender as UI_Checkbox;
                   if (!s.selected)
                   {
                       ui.m_title.selected = false;
                   }
               });
                if (this.area.ExcludeItemLable.Contains((int)l))
                {
                    st.selected = false;
                    ui.m_title.selected = false;
                }
                else
                    st.selected = true;
            }
        }

        for(int i=0;i<bnts.Length;i++)
        {
            bnts[i].selected = area.IncludeElement[i];
        }

        UIInfo.m_Level.selectedIndex = area.Priority;

        // The right handle shows y-1 and OnHide writes back floor+1, so a stored y of 5 puts the
        // handle at 4 and saves 5 again. Calling onChanged directly updates the labels and
        // MoveRange limits as if the handles had moved.
        UIInfo.m_rate.m_left.value = area.IncludeItemRate.x;
        UIInfo.m_rate.m_right.value = area.IncludeItemRate.y-1;
        UIInfo.m_rate.m_left.onChanged.Call();
        UIInfo.m_rate.m_right.onChanged.Call();

        UIInfo.m_nq0.selected = area.IncludeItemQ[0];
        UIInfo.m_nq1.selected = area.IncludeItemQ[1];
        UIInfo.m_nq2.selected = area.IncludeItemQ[2];
        UIInfo.m_nq3.selected = area.IncludeItemQ[3];
        UIInfo.m_nq4.selected = area.IncludeItemQ[4];
    }

    /// <summary>
    /// Each frame, stretches m_bar from the middle of the left grip to the right grip's x. For
    /// example, a left grip at x 10 with width 20 and a right grip at x 110 give a bar at x 20 with
    /// width 100.
    /// </summary>
    private void UpdateRangeView()
    {
        UI_SliderH ml = UIInfo.m_rate.m_left;
        UI_SliderH mr = UIInfo.m_rate.m_right;

        GImage rorad = UIInfo.m_rate.m_bar;
        float addx = ml.m_grip.width / 2;
        float w = mr.m_grip.x-ml.m_grip.x;

        rorad.x = ml.m_grip.x + addx;
        rorad.width = w;
    }

    private void AllSelect(g_emItemKind k, bool v)
    {
        UI_Item_Storage ui = UIInfo.m_n25.GetChildAt((int)k) as UI_Item_Storage;
        if (v)
            ui.m_n17.SelectAll();
        else
            ui.m_n17.SelectNone();
    }

    protected override void OnHide()
    {
        base.OnHide();

        // Exclusions are rebuilt from scratch. When the area has no grids, the method returns
        // right after clearing them, so the range and quality settings stay as they were and
        // CleanExcludeItems is not called.
        area.ExcludeItemLable.Clear();

        if (area.m_lisGrids.Count == 0)
            return;
        for (g_emItemKind i = g_emItemKind.None; i <= g_emItemKind.Practice; i++)
        {
            UI_Item_Storage ui = UIInfo.m_n25.GetChildAt((int)i) as UI_Item_Storage;
            // Each unchecked label checkbox adds the label value that OnShowUpdate stored in its
            // data.
            foreach(GObject g in ui.m_n17.GetChildren())
            {
                UI_Checkbox cb = g as UI_Checkbox;
                if (!cb.selected)
                    area.ExcludeItemLable.Add((int)cb.data);
            }
        }

        area.IncludeItemRate.x = Mathf.FloorToInt((float)UIInfo.m_rate.m_left.value);
        area.IncludeItemRate.y = Mathf.FloorToInt((float)UIInfo.m_rate.m_right.value)+1;
        area.IncludeItemQ[0] = UIInfo.m_nq0.selected;
        area.IncludeItemQ[1] = UIInfo.m_nq1.selected;
        area.IncludeItemQ[2] = UIInfo.m_nq2.selected;
        area.IncludeItemQ[3] = UIInfo.m_nq3.selected;
        area.IncludeItemQ[4] = UIInfo.m_nq4.selected;

        area.CleanExcludeItems();
    }

    protected override void OnUpdate()
    {
        // If the new selection shares the area's def, the window is hidden, which saves the old
        // area in OnHide, and then Select shows the new area. Any other change only hides the
        // window.
        if (UILogicMode_Select.Instance.CurSelectArea != area)
        {
            if (UILogicMode_Select.Instance.CurSelectArea != null )
            {
                if(UILogicMode_Select.Instance.CurSelectArea.def == area.def)
                {
                    Hide();
                    Select(UILogicMode_Select.Instance.CurSelectArea as AreaStorage);
                }
                else
                    Hide();
            }
            else 
                Hide();
        }
        // Runs every frame, even right after the window was hidden above.
        UpdateRangeView();
        base.OnUpdate();
    }
}
