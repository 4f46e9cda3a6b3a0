/*
 * Modal window that fills two lists with tab-separated entries from Thank1.txt and Thank2.txt.
 * Each file is read only on the first show and then cached in thank1 and thank2, while the lists
 * are rebuilt on every show. Each entry's text is also set as its tooltip.
 */
using FairyGUI;
using ObnoVo;
using ObnoVo.UI.InGame;

public class Wnd_Bang : Window
{
    UI_WindowBang UIInfo;
    public Wnd_Bang() : base()
    {

    }

    public static Wnd_Bang Instance
    {
        get
        {
            return UILogicMgr.GetWindow<Wnd_Bang>();
        }
    }
    string[] thank1;
    string[] thank2;
    protected override void OnInit()
    {
        UIInfo = UI_WindowBang.CreateInstance();
        contentPane = UIInfo;
        UIInfo.opaque = false;
        modal = true;
        closeButton = UIInfo.m_frame.m_n5;
        // Turns off the second and third children of m_n53, leaving them unusable while the window
        // is open.
        UIInfo.m_n53.GetChildAt(1).enabled = false ;
        UIInfo.m_n53.GetChildAt(2).enabled = false;
        Center();
    }

    protected override void OnShowUpdate(params object[] objs)
    {
        if(thank1 == null)
        {
            thank1 = GFileUtil.ReadTXT("Settings/Ui/Thank1.txt", false).Split('\t');
        }
        // Items go back to the pool before refilling, so showing the window again does not
        // duplicate entries.
        UIInfo.m_n57.RemoveChildrenToPool();
        foreach(string t in thank1)
        {
            GObject g = UIInfo.m_n57.AddItemFromPool();
            g.text = t; g.tooltips = t;
        }
        if(thank2 == null)
        {
            thank2 = GFileUtil.ReadTXT("Settings/Ui/Thank2.txt", false).Split('\t');
        }
        UIInfo.m_n60.RemoveChildrenToPool();
        foreach (string t in thank2)
        {
            GObject g = UIInfo.m_n60.AddItemFromPool();
            g.text = t; g.tooltips = t;
        }
    }

    protected override void OnHide()
    {
        
    }
}
