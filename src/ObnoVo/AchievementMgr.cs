/*
 * Tracks achievements. Init loads definitions from a tab-separated settings table into
 * Achievements, and reads each UnLock flag from the saved "Achievement_ID_<id>" integer in
 * GlobleDataMgr. Gameplay reports progress in one of two ways. AddCount adds to a per-kind counter
 * saved under "A_<kind>" and then calls CheckAchievement with the new total, or callers call
 * CheckAchievement directly. CheckAchievement passes each locked definition whose conditions are
 * met to UnLockAchievement. UnLockAchievement saves the flag, shows the popup and forwards the
 * unlock to Steam or Rail depending on the GameWatch mode.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
namespace ObnoVo
{

    public class AchievementMgr
    {
        /// <summary>
        /// One row of the achievement table; every field except UnLock is read from the column of
        /// the same name, and UnLock is runtime state.
        /// </summary>
        public class AchievementData
        {
            public int ID;
            public string Name;
            public string SteamID;	 //	SteamID	
            public g_emAchievementCountKind Event; //	触发条件	
            /// <summary>
            /// Threshold: when above zero, the reported value must be at least this, or exactly
            /// this when eq is set.
            /// </summary>
            public float fParam; //	浮点参数	
            /// <summary>
            /// Pipe-separated list of accepted strings; when non-empty, the reported string must
            /// equal one entry.
            /// </summary>
            public string sParam; //	字符串参数	
            public string Desc; //	描述	
            public string Icon; //	图标	
            public bool UnLock;
            /// <summary>
            /// When set, UnLockAchievement refuses this entry outside HardCore mode or a test map,
            /// even when called directly.
            /// </summary>
            public bool HardCore;     //	平凡游戏	
            public bool Hide;     //	是否需要隐藏	
        }
        public Dictionary<int, AchievementData> Achievements = new Dictionary<int, AchievementData>();
        public  void Init()
        {
            Achievements.Clear();
            string filePath = GFileUtil.LocateFile("Settings/World/Achievement.txt");
            string value = GFileUtil.ReadTXT(filePath.Replace("\\", "/"));
            KTabObject pTabObj = KTabReader.OpenString(value, System.Text.Encoding.UTF8);
            // Reads rows 2 through Row inclusive; rows whose ID is missing or not positive are
            // skipped, and a repeated ID makes Add throw.
            for (int i = 2; i <= pTabObj.Row; i++)
            {
                int id = pTabObj.GetValue<int>(i, "ID", 0);
                if (id <= 0)
                    continue;
                AchievementData data = new AchievementData();
                data.ID = id;
                data.Name = pTabObj.GetValue<string>(i, "Name");
                data.SteamID = pTabObj.GetValue<string>(i, "SteamID");
                data.fParam = pTabObj.GetValue<float>(i, "fParam", 0f);
                data.sParam = pTabObj.GetValue<string>(i, "sParam");
                data.Event = pTabObj.GetValue<g_emAchievementCountKind>(i, "Event", g_emAchievementCountKind.None);
                data.Desc = pTabObj.GetValue<string>(i, "Desc");
                data.Icon = pTabObj.GetValue<string>(i, "Icon");
                data.Hide = pTabObj.GetValue<int>(i, "Hide", 0) > 0;
                data.HardCore= pTabObj.GetValue<int>(i, "HardCore", 0) > 0;
                data.UnLock = IsUnLockAchievement(id);
                Achievements.Add(id, data);
            }
            // In WG mode this asks Rail for the player's achievements, and the callback later
            // overwrites the UnLock flags loaded above.
            GetAchievements();

        }
        public AchievementData GetAchievementData(int id)
        {
            AchievementData data = null;
            Achievements.TryGetValue(id, out data);
            return data;
        }
        /// <summary>
        /// Progress only counts in HardCore mode or on a test map. Example: with fParam 10 and fV
        /// 12 the entry unlocks when eq is false but not when eq is true; with sParam "a|b" only sV
        /// "a" or "b" passes, and a null sV never does.
        /// </summary>
        public void CheckAchievement(g_emAchievementCountKind kind,
            float fV=0, string sV=null, bool eq = false)
        {
            if (World.Instance == null)
                return;
            if ((World.Instance.GameMode != g_emGameMode.HardCore) && 
                 (!GameMain.Instance.TestMap))
                return;
            List<string> arr = new List<string>();
            foreach (var item in Achievements)
            {
                // Unlocked entries and entries of other kinds are ignored, and one call can unlock
                // several matching entries.
                if (item.Value.UnLock) continue;
                if (item.Value.Event != kind)continue;
                bool bC = true;
                if (item.Value.fParam > 0)
                {
                    if (eq &&fV != item.Value.fParam)
                        bC = false;

                    if(fV< item.Value.fParam)
                        bC = false;
                }
                if (!string.IsNullOrEmpty(item.Value.sParam)) {
                    arr = new List<string>(item.Value.sParam.Split('|'));
                    if (!arr.Contains(sV))
                        bC = false;             
                }
                if (bC)
                {
                    UnLockAchievement(item.Key);
                }                
            }

        }
        /// <summary>
        /// Example: a stored 4 plus the default v of 1 saves 5 and unlocks locked entries of that
        /// kind with fParam at most 5 and an empty sParam, since no string is passed.
        /// </summary>
        public void AddCount(g_emAchievementCountKind kind,float v=1 )
        {
            if (World.Instance == null)
                return;
            if ((World.Instance.GameMode != g_emGameMode.HardCore) &&
                 (!GameMain.Instance.TestMap))
                return;
            // A zero step neither writes nor checks.
            if (v == 0) return;

            string key = "A_" + kind.ToString();            
            float fV = GlobleDataMgr.Instance.GetFloat(key);
            GlobleDataMgr.Instance.SetFloat(key, fV + v);
            CheckAchievement(kind, fV + v);
        }
        public float GetCount(g_emAchievementCountKind kind)
        {
            string key = "A_" + kind.ToString();
            return GlobleDataMgr.Instance.GetFloat(key);
        }
        /// <summary>
        /// The id must be present in Achievements, because its data is read before any other check.
        /// </summary>
        public void UnLockAchievement(int id)
        {
            if (World.Instance == null)
                return;

            AchievementData achievementData = GetAchievementData(id);

            if (achievementData.HardCore)
            {
                if ((World.Instance.GameMode != g_emGameMode.HardCore) &&
                 (!GameMain.Instance.TestMap))
                    return;
            }
           
            // Returning here limits the popup and platform call to once per saved unlock.
            if (IsUnLockAchievement(id))
                return;
            string key = "Achievement_ID_" + id;
            GlobleDataMgr.Instance.SetInt(key, 1);
            Achievements[id].UnLock = true;
            Wnd_AchievementShow.AchievementShow(id);
            // Steam needs the SteamID column, while Rail is sent the numeric ID as text; other
            // modes get only the local flag and popup.
            if ((GameWatch.Instance.gmod == GameWatch.GMode.ST) && !string.IsNullOrEmpty(achievementData.SteamID))
            {
                if (SteamManager.Initialized)
                {
                    SteamManager.Instance.UnlockAchievement(achievementData.SteamID);
                }
            }
            else if(GameWatch.Instance.gmod == GameWatch.GMode.WG)
            {
                if (RailManager.Initialized)
                {
                    RailManager.Instance.UnlockAchievement(id.ToString());
                }
            }
            KLog.Dbg("UnLockAchievement " + id);
        }
        public bool IsUnLockAchievement(int id)
        {
            string key = "Achievement_ID_" + id;
            return GlobleDataMgr.Instance.GetInt(key) == 1;            
        }
        public void ClearAll() {
            // Deletes every counter kind from _CountBegin up to but excluding _Count.
            for (g_emAchievementCountKind i = g_emAchievementCountKind._CountBegin;
                i < g_emAchievementCountKind._Count; i++)
            {                
                string key = "A_" + i.ToString();
                GlobleDataMgr.Instance.DeleteKey(key);
            }
            foreach (var item in Achievements)
            {
                string key = "Achievement_ID_" + item.Key;
                GlobleDataMgr.Instance.DeleteKey(key);
            }
            
            // Steam state is reset only in ST mode; Rail achievements are left as they are.
            if (GameWatch.Instance.gmod == GameWatch.GMode.ST)
            {
                if (SteamManager.Initialized)
                {
                    SteamManager.Instance.CleanAllAchievement();
                }
            }
            
            GlobleDataMgr.SaveData();
            // Reloading rebuilds Achievements, and with the flags deleted every UnLock comes back
            // false unless the WG-mode Rail callback sets it again.
            Init();
        }
        /// <summary>
        /// Rail callback registered by GetAchievements; on success it replaces each UnLock with
        /// Rail's state but writes nothing to saved data.
        /// </summary>
        public void OnAchievementPlayerAchievementReceived(rail.RAILEventID id, rail.EventBase data)
        {
            if (data.result != rail.RailResult.kSuccess)
                return;
            foreach (var item in Achievements)
            {
                item.Value.UnLock = RailManager.Instance.CheckAchievement(item.Key.ToString());
            }
        }
        public void GetAchievements()
        {
            // Does nothing outside WG mode or before Rail is initialized.
            if (GameWatch.Instance.gmod == GameWatch.GMode.WG)
            {
                
                if (RailManager.Initialized)
                {
                    RailManager.Instance.RegisterCallback(rail.RAILEventID.kRailEventPlayerAchievementReceived, OnAchievementPlayerAchievementReceived);
                    RailManager.Instance.UpdateAchievement();
                }
            }
        }
    }
}
