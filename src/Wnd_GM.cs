/*
 * GM_MenuData builds a tree of named entries, each with an optional action and parameter, and
 * Wnd_GM browses it in two lists. ShowGM stores the Roots, which fill m_n53 when the window shows.
 * Clicking an entry in either list runs its action and lists its children in m_n54. Typing in
 * m_n55 fills m_n54 with every leaf under Roots whose name contains the text. Showing the window
 * also turns hardcore mode off.
 */
using FairyGUI;
using FairyGUI.Utils;
using System;
using System.Collections.Generic;
using UnityEngine;
using ObnoVo.UI.InGame;
using ObnoVo;



public  class GM_MenuData {
    public List<GM_MenuData> Childs;
    public string name;
    public Action<GM_MenuData> Action;
    public object param;
    public GM_MenuData(string n,Action<GM_MenuData> act=null)
    {
        name = n;
        Action = act;
    }

    /// <summary>
    /// Returns the parent, not the child, so calls chain to add siblings:
    /// root.AddChild(a).AddChild(b) gives root two children.
    /// </summary>
    public GM_MenuData AddChild(GM_MenuData md)
    {
        if (Childs == null)
        {
            Childs = new List<GM_MenuData>();
        }
        Childs.Add(md);
        return this;
    }

    public GM_MenuData AddChild(string n, Action<GM_MenuData> act,object param=null)
    {
        if (Childs == null)
        {
            Childs = new List<GM_MenuData>();
        }
        // The param is stored on the new child, and the action receives that child, so one handler
        // can serve several entries by reading md.param.
        Childs.Add(new GM_MenuData(n, act) {  param=param});
        return this;
    }
}

public  class Wnd_GM : Window
{
    UI_WindowGM UIInfo;
    public List<GM_MenuData> Roots;

    public Wnd_GM()
    {
    }

    public static Wnd_GM Instance
    {
        get => UILogicMgr.GetWindow<Wnd_GM>();
    }
    protected override void OnInit()
    {
        UIInfo = UI_WindowGM.CreateInstance();
        contentPane = UIInfo;
        closeButton = UIInfo.m_frame.m_n5;

        UIInfo.m_n53.onClickItem.Add(__clickMainBnt);
        UIInfo.m_n54.onClickItem.Add(__clickMainBnt);
        UIInfo.m_n55.onChanged.Add(()=> { 
            Seach(Roots, UIInfo.m_n55.text);
        });

        Center();
    }

    /// <summary>
    /// context.data is the clicked item, whose data holds the GM_MenuData set when the list was
    /// filled. The action runs first and then the children replace m_n54, so one entry can both act
    /// and open a submenu.
    /// </summary>
    private void __clickMainBnt(EventContext context)
    {
        var bnt = (GButton)context.data;

        GM_MenuData md =  bnt.data as GM_MenuData;

        if (md.Action != null)
        {
            md.Action(md);
        }
        if(md.Childs != null&&md.Childs.Count>0)
        {
            ShowList(md.Childs);
        }
    }

    private void ShowList(List<GM_MenuData> data)
    {
        UIInfo.m_n54.RemoveChildrenToPool();

        for (int i = 0; i < data.Count; i++)
        {
            GM_MenuData md = data[i];
            var bnt = UIInfo.m_n54.AddItemFromPool() as GButton;
            bnt.title = md.name;
            bnt.data = md;
        }
    }

    /// <summary>
    /// Passing null keeps the previous Roots, and the window opens only once some Roots exist.
    /// </summary>
    public void ShowGM(List<GM_MenuData> data=null)
    {
        if (data != null)
        {
            Roots = data;
        }
        if (Roots != null)
        {
            ShowOrUpdate();
        }
    }

    void OnClickLable(EventContext context)
    {

    }
    /// <summary>
    /// An entry with a non-null Childs is a branch that is searched into but never listed, even if
    /// it has an action. Only the top call (f true) clears m_n54, so nested matches collect in one
    /// list. An empty key matches every leaf because IndexOf("") returns 0.
    /// </summary>
    public void Seach(List<GM_MenuData> root, string key, bool f=true)
    {
        if(f)
        {
            UIInfo.m_n54.RemoveChildrenToPool();
        }
        
        foreach (var md in root)
        {
            if (md.Childs != null)
            {
                Seach(md.Childs, key,false);
                continue;
            }
            if (md.name.IndexOf(key) < 0) continue;

            var tmp = md;

            var bnt = UIInfo.m_n54.AddItemFromPool() as GButton;
            bnt.title = tmp.name;
            bnt.data = tmp;
        }
    }
    protected override void OnShowUpdate(params object[] objs)
    {
        if (GameWatch.Instance.Mode == g_emGameMode.HardCore)
        {
            Wnd_Message.Show("你已经离开硬核模式", 1);
            GameWatch.Instance.Mode = g_emGameMode.Normal;
            World.Instance.GameMode = g_emGameMode.Normal;
        }

        UIInfo.m_n53.RemoveChildrenToPool();

        for (int i = 0; i < Roots.Count; i++)
        {
            GM_MenuData md = Roots[i];
            var bnt =  UIInfo.m_n53.AddItemFromPool() as GButton;
            bnt.title = md.name;
            bnt.data = md;
        }
    }

}
