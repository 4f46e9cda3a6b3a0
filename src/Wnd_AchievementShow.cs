/*
 * Shows queued achievement popups one at a time. AchievementShow queues an id and starts DoShow
 * when no popup is running. Each window fills in icon, name and tooltip from the achievement data
 * and hides after 60 seconds or on click. OnHide then disposes it and shows the next id.
 */
using FairyGUI;
using System.Collections.Generic;
using UnityEngine;
using ObnoVo;
using ObnoVo.UI.InGame;

public class Wnd_AchievementShow : Window
{
    UI_WindowAchievementShow UIInfo;

    int AID;
    float t = 0;

    public Wnd_AchievementShow():base()
    {
    }

    protected override void OnInit()
    {
        UIInfo = UI_WindowAchievementShow.CreateInstance();
        this.contentPane = UIInfo;
        UIInfo.opaque = true;
        this.modal = false;
        UIInfo.onClick.Add(() =>
        {
            Hide();
        });
    }


    static List<int> UnlockList = new List<int>();
    static bool runing = false;
    public static void AchievementShow(int id)
    {
        UnlockList.Add(id);
        if (!runing)
        {
            DoShow();
        }
    }
    static void DoShow()
    {
        if (UnlockList.Count == 0) return;
        int k = UnlockList[0];
        Wnd_AchievementShow wnd = new Wnd_AchievementShow();
        wnd.AID = k;
        // Remove drops the first match, which is index 0 since k came from there; duplicate ids
        // stay queued.
        UnlockList.Remove(k);
        wnd.Show();
    }

    protected override void OnShowUpdate(params object[] objs)
    {
        runing = true;
        scaleX = 0.8f; scaleY = 0.8f;
        // Example: root width 1920 and window width 400 give (1520)/7*5 ≈ 1085.7, cast to 1085.
        SetXY((int)((root.width - width)/7*5), (int)((root.height - height)/3));
        AchievementMgr.AchievementData ad = GameWatch.Instance.Achievement.GetAchievementData(AID);
        if(ad == null)
        {
            Hide();
            return;
        }
        UIInfo.tooltips = ad.Desc;
        UIInfo.m_n70.url = ad.Icon;
        UIInfo.m_title.text = ad.Name;
        t = 60;
        UIInfo.GetTransitionAt(0).Play(() => {
        });
    }

    protected override void OnUpdate()
    {
        // The countdown only runs while t is positive, so it fires Hide once.
        if (t > 0)
        {
            t -= Time.deltaTime;
            if (t <= 0)
            {
                Hide();
                return;
            }
        }
        BringToFront();
        base.OnUpdate();
    }

    protected override void OnHide()
    {
        runing = false;
        Dispose();
        DoShow();
    }
}
