/*
 * Tracks an NPC's active moods and turns them into a mood score that drifts over time. AddMood and
 * the removal methods keep two indexes in step: a per-ID dictionary and a per-group list of
 * stacked entries. Each add or removal shifts the raw offset m_fMoodValue through ApplyMood or
 * UnApplyMood. Step, called every tick, rolls a random mood every 60 seconds, deepens permanent
 * moods and expires timed ones. It then eases RealMoodValue toward the clamped CurMoodValue and
 * raises or clears the slacking state at the 40, 30 and 45 thresholds. GetSaveData and AfterLoad
 * carry the score, the moods and the ID counter across saves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ObnoVo.SaveLoad;
using UnityEngine;

namespace ObnoVo
{
    public class NpcMoodMgr
    {
        NpcPropertyMgr Mgr;

        /// <summary>
        /// Displayed score that Step moves gradually toward CurMoodValue; starts at 60 and is reset
        /// to 60 by RemoveAllMood.
        /// </summary>
        public float RealMoodValue { get; private set; }
        /// <summary>
        /// Raw sum of applied mood values, kept 40 below the starting score, so a score of 60 gives
        /// an offset of 20.
        /// </summary>
        float m_fMoodValue;

        /// <summary>
        /// Next ID handed to a new mood; AfterLoad restores it so numbering continues from the
        /// saved counter.
        /// </summary>
        int MID = 1;

        public float CurMoodValue
        {
            get
            {
                // Example: BaseEmotionAddV 10, driver BaseMood 0.5, m_fMoodValue 20 and
                // amplification 1 give 10*1.5 + 20 = 35.
                return Mgr.GetProperty("BaseEmotionAddV") * (1 + GameEventMgr.Instance.GetCurDriver().BaseMood) + m_fMoodValue * Mgr.me.GetProperty("EmotionAmplificationFactor");
            }
        }

        /// <summary>
        /// ID index of every active mood; AddMood, AfterLoad and RemoveMood keep it holding the
        /// same entries as MoodList.
        /// </summary>
        private Dictionary<int, NpcMood> m_mapId2Mood = new Dictionary<int, NpcMood>();
        /// <summary>
        /// Per mood-definition name, the running total of negative values applied, reduced again
        /// when such a mood is removed.
        /// </summary>
        public Dictionary<string, float> MoodValueTol = new Dictionary<string, float>();
        /// <summary>
        /// Key is the definition's Group when set, else its Name; each list holds the stacked
        /// entries for that key.
        /// </summary>
        public Dictionary<string, List<NpcMood>> MoodList { get; private set; }

        /// <summary>
        /// Scratch lists reused by RemoveMoodByGroup and Step, so that removals happen outside the
        /// loops that walk the lists RemoveMood changes.
        /// </summary>
        private List<NpcMood> lisRemoveMood = new List<NpcMood>();
        private List<NpcMood> lisRemove = new List<NpcMood>();

        /// <summary>
        /// One applied mood instance. KeepTime counts elapsed time for timed moods, LastDeepen is
        /// the world time of the last deepening, Stack counts deepenings, and IsVaild turns false
        /// once the mood is removed.
        /// </summary>
        public class NpcMood
        {
            public int ID;
            public string Group;
            public NpcMoodDef def;
            public float KeepTime;
            public float LastDeepen;
            public string ExDesc;
            public bool IsVaild = true;
            public int Stack = 1;
        }

        public NpcMoodMgr(NpcPropertyMgr mgr)
        {
            this.Mgr = mgr;
            RealMoodValue = 60f;
            m_fMoodValue = RealMoodValue - 40;
            MoodList = new Dictionary<string, List<NpcMood>>();
        }
        /// <summary>
        /// Flattens every group list into one saved mood list; MoodValueTol is handed over as the
        /// same dictionary instance.
        /// </summary>
        public void GetSaveData(SL_NpcPropertyMgr data)
        {
            var sp = new SL_NpcMoodData();
            sp.MID = MID;
            data.MoodData = sp;

            sp.RValue = RealMoodValue;
            sp.CValue = m_fMoodValue;
            foreach (var kvp in MoodList)
            {
                foreach (var ity in kvp.Value)
                {
                    sp.Moods.Add(ity);
                }
            }

            sp.MoodValueTol = MoodValueTol;
        }

        /// <summary>
        /// Copies the moods first because RemoveMood deletes from m_mapId2Mood while looping;
        /// unlike RemoveAllMood, it does not reset the score afterwards.
        /// </summary>
        public void Reborn()
        {
            List<NpcMood> lis = new List<NpcMood>();
            foreach (var kvp in m_mapId2Mood)
            {
                lis.Add(kvp.Value);
            }
            foreach(var kvp in lis)
            {
                RemoveMood(kvp);
            }
        }

        /// <summary>
        /// Rebuilds both indexes from the saved moods and restores the ID counter; a missing
        /// MoodValueTol falls back to an empty dictionary.
        /// </summary>
        public void AfterLoad(SL_NpcPropertyMgr data)
        {
            var sp = data.MoodData;
            if (sp != null)
            {
                MoodValueTol = sp.MoodValueTol;
            }
            if (MoodValueTol == null)
            {
                MoodValueTol = new Dictionary<string, float>();
            }

            if (sp != null)
            {
                MID = sp.MID;
            }
            if (sp != null)
            {
                RealMoodValue = sp.RValue;
                m_fMoodValue = sp.CValue;
                foreach (var mood in sp.Moods)
                {
                    if (!MoodList.ContainsKey(mood.Group))
                        MoodList[mood.Group] = new List<NpcMood>();
                    MoodList[mood.Group].Add(mood);
                    m_mapId2Mood[mood.ID] = mood;
                }
            }
        }
        /// <summary>
        /// Returns the new entry, or the existing one when a same-definition group is already at
        /// MaxStack. Returns null when the mood is blocked or when a non-group mood is at MaxStack.
        /// </summary>
        public NpcMood AddMood(string name,string ex=null)
        {
            // No moods are added while GodCount is above zero.
            if (Mgr.me.PropertyMgr.Practice.GodCount > 0)
                return null;
            // A feature whose MoodBranch maps this name redirects to the replacement mood, which
            // goes through every check again.
            foreach (NpcFeatureDef def in Mgr.FeatureList)
            {
                if (def.MoodBranch != null)
                {
                    var branch = def.MoodBranch.Find((d) => { return d.Old == name; });
                    if (branch != null)
                        return AddMood(branch.New, ex);
                }
            }

            var moodDef = NpcMgr.Instance.GetMoodDef(name);

            // Any current feature listed in MutexFeatures blocks the mood.
            if (moodDef.MutexFeatures != null
                && moodDef.MutexFeatures.Count > 0
                && Mgr.me.PropertyMgr.FeatureList.Exists((deff) => { return moodDef.MutexFeatures.Contains(deff.Name); }))
                return null;

            string group = moodDef.Name;
            bool isGroup = false;
            if (!string.IsNullOrEmpty(moodDef.Group))
            {
                isGroup = true;
                group = moodDef.Group;
            }

            List<NpcMood> lst = null;
            if (!MoodList.TryGetValue(group, out lst))
            {
                lst = new List<NpcMood>();
                MoodList[group] = lst;
            }

            //如果群组不能叠加，且已经存在，则只刷新时间
            if (!isGroup && lst.Count >= moodDef.MaxStack)
            {
                // Only the oldest entry's timer is restarted.
                lst[0].KeepTime = 0;
                return null;
            }

            //如果已经存在同组不同类型的心情，则移除之前的
            if (isGroup && lst.Count > 0)
            {
                // A different definition in the same group replaces all of its entries; the loop
                // runs backwards because RemoveMood deletes from lst.
                if (lst[0].def != moodDef)
                {
                    for (int i = lst.Count - 1; i >= 0; i--)
                        RemoveMood(lst[i]);
                    lst.Clear();
                }
                else if (lst.Count >= moodDef.MaxStack)
                {
                    lst[0].KeepTime = 0;
                    return lst[0];
                }
            }

            NpcMood nm = new NpcMood();
            // Deepening is timed from the moment the mood is added.
            if (moodDef.Deepen > 0)
                nm.LastDeepen = World.Instance.TolSecond;
            nm.def = moodDef;
            nm.Group = group;
            nm.ExDesc = ex;
            // Post-increment: the first mood gets ID 1 and MID becomes 2.
            nm.ID = MID++;

            lst.Add(nm);

            m_mapId2Mood[nm.ID] = nm;

            // Runs after the add so that ApplyMood counts this entry.
            ApplyMood(moodDef, group);
            EventMgr.Instance.EventTrigger(g_emEvent.ModifierMood, Mgr.me, new object[0]);
            return nm;
        }

        //应用心情
        void ApplyMood(NpcMoodDef def, string group,  bool Deepon=false)
        {
            // A new stack adds Value times StackRatio raised to the number of earlier stacks. For
            // example, Value 10 and ratio 0.5 on the third stack gives 10*0.5^2 = 2.5. A deepening
            // adds the plain Value and, for player NPCs, posts a message.
            float d = def.Value;

            if (!Deepon)
            {
                int c = MoodList[group].Count - 1;
                d = def.Value * Mathf.Pow(def.StackRatio, c);
            }
            else
            {
                if (Mgr.me.IsPlayerThing)
                    MsgMgr.Instance.AddMsg(47, Mgr.me, def.DisplayName);
            }

            m_fMoodValue += d;

            // Only negative amounts are tallied per definition name.
            if (d < 0)
            {
                if (!MoodValueTol.ContainsKey(def.Name))
                    MoodValueTol[def.Name] = d;
                else
                    MoodValueTol[def.Name] += d;
            }
                
        }

        void UnApplyMood(NpcMoodDef def, string group, int DeepStack = 0)
        {
            // Deepened moods take back Value once per Stack, matching the plain Value that each
            // deepening added.
            float d = def.Value * DeepStack;

            if (DeepStack <= 1)
            {
                // Count is read after RemoveMood has taken the entry out, so with 3 stacks it uses
                // ratio^2, the same factor the third stack was added with.
                int c = MoodList[group].Count;
                d = def.Value * Mathf.Pow(def.StackRatio, c);
            }

            m_fMoodValue -= d;

            if (d < 0 && MoodValueTol.ContainsKey(def.Name))
            {
                MoodValueTol[def.Name] -= d;
            }
        }

        //移除这个分类的心情
        public void RemoveMoodByGroup(string name)
        {
            List<NpcMood> lst = null;
            if (!MoodList.TryGetValue(name, out lst))
                return;

            // Copying first matters because RemoveMood removes each entry from lst itself.
            lisRemoveMood.AddRange(lst);
            for (int i = 0; i < lisRemoveMood.Count; i++)
            {
                RemoveMood(lisRemoveMood[i]);
            }
            lisRemoveMood.Clear();
        }

        //获取随机的心情定义
        //type 0表示任意情绪  1表示积极情绪 2表示消极情绪
        public NpcMoodDef GetRandomMood(int t=0)
        {
            // Advances to a random start between the first and last entry, then checks each entry
            // once, wrapping back to the start. For example, 3 moods and num 2 check the second,
            // the third, then the first. Returns null when no mood matches the type.
            var etor = m_mapId2Mood.GetEnumerator();
            int num = World.RandomRange(1, m_mapId2Mood.Count + 1);
            for (int i = 0; i < num; i++)
            {
                etor.MoveNext();
            }
            for (int i = 0; i < m_mapId2Mood.Count; i++)
            {
                var def  = etor.Current.Value.def;
                if (t == 0)
                    return def;
                if (t == 1)
                {
                    if (def.Value > 0)
                        return def;
                }
                if (t == 2)
                {
                    if (def.Value < 0)
                        return def;
                }
                if (!etor.MoveNext())
                {
                    etor = m_mapId2Mood.GetEnumerator();
                    etor.MoveNext();
                }
            }
            return null;
        }

        /// <summary>
        /// Restarts a mood's timer; returns false when the ID is not active.
        /// </summary>
        public bool UpdateMood(int id)
        {
            if (m_mapId2Mood.ContainsKey(id))
            {
                m_mapId2Mood[id].KeepTime = 0;
                return true;
            }
            return false;
        }
        public void RemoveMood(int id)
        {
            if (m_mapId2Mood.ContainsKey(id))
            {
                RemoveMood(m_mapId2Mood[id]);
            }
        }

        //移除限时的心情
        public void RemoveTimeMood()
        {
            // Only moods with a positive Duration are timed.
            List<NpcMood> lst = new List<NpcMood>();
            foreach(var kvp in m_mapId2Mood)
            {
                if (kvp.Value.def.Duration>0)
                {
                    lst.Add(kvp.Value);
                }
            }
            foreach(var mood in lst)
            {
                RemoveMood(mood);
            }
        }
        public void RemoveAllMood()
        {
            List<NpcMood> lst = new List<NpcMood>();
            foreach (var kvp in m_mapId2Mood)
            {
               
                lst.Add(kvp.Value);
            }
            foreach (var mood in lst)
            {
                RemoveMood(mood);
            }
            // Resets to the starting score of 60 and offset of 20 after all moods are unapplied.
            RealMoodValue = 60;
            m_fMoodValue = RealMoodValue - 40;
        }
        public void RemoveMood(NpcMood mood)
        {
            // Entries already removed are ignored, so a second call does nothing.
            if (!mood.IsVaild)
                return;
            GException.G_Assert(MoodList.ContainsKey(mood.Group), mood.Group);
            GException.G_Assert(MoodList[mood.Group].Contains(mood), mood.ID.ToString());
            // Must come before UnApplyMood, which reads the group count after removal.
            MoodList[mood.Group].Remove(mood);

            m_mapId2Mood.Remove(mood.ID);

            mood.IsVaild = false;

            UnApplyMood(mood.def, mood.Group, mood.Stack);

            EventMgr.Instance.EventTrigger(g_emEvent.ModifierMood, Mgr.me, new object[0]);
        }
        /// <summary>
        /// Time accumulated toward the next random mood roll.
        /// </summary>
        float randomtime;

        //1分钟执行一次
        public void Step(float dt)
        {
            if (GameMain.Instance.TeachMode)
                return;
            randomtime += dt;
            // A roll happens once 60 units of dt have accumulated and only while healthy;
            // otherwise the timer keeps growing.
            if (randomtime >= 60 && Mgr.me.HealthState == g_emNpcHealthState.OK)
            {
                randomtime = 0;
                var def = NpcMgr.Instance.GetRandomMood();
                if (def != null)
                {
                    AddMood(def.Name,null);
                }
            }
            float t = World.Instance.TolSecond;
            bool hasDeepon = false;
            foreach (var kvp in MoodList)
            {
                var lst = kvp.Value;
                for(int i = 0; i < lst.Count; i++)
                {
                    var mood = lst[i];
                    // Deepening applies only to permanent single-stack moods below DeeponMax, once
                    // per Deepen interval of world time.
                    if(mood.def.Duration<=0 && mood.def.Deepen>0
                        && mood.Stack<mood.def.DeeponMax
                        && mood.def.MaxStack<=1
                        && t-mood.LastDeepen >= mood.def.Deepen)
                    {
                        mood.LastDeepen = t;
                        mood.Stack++;
                        // ApplyMood does not read the group on the deepen path, so null is passed.
                        ApplyMood(mood.def, null, true);
                        hasDeepon = true;
                    }

                    if (mood.def.Duration <= 0)
                        continue;
                    mood.KeepTime += dt;
                    // Duration is scaled by 600, so Duration 1 expires after 600 accumulated units
                    // of dt.
                    if (mood.KeepTime >= mood.def.Duration * 600)
                    {
                        // Collected here and removed after the loop, because RemoveMood changes
                        // these lists.
                        lisRemove.Add(mood);
                        continue;
                    }
                }
            }
            for(int i = 0; i < lisRemove.Count; i++)
            {
                var mood = lisRemove[i];
                RemoveMood(mood);
            }
            if (hasDeepon)
            {
                EventMgr.Instance.EventTrigger(g_emEvent.ModifierMood, Mgr.me, new object[0]);
            }

            lisRemove.Clear();

            //心情值
            float old = RealMoodValue;
            // The approach speed is 6% of the gap, at least 0.1 per unit of dt. For example, a
            // target of 100 from 60 moves 2.4 per unit.
            float cur = Mathf.Clamp(CurMoodValue, 0, 200);
            float dv = Mathf.Max(Mathf.Abs(cur - RealMoodValue) * 0.06f, 0.1f);

            //优先影响到小于40后的速度变慢
            if (Mgr.me.IsSleeping||RealMoodValue<40)
                dv /= 2;

            // The score is held only for a sleeping, non-visitor player NPC whose target is not
            // higher, so sleep can raise the score but not lower it. FLAG_NOMOOD freezes it.
            if(!Mgr.me.IsSleeping||Mgr.me.IsVistor||!Mgr.me.IsPlayerThing||cur>RealMoodValue)
            {
                if (!Mgr.me.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_NOMOOD))
                    RealMoodValue = Mathf.MoveTowards(RealMoodValue, cur, dv * dt);
            }

            //是否触发了怠工弹窗
            if (Mgr.me.IsPlayerThing && !Mgr.me.IsDeath && !Mgr.me.IsCorpse && Mgr.me.Rank!=g_emNpcRank.Disciple)
            {
                // Fires once, when the score crosses below 40.
                if (RealMoodValue < 40 && old >= 40)
                {
                    MsgMgr.Instance.AddMsg(15, Mgr.me);
                    UILogicMgr.Instance.ShowMiniHelp(20, true);
                }

                // Below 30, starts the NegativeTime modifier and interrupts the current job,
                // unless a flag blocks it. It is cleared only at 45 or more, and the gap keeps the
                // state from flipping around a single value.
                if (RealMoodValue < 30 &&
                    !Mgr.me.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_NEGATIVETIME) &&
                     !Mgr.me.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_NOTNEGATIVE) &&
                    !Mgr.me.IsVistor)
                {
                    Mgr.me.AddModifier("NegativeTime", 1, false, 1);
                    Mgr.me.JobEngine.InterruptJob("怠工");
                    UILogicMgr.Instance.ShowMiniHelp(21, true);
                    MsgMgr.Instance.AddMsg(16, Mgr.me);
                }
                if (RealMoodValue >= 45 && Mgr.me.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_NEGATIVETIME))
                {
                    Mgr.me.RemoveModifier("NegativeTime");
                    MsgMgr.Instance.AddMsg(17, Mgr.me);
                }
            }
        }
    }
    
}
