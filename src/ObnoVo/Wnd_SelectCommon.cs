/*
 * Generic list-selection dialog. Select stores names, count limits, an optional filter, tooltips,
 * enabled flags and a renderer, then shows or refreshes the window. OnShowUpdate builds one item
 * per name that passes the filter and stores the name's original index in the item's data. The
 * confirm button returns those indices to the callback. Closing the window without confirming
 * makes OnHide call the callback with null.
 */
using FairyGUI;
using FairyGUI.Utils;
using UnityEngine;
using ObnoVo.UI.InGame;
using System;
using System.Collections.Generic;

namespace ObnoVo
{
    public class Wnd_SelectCommon : Window
    {
        private UI_WindowSelectCommon UIInfo;
        /// <summary>
        /// Receives the original name indices of the chosen items, or null when nothing was
        /// selected or the dialog was dismissed.
        /// </summary>
        private Action<List<int>> CallBack;
        private int MinCount;
        private int MaxCount;
        private List<int> selectd;
        private List<string> selectlist;
        private List<bool> enables;
        private List<string> tips;
        private Func<int, bool> Condition;
        private Action<UI_NormlSelectItem, int> RenderFunc;
        private string title;
        /// <summary>
        /// Set when confirm has invoked the callback, so that OnHide does not invoke it a second
        /// time.
        /// </summary>
        bool called;

        public static Wnd_SelectCommon Instance
        {
            get
            {
                return UILogicMgr.GetWindow<Wnd_SelectCommon>();
            }
        }
        protected override void OnInit()
        {
            UIInfo = UI_WindowSelectCommon.CreateInstance();
            this.contentPane = UIInfo;
            closeButton = UIInfo.m_frame.m_n5.asButton;
            UIInfo.m_n25.onClickItem.Add(OnListClick);

            UIInfo.m_n27.onClick.Add(() =>
            {
                if (CallBack != null)
                {
                    // Selection positions are child positions. Each item's data maps it back to
                    // the original name index, which matters when Condition has filtered some out.
                    List<int> indexs = UIInfo.m_n25.GetSelection();
                    List<int> rs = null;
                    foreach (int i in indexs)
                    {
                        GButton gb = UIInfo.m_n25.GetChildAt(i).asButton;
                        if (rs == null)
                            rs = new List<int>();
                        rs.Add((int)gb.data);
                    }
                    // Set before the callback and Hide, because Hide triggers OnHide, which checks
                    // this flag.
                    called = true;
                    CallBack.Invoke(rs);
                }
                this.Hide();
            });
            modal = true;
            Center();
        }

        void OnListClick(EventContext context)
        {
            // For single selection, greyed items cannot stay selected. Clicking an item keeps it
            // as the only selection, or clears everything if the click deselected it.
            if (context != null && MaxCount == 1)
            {
                GObject obj = context.data as GObject;
                int index = UIInfo.m_n25.GetChildIndex(obj);
                if (obj.grayed)
                {
                    UIInfo.m_n25.RemoveSelection(index);
                    return;
                }
                if (UIInfo.m_n25.GetSelection().Contains(index))
                {
                    UIInfo.m_n25.ClearSelection();
                    UIInfo.m_n25.AddSelection(index);
                }
                else
                {
                    UIInfo.m_n25.ClearSelection();
                }
            }
            List<int> index2 = UIInfo.m_n25.GetSelection();
            // Confirm is enabled only when the count is within [MinCount, MaxCount]. Text like
            // "2/(1-3)" shows the count and the limits.
            UIInfo.m_n27.enabled = index2.Count >=  MinCount && index2.Count <= MaxCount;
            UIInfo.m_n34.text = string.Format("{0}/({1}-{2})", index2.Count, MinCount, MaxCount);
        }

        public void Select(List<string> names, Action<List<int>> cb, int mincount = 1, int maxcount = 1, List<int> selected = null, Func<int, bool> con = null, List<string> _tips = null,
            List<bool> _enable = null, string t = "请选择", Action<UI_NormlSelectItem, int> RenderItem = null)
        {
            MinCount = mincount;
            MaxCount = maxcount;
            CallBack = cb;
            selectlist = names;
            Condition = con;
            selectd = selected;
            tips = _tips;
            enables = _enable;
            RenderFunc = RenderItem;
            title = t;
            ShowOrUpdate();
        }
        protected override void OnShowUpdate(params object[] objs)
        {
            called = false;
            // Single mode is used only when both limits are 1. Every other range allows toggling
            // several items with single clicks.
            if (MinCount == 1 && MaxCount == 1)
            {
                UIInfo.m_n25.selectionMode = ListSelectionMode.Single;
            }
            else
            {
                UIInfo.m_n25.selectionMode = ListSelectionMode.Multiple_SingleClick;
            }
            BringToFront();
            UIInfo.m_frame.title = title;
            UIInfo.m_n25.RemoveChildrenToPool();
            for (int i = 0; i < selectlist.Count; ++i)
            {
                string name = selectlist[i];
                // Items that fail Condition are skipped, but i still counts them. Tips, enabled
                // flags and preselection therefore all use original indices and must be as long as
                // names.
                if (Condition != null && !Condition(i)) continue;

                UI_NormlSelectItem ir = UIInfo.m_n25.AddItemFromPool() as UI_NormlSelectItem;
                ir.title = name;
                ir.data = i;
                if (tips != null)
                {
                    ir.tooltips = tips[i];
                }
                else
                {
                    ir.tooltips = null;
                }
                if (enables != null)
                {
                    ir.grayed = !enables[i];
                }
                else
                {
                    ir.grayed = false;
                }
                ir.m_element.m_Fouls.selectedIndex = 0;
                if (RenderFunc != null)
                {
                    RenderFunc(ir, i);
                }
                else
                {
                    ir.icon = "res/Sprs/object/object_HULUdanyao01";
                    ir.m_icon.color = Color.white;
                    ir.m_element.m_Fouls.selectedIndex = 0;
                }
                // The element marker is shown only when the renderer has set m_Fouls to a non-zero
                // page. The default branch always hides it.
                ir.m_element.visible = ir.m_element.m_Fouls.selectedIndex != 0;
                if (selectd != null && selectd.Contains(i))
                {
                    // Preselected original indices are converted to child positions, because
                    // filtering can shift them.
                    UIInfo.m_n25.AddSelection(UIInfo.m_n25.GetChildIndex(ir), true);
                }
            }
            // Passing null skips the single-select handling and only sets the confirm state and
            // the counter for the initial selection.
            OnListClick(null);
        }
        protected override void OnHide()
        {
            // A dismissal without confirming still reports back, with null.
            if (!called && CallBack != null)
                CallBack(null);
        }
    }
}
