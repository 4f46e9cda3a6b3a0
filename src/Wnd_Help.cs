/*
 * Shows a help browser. Top-level entries from GetHelpChildren(null) fill m_menu when the window
 * shows. Clicking an entry shows its text and expands or collapses its children inside that
 * entry's m_childitem list. Clicking a child shows its text and scrolls to the top. ShowHelp opens
 * the window directly at a named entry.
 */
using FairyGUI;
using FairyGUI.Utils;
using UnityEngine;
using ObnoVo.UI.InGame;
using ObnoVo;


public  class Wnd_Help : Window
{
    UI_WindowHelp UIInfo;

    public Wnd_Help()
    {
    }

    public static Wnd_Help Instance
    {
        get => UILogicMgr.GetWindow<Wnd_Help>();
    }
    protected override void OnInit()
    {
        UIInfo = UI_WindowHelp.CreateInstance();
        contentPane = UIInfo;
        closeButton = UIInfo.m_frame.m_n5;
        Center();
    }

    private void OnClickItem(EventContext context)
    {
        // The sender is the m_n19 button, and its parent is the menu item that UpdateMenu toggles.
        var gitem = (GObject)context.sender;

        UIHelpDef hdef =  UILogicMgr.Instance.GetHelpDef((string)gitem.data);
        UIInfo.m_Text.text = hdef.Text;

        UpdateMenu(gitem.parent as UI_HelpMenuItem, hdef, true);
    }

    protected override void OnShowUpdate(params object[] objs)
    {
        // GetHelpChildren(null) yields the top-level entries; each is shown collapsed.
        var childs = UILogicMgr.Instance.GetHelpChildren(null);
        UIInfo.m_menu.RemoveChildrenToPool();
        foreach (var tmp in childs)
        {

            var item = UIInfo.m_menu.AddItemFromPool() as UI_HelpMenuItem;
            UpdateMenu(item,tmp,false);
        }

    }

    private void UpdateMenu(UI_HelpMenuItem item, UIHelpDef def, bool child = false)
    {
        item.m_n19.title = def.Title;
        item.m_n19.data = def.Name;
        item.opaque = false;
        item.m_n19.onClick.Add(OnClickItem);
        (item.m_childitem as GComponent).opaque = false;
        // child is true only for a click. It then expands the entry when m_childitem is empty and
        // collapses it otherwise, so a second click folds the entry again.
        if (child)
            child = (item.m_childitem as GComponent).numChildren == 0;
        if (child)
        {
            var childs = UILogicMgr.Instance.GetHelpChildren(def.Name);
            item.m_childitem.RemoveChildrenToPool();
            foreach (var tmp in childs)
            {
                var b = item.m_childitem.AddItemFromPool().asButton;
                b.title = tmp.Title;
                b.data = tmp.Name;
                b.onClick.Add(OnClickIItem);
            }
        }
        else
        {
            item.m_childitem.RemoveChildrenToPool();
        }
        // The list is resized to its item count, so the entry grows or shrinks with its children.
        item.m_childitem.ResizeToFit(item.m_childitem.numItems);
    }

    private void OnClickIItem(EventContext context)
    {
        var gitem = (GObject)context.sender;

        UIHelpDef hdef = UILogicMgr.Instance.GetHelpDef((string)gitem.data);
        UIInfo.m_Text.text = hdef.Text;

        UIInfo.m_Text.scrollPane.ScrollTop();
    }

    public static void ShowHelp(string name)
    {
        // The window is shown before its text is set, so UIInfo already exists.
        Instance.ShowOrUpdate();
        UIHelpDef hdef = UILogicMgr.Instance.GetHelpDef(name);
        Instance.UIInfo.m_Text.text = hdef.Text;

        Instance.UIInfo.m_Text.scrollPane.ScrollTop();
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();
    }
    protected override void OnHide()
    {
        
    }
}
