/*
 * Modal window that lists every achievement and a table of running counters. Each open builds a
 * new instance through ShowWnd, and hiding disposes it. OnShowUpdate pulls achievements from
 * GameWatch, sorts unlocked ones first, skips hidden locked ones, and shows progress for
 * counter-based ones. It then prints each counter that has an entry in CountDesc.
 */
using System;
using System.Collections.Generic;
using FairyGUI;
using ObnoVo;
using ObnoVo.UI.InGame;

public class Wnd_Achievement : Window
{
    /// <summary>
    /// Maps each counter kind to a format string. {0:F0} prints the counter with no decimals. Kinds
    /// with no entry here are left out of the counter list.
    /// </summary>
    Dictionary<g_emAchievementCountKind, string> CountDesc;

    UI_WindowAchievement UIInfo;
    public Wnd_Achievement() : base()
    {
        CountDesc = new Dictionary<g_emAchievementCountKind, string>();
        CountDesc.Add(g_emAchievementCountKind.God_Count, "飞升：{0:F0}人");
        CountDesc.Add(g_emAchievementCountKind.Explore_Count, "历练：{0:F0}次");
        CountDesc.Add(g_emAchievementCountKind.Dan_Count, "炼丹：{0:F0}次");
        CountDesc.Add(g_emAchievementCountKind.Refining_Count, "炼宝：{0:F0}次");
        CountDesc.Add(g_emAchievementCountKind.Fu_Count, "画符：{0:F0}次");
        CountDesc.Add(g_emAchievementCountKind.Kill_Count, "击杀生物：{0:F0}个");
        CountDesc.Add(g_emAchievementCountKind.KillDisciple_Count, "击杀修行者：{0:F0}个");
        CountDesc.Add(g_emAchievementCountKind.Food_Count, "制作食物：{0:F0}种");
        CountDesc.Add(g_emAchievementCountKind.ArtItem_Count, "稀有艺术品：{0:F0}个");
        CountDesc.Add(g_emAchievementCountKind.Persuade_Count, "说服成功：{0:F0}次");
        CountDesc.Add(g_emAchievementCountKind.Esoterica_Count, "习得秘籍：{0:F0}本");
        CountDesc.Add(g_emAchievementCountKind.Die_Count, "弟子死亡：{0:F0}个");
        CountDesc.Add(g_emAchievementCountKind.DiscipleDie_Count, "内门弟子死亡：{0:F0}个");
        CountDesc.Add(g_emAchievementCountKind.RobBody_Count, "夺舍：{0:F0}次");
        CountDesc.Add(g_emAchievementCountKind.ClosedDoor_Count, "入定：{0:F0}秒");
        CountDesc.Add(g_emAchievementCountKind.SeachSoul_Count, "搜魂大法：{0:F0}次");
        CountDesc.Add(g_emAchievementCountKind.RobAge_Count, "夺取寿命：{0:F0}秒");
        CountDesc.Add(g_emAchievementCountKind.RefiningSoul_Count, "炼魂：{0:F0}次");
        CountDesc.Add(g_emAchievementCountKind.Ghost_Count, "摄神御鬼：{0:F0}次");
        CountDesc.Add(g_emAchievementCountKind.RefiningBody_Count, "炼化尸体：{0:F0}");
        CountDesc.Add(g_emAchievementCountKind.Sacrifice_Count, "献祭：{0:F0}次");
        CountDesc.Add(g_emAchievementCountKind.Parasitic_Count, "魂体寄生：{0:F0}次");
        CountDesc.Add(g_emAchievementCountKind.SchoolFabao_Count, "获取镇派法宝：{0:F0}个");
    }

    public static void ShowWnd()
    {
        Wnd_Achievement wnd = new Wnd_Achievement();
        wnd.Show();
    }


    protected override void OnInit()
    {
        UIInfo = UI_WindowAchievement.CreateInstance();
        contentPane = UIInfo;
        closeButton = UIInfo.m_frame.m_n5;
        modal = true;
        // These two buttons change achievement state directly: one adds 1 to Ghost_Count, the
        // other clears all.
        UIInfo.m_n37.onClick.Add(() =>
        {
            GameWatch.Instance.Achievement.AddCount(g_emAchievementCountKind.Ghost_Count, 1);
        });
        UIInfo.m_n38.onClick.Add(() =>
        {
            GameWatch.Instance.Achievement.ClearAll();
        });
        Center();
    }

    protected override void OnShowUpdate(params object[] objs)
    {
        UIInfo.m_n36.RemoveChildrenToPool();
        List<AchievementMgr.AchievementData> AList = new List<AchievementMgr.AchievementData>();
        AList.AddRange(GameWatch.Instance.Achievement.Achievements.Values);
        // Sort key is the ID, minus 100000 when unlocked, so every unlocked entry sorts before
        // every locked one as long as IDs stay below 100000. For example, unlocked ID 5 gives
        // -99995, which comes before locked ID 3.
        AList.Sort((AchievementMgr.AchievementData d1, AchievementMgr.AchievementData d2) => { return ((d1.UnLock ? -100000 : 0) + d1.ID).CompareTo((d2.UnLock ? -100000 : 0) + d2.ID); });
        int Unlock = 0;
        for (int i = 0; i < AList.Count; i++)
        {
            AchievementMgr.AchievementData d = AList[i];
            // Hidden achievements appear only once unlocked, but they still count in AList.Count,
            // the denominator in the title.
            if (d.Hide && !d.UnLock)
            {
                continue;
            }
            UI_AchievementBnt b = UIInfo.m_n36.AddItemFromPool() as UI_AchievementBnt;
            b.title = d.Name;
            if (d.UnLock)
            {
                b.icon = d.Icon;
                b.m_title.grayed = false;
                Unlock ++;
                b.m_n203.visible = false;
                b.tooltips = string.Format("\n[align=center]{1}\n[img]{0}[/img]\n{2}[/align]", d.Icon, d.Name, d.Desc);
            }
            else
            {
                b.m_title.grayed = true;
                b.m_n203.visible = true;
                string tooltips = string.Format("{0}\n{1}", d.Name, d.Desc);
                // Events between 1001 and 1999 are counter-based. The bar fills with the remaining
                // fraction: count 3 of fParam 10 gives 1 - 0.3 = 0.7.
                if ((int)d.Event > 1000 && (int)d.Event < 2000)
                {
                    b.m_jindu.fillAmount = 1 - GameWatch.Instance.Achievement.GetCount(d.Event) / d.fParam;
                    tooltips += string.Format("\n进度：{0:F0}/{1:F0}", GameWatch.Instance.Achievement.GetCount(d.Event), d.fParam);
                }
                else b.m_jindu.fillAmount = 1;
                b.tooltips = tooltips;
            }
        }
        UIInfo.m_frame.title = string.Format("成就 ({0}/{1})", Unlock, AList.Count);

        UIInfo.m_n32.RemoveChildrenToPool();
        // Walks enum values upward from God_Count, stopping before 2000, so the counters are
        // listed in enum order.
        for(g_emAchievementCountKind c = g_emAchievementCountKind.God_Count; (int)c < 2000; c++ )
        {
            if (!CountDesc.ContainsKey(c)) continue;
            GLabel Desc = UIInfo.m_n32.AddItemFromPool().asLabel;
            Desc.title = string.Format(CountDesc[c], GameWatch.Instance.Achievement.GetCount(c));

        }

    }


    protected override void OnUpdate()
    {
        base.OnUpdate();
    }

    protected override void OnHide()
    {
        Dispose();
    }
}
