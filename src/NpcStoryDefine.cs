/*
 * Supplies random story text for a character. It gives a time-of-day phrase tied to the current
 * season, and a descriptive phrase or a short object form for a toil key, each picked at random
 * from fixed lists. It also gives interjection lines that are loaded once from a tab file and
 * grouped by ID. Empty or unknown keys and IDs return null rather than throwing, so callers must
 * handle a missing phrase.
 */
using System.Collections.Generic;
using System.Text;
using ObnoVo;

/// <summary>
/// 人物小故事中的时间、动作和插话文本
/// </summary>
public static class NpcStoryDefine
{
    static Dictionary<string, string[]> sDescActions = new Dictionary<string, string[]>
    {
        { "idle", new string[] { "正发着呆", "正四处张望" } },
        { "getfun", new string[] { "正玩得兴起", "正悠闲地消遣" } },
        { "harvest", new string[] { "正忙着收获", "正弯腰采摘" } },
        { "plant", new string[] { "正在播种", "正忙于耕种" } },
        { "mine", new string[] { "正挥汗采矿", "正凿着石头" } },
        { "practice", new string[] { "正在打坐修炼", "正运转周天" } },
        { "basepractice", new string[] { "正在吐纳练气", "正在打坐" } },
        { "absorbgong", new string[] { "正在施展神通" } },
        { "brokenneck", new string[] { "正在冲击瓶颈" } },
        { "refining", new string[] { "正在炼制法宝" } },
    };
    static Dictionary<string, string[]> sObjActions = new Dictionary<string, string[]>
    {
        { "idle", new string[] { "发呆" } },
        { "getfun", new string[] { "消遣", "玩耍" } },
        { "harvest", new string[] { "收获" } },
        { "plant", new string[] { "耕种" } },
        { "mine", new string[] { "采矿" } },
        { "practice", new string[] { "修炼" } },
        { "basepractice", new string[] { "练气" } },
        { "absorbgong", new string[] { "施展神通" } },
        { "brokenneck", new string[] { "突破瓶颈" } },
        { "refining", new string[] { "炼宝" } },
    };
    static Dictionary<string, List<string>> sOthers;

    /// <summary>
    /// Picks one entry uniformly. World.RandomRange(0, Length) is used as an index here, so its
    /// upper bound is never returned, and every list shown has at least one entry.
    /// </summary>
    static string Random(string[] lis)
    {
        return lis[World.RandomRange(0, lis.Length)];
    }

    public static string GetTimeDesc()
    {
        float h = World.Instance.DayHour;
        string t;
        // Both the hours before 5 and those from 22 on are late night. For example, DayHour 12.5
        // passes 11 but not 13, so it gives the noon text.
        if (h < 5) t = "深夜";
        else if (h < 7) t = "清晨";
        else if (h < 11) t = "上午";
        else if (h < 13) t = "正午";
        else if (h < 17) t = "午后";
        else if (h < 19) t = "黄昏";
        else if (h < 22) t = "夜晚";
        else t = "深夜";
        // The season enum's int value indexes GameDefine.sessontxt, where entry 0 is a placeholder
        // and 1 to 4 are the seasons.
        return string.Format("{0}日的{1}", GameDefine.sessontxt[(int)World.Instance.Weather.GetSeason()], t);
    }

    public static string GetDescAction(string toilkey)
    {
        string[] lis;
        if (string.IsNullOrEmpty(toilkey) || !sDescActions.TryGetValue(toilkey, out lis))
            return null;
        return Random(lis);
    }

    public static string GetObjAction(string toilkey)
    {
        string[] lis;
        if (string.IsNullOrEmpty(toilkey) || !sObjActions.TryGetValue(toilkey, out lis))
            return null;
        return Random(lis);
    }

    //弟子插话的文本(Settings/NpcStories/Others.txt，同一ID可有多条)
    public static string GetNpcStoryOther(string id)
    {
        // The interjection table is read on the first call only and kept for the rest of the
        // process, so later edits to the file are not seen.
        if (sOthers == null)
        {
            sOthers = new Dictionary<string, List<string>>();
            string txt = GFileUtil.ReadTXT(GFileUtil.LocateFile("Settings/NpcStories/Others.txt").Replace("\\", "/"), true);
            KTabObject tab = KTabReader.OpenString(txt, Encoding.UTF8);
            // Data rows start at row 3, so the rows above are skipped. Rows missing an ID or a
            // text are dropped, and a repeated ID collects all of its lines in file order.
            for (int i = 3; i <= tab.Row; i++)
            {
                string key = tab.GetValue<string>(i, "ID", null);
                string desc = tab.GetValue<string>(i, "Desc", null);
                if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(desc))
                    continue;
                List<string> lis;
                if (!sOthers.TryGetValue(key, out lis))
                {
                    lis = new List<string>();
                    sOthers[key] = lis;
                }
                lis.Add(desc);
            }
        }
        List<string> descs;
        if (string.IsNullOrEmpty(id) || !sOthers.TryGetValue(id, out descs))
            return null;
        // One of the ID's lines is returned at random. For example, three rows with the same ID
        // give each row about a one-in-three chance.
        return descs[World.RandomRange(0, descs.Count)];
    }
}
