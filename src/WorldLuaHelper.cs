/*
 * Gives Lua scripts, via xLua, helpers for schools, places, achievements, weather, warehouse
 * counts, random numbers, message boxes and world flags. Each method forwards to a game singleton
 * or to the World captured when the helper was built.
 */
using System;
using ObnoVo;

[XLua.LuaCallCSharp(XLua.GenFlag.No)]
public class WorldLuaHelper
{
    World world;
    Map map;

    /// <summary>
    /// Captures World.Instance and its map once, so this helper keeps those references even if the
    /// world instance changes later.
    /// </summary>
    public WorldLuaHelper()
    {
        world = World.Instance;
        map = world.map;
    }

    //门派阶级 g_emCampRank
    public int GetSchoolRank(int id = 0)
    {
        SchoolData s = SchoolGlobleMgr.Instance.GetSchoolData(id);
        if (s != null)
        {
            return (int)s.Rank;
        }

        return 0;
    }

    public string GetSchoolName(int id)
    {
        // Returns null when no school has this ID.
        SchoolData s = SchoolGlobleMgr.Instance.GetSchoolData(id);
        if (s != null)
        {
            return s.Name;
        }

        return null;
    }

    public string GetPlaceName(string place)
    {
        // Returns null when the place has no definition.
        PlaceDef pd = PlacesMgr.Instance.GetPlaceDef(place);
        if (pd != null)
        {
            return pd.DisplayName;
        }

        return null;
    }

    public int GetPlaceSchool(string place)
    {
        PlacesMgr.PlaceData pd = PlacesMgr.Instance.GetPlaceData(place);
        if (pd != null)
        {
            return pd.School;
        }

        return 0;
    }

    public void UnLockAchievement(int id)
    {
        GameWatch.Instance.Achievement.UnLockAchievement(id);
    }

    public void AddAchievementCount(string lable, int count)
    {
        // The label is converted by name into a g_emAchievementCountKind before counting.
        GameWatch.Instance.Achievement.AddCount(GameUlt.String2Enum<g_emAchievementCountKind>(lable), count);
    }

    public int RandomSchool(int rankmin = -4, int rankmax = 4)
    {
        return PlacesMgr.Instance.RandomPlaceSchool(rankmin, rankmax);
    }
    public void BeginWeather(string name, bool over = false)
    {
        // Never binds the weather to a thing, so only over decides whether an active weather of
        // the same kind is replaced; the result is discarded.
        world.Weather.BeginWeather(name,over);
    }

    public int DayCount => world.DayCount;
    public float DaySecond => world.DaySecond;
    public int RandomInt(int min, int max)
    {
        return World.RandomRange(min, max);
    }

    public float RandomFloat(float min, float max)
    {
        return World.RandomRange(min, max);
    }

    public void ShowMsgBox(string txt,string title)
    {
        Wnd_Message.Show(txt,1,null,true,title);
    }

    public void NeedSave()
    {
        // Requests a save only in HardCore mode; in other modes it does nothing.
        if (world.GameMode == g_emGameMode.HardCore)
        {
            MainManager.Instance.NeedSave();
        }
    }

    public int GetBuildingCount(string name)
    {
        return world.Warehouse.GetBuildingCount(name);
    }

    public int GetBuildingCountByTag(string tag)
    {
        return world.Warehouse.GetBuildingCountByTag(tag);
    }

    public int GetItemCount(string name)
    {
        return world.Warehouse.GetItemCount(name);
    }

    public int GetItemCountByLable(string lable)
    {
        return world.Warehouse.GetItemLableCount(GameUlt.String2Enum<g_emItemLable>(lable));
    }

    public string RandomGong()
    {
        return PracticeMgr.Instance.RandomUnLockGong();
    }

    public bool IsGongUnLocked(string name)
    {
        // Returns false when the unlocked list does not exist yet.
        if (SchoolMgr.Instance.GongList == null)
        {
            return false;
        }
        return SchoolMgr.Instance.GongList.Contains(name);
    }

    public bool CheckRate(float r)
    {
        return World.RandomRate(r);
    }

    public int GetWorldFlag(int key)
    {
        // Lua keys are offset by 100000, so key 5 reads world flag 100005; SetWorldFlag uses the
        // same offset, so values set and read back match.
        return World.Instance.GetFlag(key + 100000);
    }

    public void SetWorldFlag(int key, int v)
    {
        World.Instance.SetFlag(key + 100000, v);
    }
}
