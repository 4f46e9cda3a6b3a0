/*
 * Shows a popup list of ThingDefs looked up by name and type, each with its icon, element badge
 * and tooltip. An optional render callback can adjust every row. A click records the def name, and
 * quick mode closes the popup at once. Removing the popup from the stage hides the window, and
 * hiding hands the recorded name, or null when nothing was clicked, to CallBack.
 */
using FairyGUI;
using System;
using System.Collections.Generic;
using ObnoVo;
using ObnoVo.UI.InGame;

public class Wnd_SelectThing : Window
{
    private UI_WindowSelectThing UIInfo;
    private Action<string> CallBack;
    private string selectname;
    /// <summary>
    /// When set, a single click both records the choice and closes the popup.
    /// </summary>
    private bool Quick;
    private Action<UI_ThingSelectItem,int> RenderFunc;
    public static Wnd_SelectThing Instance
    {
        get { return UILogicMgr.GetWindow<Wnd_SelectThing>(); }
    }

    protected override void OnInit()
    {
        this.UIInfo = UI_WindowSelectThing.CreateInstance();
        this.contentPane = this.UIInfo;
        this.UIInfo.m_things.onClickItem.Add(this.OnClickItem);
    }        

    /// <summary>
    /// Only records the name. The callback runs later, when the popup closes.
    /// </summary>
    private void OnClickItem(EventContext context)
    {
        var target = context.data as UI_ThingSelectItem;
        this.selectname = target.data as string;
        if (this.Quick)
            GRoot.inst.HidePopup(this.contentPane);
    }
    /// <summary>
    /// 显示可选列表
    /// </summary>
    /// <param name="type">类型</param>
    /// <param name="selects">可选名称列表</param>
    /// <param name="cb">回调</param>
    /// <param name="title">标题</param>
    public void Select(List<string> selects,Action<string> cb, string title = "",g_emThingType type = g_emThingType.Item,bool quickselect = false,Action<UI_ThingSelectItem,int> render = null)
    {
        this.CallBack = cb;
        this.Quick = quickselect;
        this.RenderFunc = render;
        this.ShowOrUpdate(selects, type, title);
    }
    
    /// <summary>
    /// ShowOrUpdate passes the arguments in this order: the name list, the thing type, then the
    /// title.
    /// </summary>
    protected override void OnShowUpdate(object[] objs)
    {
        this.selectname = null;
        var selects = (List<string>)objs[0];
        var defs = (g_emThingType)objs[1];
        this.UIInfo.m_frame.title = (string)objs[2];
        this.UIInfo.m_things.RemoveChildrenToPool();
        for (int i = 0; i < selects.Count; i++)
        {
            ThingDef def = ThingMgr.Instance.GetDef(defs, selects[i]);
            var item = this.UIInfo.m_things.AddItemFromPool() as UI_ThingSelectItem;
            item.title = def.ThingName;
            item.m_element.m_Fouls.selectedIndex =(int) def.ElementKind;
            item.m_element.visible = def.ElementKind == g_emElementKind.None ? false : true;
            item.icon = def.GetTexPath(0);
            item.m_icon.color = def.Color;
            item.tooltips =def.ThingName + "\n" + def.Desc;
            item.data = def.Name;
            // Runs after the default fill, so the render callback can override any field of the
            // row using its index.
            if (this.RenderFunc != null)
                this.RenderFunc(item, i);
        }
        GRoot.inst.ShowPopup(this.contentPane);
        // The popup can close by quick selection or by dismissal, and either way this handler
        // hides the window, which triggers OnHide.
        this.contentPane.onRemovedFromStage.Add(this.Hide);
    }

    /// <summary>
    /// Reports selectname, which is null when the popup closed without a click.
    /// </summary>
    protected override void OnHide()
    {
        base.OnHide();
        if (this.CallBack != null)
            this.CallBack(this.selectname);           
    }

    private void UpdateData()
    {
       
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();
    }
}
