/*
 * Loads event drivers, event definitions and weather definitions from every XML file under the
 * settings folders, then schedules and fires random events as game days pass. Init must run first
 * to fill the lookup maps. Start then picks the current driver, using the saved name or, failing
 * that, the one chosen for the new game. On each new day, Step may queue one event to fire 60 to
 * 600 seconds later, and due entries go through HappenEvent to TriggerEvent, which runs the
 * event's Lua, map story or popup. All scheduling state lives in one save object that Save hands
 * out and Load replaces.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
    /// <summary>
    /// 游戏事件：按事件驱动(命运)随机安排事件并在时间到时触发，管理天气定义
    /// </summary>
    public class GameEventMgr : IManagerModule
    {
        //事件驱动，决定事件的频率和对门派的各项加成
        public class EventDriverDef
        {
            [XmlAttribute]
            public string Name;
            public string DisplayName;
            public float EventChance = 0.3f;        //每天安排一个事件的概率
            public int DangerousInterval = 10;      //危险事件的最小间隔天数
            public int SeriousInterval = 30;        //重大事件的最小间隔天数
            public float WorkAddp;
            public float DropAddp;
            public float GrowAddp;
            public float BaseMood;
            public float TreeExpAddtion;
            public float PracticeAddp;
            public float GoldAddtion;
            public float MapExploringAddp;
            public float ThunderAddion;
            public string MindStateMoods = "MindStateMoodsAddP";   //影响心境变化的属性
        }

        //事件定义
        public class EventData
        {
            [XmlAttribute]
            public int ID;
            public string Name;
            public string Desc;
            public g_emGameEventKind Kind;
            /// <summary>
            /// GetWeight adds every WeightModifier with the same ID to this value, so a modifier
            /// can enable or suppress an event for a time.
            /// </summary>
            public float Weight;                    //随机安排的权重，0为不随机发生
            public int MinDay;                      //开始可能发生的天数
            public string Story;                    //触发的地图故事
            public string Lua;                      //触发时执行
        }

        //已发生并仍然存在的事件
        public class EventSaveData
        {
            /// <summary>
            /// HappenEvent fills ID with the event definition ID, EID with the per-instance number
            /// that PopEvent later looks up, and Time with the world second at which the event
            /// fired.
            /// </summary>
            public int ID;
            public int EID;
            public float Time;
        }

        //事件权重修饰，到EndDay为止
        public class WeightModifier
        {
            /// <summary>
            /// Value is added to the event's Weight in GetWeight. Step removes the modifier once
            /// the day passes EndDay, and an EndDay of 0 or less is never removed there.
            /// </summary>
            public int ID;
            public float Value;
            public int EndDay;
        }

        /// <summary>
        /// Root layout of each GameEvents XML file, holding Driver items under Drivers and Event
        /// items under Events.
        /// </summary>
        [XmlRoot("GameEvents")]
        public class GameEventDefs
        {
            [XmlArray("Drivers")]
            [XmlArrayItem("Driver")]
            public List<EventDriverDef> Drivers = new List<EventDriverDef>();
            [XmlArray("Events")]
            [XmlArrayItem("Event")]
            public List<EventData> Events = new List<EventData>();
        }

        /// <summary>
        /// Set by Init and cleared by Destroy.
        /// </summary>
        public static GameEventMgr Instance;

        Dictionary<string, EventDriverDef> m_mapDrivers = new Dictionary<string, EventDriverDef>();
        Dictionary<int, EventData> m_mapEvents = new Dictionary<int, EventData>();
        Dictionary<string, WeatherDef> m_mapWeathers = new Dictionary<string, WeatherDef>();
        /// <summary>
        /// A driver named None with the field defaults, used until Start replaces it.
        /// </summary>
        EventDriverDef m_CurDriver = new EventDriverDef { Name = "None" };
        /// <summary>
        /// Holds all scheduling state: the queue, the last-day counters, the modifiers and the
        /// fired events. Save hands this object out and Load swaps it in.
        /// </summary>
        SL_EVENTDRIVER m_Data = new SL_EVENTDRIVER();

        /// <summary>
        /// Instance is set before loading, so it is available while the definitions are read.
        /// </summary>
        public override void Init()
        {
            Instance = this;
            LoadEvents();
            LoadWeathers();
        }

        void LoadEvents()
        {
            m_mapDrivers.Clear();
            m_mapEvents.Clear();
            // Every .xml file in the folder tree is read. Backslashes are turned into forward
            // slashes before ReadTXT.
            string[] files = Directory.GetFiles(GFileUtil.LocateFile("Settings/World/GameEvents"), "*.xml", SearchOption.AllDirectories);
            for (int i = 0; i < files.Length; i++)
            {
                string xml = GFileUtil.ReadTXT(files[i].Replace("\\", "/"), true);
                // Empty files are skipped without an error.
                if (xml.Length == 0)
                    continue;
                // A malformed file is logged and skipped, while entries from the other files are
                // kept.
                try
                {
                    XmlSerializer xs = new XmlSerializer(typeof(GameEventDefs));
                    GameEventDefs defs = (GameEventDefs)xs.Deserialize(new StringReader(xml));
                    // Entries are keyed by Name and ID, so a later file overwrites an earlier
                    // entry with the same key.
                    foreach (EventDriverDef d in defs.Drivers)
                        m_mapDrivers[d.Name] = d;
                    foreach (EventData e in defs.Events)
                        m_mapEvents[e.ID] = e;
                }
                catch (Exception e)
                {
                    KLog.Err(files[i] + "\n" + e.ToString());
                }
            }
            KLog.Dbg("Load GameEvents Count:" + m_mapEvents.Count);
        }

        void LoadWeathers()
        {
            m_mapWeathers.Clear();
            string[] files = Directory.GetFiles(GFileUtil.LocateFile("Settings/World/Weathers"), "*.xml", SearchOption.AllDirectories);
            for (int i = 0; i < files.Length; i++)
            {
                string xml = GFileUtil.ReadTXT(files[i].Replace("\\", "/"), true);
                if (xml.Length == 0)
                    continue;
                try
                {
                    XmlSerializer xs = new XmlSerializer(typeof(WeatherDefs));
                    WeatherDefs defs = (WeatherDefs)xs.Deserialize(new StringReader(xml));
                    foreach (WeatherDef d in defs.Weathers)
                        m_mapWeathers[d.Name] = d;
                }
                catch (Exception e)
                {
                    KLog.Err(files[i] + "\n" + e.ToString());
                }
            }
            KLog.Dbg("Load Weathers Count:" + m_mapWeathers.Count);
        }

        /// <summary>
        /// Resolves inheritance lazily. On first request the definition is filled from its Parent
        /// (itself resolved recursively) or from WeatherDef._Base, and an unknown parent falls back
        /// to _Base. InheritClass changes the stored instance in place, so the _Init flag makes
        /// later calls return it directly. Empty or unknown names give null.
        /// </summary>
        public WeatherDef GeWeatherDef(string name)
        {
            WeatherDef def;
            if (string.IsNullOrEmpty(name) || !m_mapWeathers.TryGetValue(name, out def))
                return null;
            if (!def._Init)
            {
                WeatherDef parent = WeatherDef._Base;
                if (!string.IsNullOrEmpty(def.Parent))
                    parent = GeWeatherDef(def.Parent) ?? WeatherDef._Base;
                def = GameUlt.InheritClass<WeatherDef>(def, parent);
                def._Init = true;
            }
            return def;
        }

        //游戏开始时按选定的命运启动
        public void Start()
        {
            // A driver name restored by Load wins, and GameWatch is asked only when none was
            // saved. Load must therefore run before Start.
            if (string.IsNullOrEmpty(m_Data.Driver))
                m_Data.Driver = GameWatch.Instance.DriverName;
            EventDriverDef d;
            // For an unknown name, a default driver carrying that name is used, so Save still
            // writes the same name back.
            if (!m_mapDrivers.TryGetValue(m_Data.Driver, out d))
            {
                KLog.Warn("Cant find EventDriver:" + m_Data.Driver);
                d = new EventDriverDef { Name = m_Data.Driver };
            }
            m_CurDriver = d;
        }

        public EventDriverDef GetCurDriver()
        {
            return m_CurDriver;
        }

        public EventData GetEventData(int id)
        {
            EventData d;
            m_mapEvents.TryGetValue(id, out d);
            return d;
        }

        /// <summary>
        /// Does nothing without a world, in teach mode or when events are switched off. Queue
        /// entries are arrays of [fire time in TolSecond, -1, event ID, instance ID].
        /// </summary>
        public override void Step(float dt)
        {
            if (World.Instance == null || GameMain.Instance.TeachMode || GameMain.Instance.NoEvent)
                return;
            int day = World.Instance.DayCount;
            // LastTryDay is saved with m_Data, so the daily roll happens once per day even across
            // save and load.
            if (day != m_Data.LastTryDay)
            {
                m_Data.LastTryDay = day;
                TryArrangeEvent(day);
                // Modifiers are pruned after arranging. Example: an EndDay of 5 still counts on
                // day 5 and is removed on day 6.
                m_Data.WeightModifiers.RemoveAll((m) => { return m.EndDay > 0 && m.EndDay < day; });
            }
            // The loop walks backwards so RemoveAt does not skip entries. Entries whose fire time
            // has not come stay queued.
            for (int i = m_Data.Events.Count - 1; i >= 0; i--)
            {
                float[] e = m_Data.Events[i];
                if (e[0] > World.Instance.TolSecond)
                    continue;
                // The entry is removed before it fires, so it fires only once.
                m_Data.Events.RemoveAt(i);
                HappenEvent((int)e[2], (int)e[3]);
            }
        }

        //安排一个将要发生的事件：时间 位置 事件ID 实例ID
        void TryArrangeEvent(int day)
        {
            // The driver's EventChance decides whether anything is scheduled today.
            if (!World.RandomRate(m_CurDriver.EventChance))
                return;
            g_emGameEventKind kind = g_emGameEventKind.General;
            // Serious is tried first, once SeriousInterval days have passed since the last one,
            // and then Dangerous. Example: with SeriousInterval 30 and LastSerious 0, day 30 is
            // the first day that can roll a serious event, with a 0.1 rate.
            if (day - m_Data.LastSerious >= m_CurDriver.SeriousInterval && World.RandomRate(0.1f))
                kind = g_emGameEventKind.Serious;
            else if (day - m_Data.LastDangerous >= m_CurDriver.DangerousInterval && World.RandomRate(0.3f))
                kind = g_emGameEventKind.Dangerous;

            float tol = 0;
            List<EventData> lis = new List<EventData>();
            foreach (EventData e in m_mapEvents.Values)
            {
                // The pool holds only events of the chosen kind whose MinDay has been reached and
                // whose effective weight is positive.
                if (e.Kind != kind || e.MinDay > day || GetWeight(e) <= 0)
                    continue;
                lis.Add(e);
                tol += GetWeight(e);
            }
            // With an empty pool nothing is queued and LastSerious and LastDangerous stay
            // unchanged, so the attempt can repeat the next day.
            if (lis.Count == 0)
                return;
            // Weighted pick. Example: weights 2, 3 and 5 give a total of 10. A v of 4 becomes 2
            // after the first event and -1 after the second, so the second event is chosen. The
            // last event is preset in case v stays slightly above 0.
            float v = World.RandomRange(0f, tol);
            EventData sel = lis[lis.Count - 1];
            foreach (EventData e in lis)
            {
                v -= GetWeight(e);
                if (v <= 0)
                {
                    sel = e;
                    break;
                }
            }
            // The interval clocks reset only when an event of that kind was actually queued.
            if (kind == g_emGameEventKind.Serious)
                m_Data.LastSerious = day;
            if (kind == g_emGameEventKind.Dangerous)
                m_Data.LastDangerous = day;
            m_Data.SetLastHappen(sel.Kind.ToString(), day);
            // The pre-increment gives each queued event a new instance number, and slot 1 is
            // always -1.
            m_Data.Events.Add(new float[] { World.Instance.TolSecond + World.RandomRange(60f, 600f), -1, sel.ID, ++m_Data.EventDataID });
        }

        /// <summary>
        /// Example: a Weight of 1 with one modifier of -1 gives 0, which drops the event from the
        /// pool.
        /// </summary>
        float GetWeight(EventData e)
        {
            float w = e.Weight;
            foreach (WeightModifier m in m_Data.WeightModifiers)
            {
                if (m.ID == e.ID)
                    w += m.Value;
            }
            return w;
        }

        void HappenEvent(int id, int eid)
        {
            // The fired event is recorded so that PopEvent can show it later.
            m_Data.EventData[eid] = new EventSaveData { ID = id, EID = eid, Time = World.Instance.TolSecond };
            // The Lua global eventid carries the instance number only while the event runs and is
            // reset to 0 afterwards.
            LuaMgr.Instance.SetGlobal("eventid", eid);
            TriggerEvent(id);
            LuaMgr.Instance.SetGlobal("eventid", 0);
        }

        //将要发生的随机一个事件：事件ID 发生时间
        public float[] GetRandomWillHappen()
        {
            if (m_Data.Events.Count == 0)
                return null;
            // Picks a random queued entry and returns its event ID and fire time, in the reverse
            // of the queue's order.
            float[] e = m_Data.Events[World.RandomRange(0, m_Data.Events.Count)];
            return new float[] { e[2], e[0] };
        }

        /// <summary>
        /// Runs in order: choose a protagonist, run the Lua, then hand off to the map story if
        /// there is one, otherwise show a popup with the description and the extra text ex. It
        /// returns the popup, or null when a story took over or there was nothing to show.
        /// </summary>
        public Wnd_StorySelect TriggerEvent(int id, Npc npc = null, string ex = null)
        {
            EventData d = GetEventData(id);
            if (d == null)
            {
                KLog.Warn("Cant find GameEvent:" + id);
                return null;
            }
            //故事和lua都以一个人物为主角，没有指定时随机一个本门人物
            if (npc == null && World.Instance != null && (!string.IsNullOrEmpty(d.Story) || !string.IsNullOrEmpty(d.Lua)))
            {
                // A random active player NPC is chosen, and with none available npc stays null.
                List<Npc> npcs = World.Instance.map.Things.GetPlayerActiveNpcs();
                if (npcs.Count > 0)
                    npc = npcs[World.RandomRange(0, npcs.Count)];
            }
            if (!string.IsNullOrEmpty(d.Lua))
            {
                // With an NPC the Lua runs for that NPC; otherwise it runs directly in the Lua
                // environment under the chunk name "event".
                if (npc != null)
                    LuaMgr.Instance.NpcDoLua(npc, d.Lua);
                else
                    LuaMgr.Instance.Env.DoString(d.Lua, "event", null);
            }
            // A story needs an NPC. Without one, the code falls through to the description popup.
            if (!string.IsNullOrEmpty(d.Story) && npc != null)
            {
                MapStoryMgr.Instance.TriggerStorySelection(d.Story, npc);
                return null;
            }
            // With neither a description nor extra text there is nothing to show.
            if (string.IsNullOrEmpty(d.Desc) && string.IsNullOrEmpty(ex))
                return null;
            string desc = GameDefine.GetFixedStory(npc, d.Desc, null, ex);
            // Without an NPC, ex is also appended after the description on a new line, or used
            // alone if the description came back empty.
            if (npc == null && !string.IsNullOrEmpty(ex))
                desc = string.IsNullOrEmpty(desc) ? ex : desc + "\n" + ex;
            return Wnd_StorySelect.Select(d.Name, desc, null, null, null, npc);
        }

        //弹出一个仍存在的事件
        public Wnd_StorySelect PopEvent(int eid, Npc npc)
        {
            EventSaveData sd;
            // Popping is one-shot: the record is removed, so a second call with the same eid
            // returns null, as does an unknown eid.
            if (!m_Data.EventData.TryGetValue(eid, out sd))
                return null;
            m_Data.EventData.Remove(eid);
            EventData d = GetEventData(sd.ID);
            if (d == null)
                return null;
            return Wnd_StorySelect.Select(d.Name, GameDefine.GetFixedStory(npc, d.Desc), null, null, null, npc);
        }

        public override void Save(SL_GAME data)
        {
            // The current driver's name is written back, so the next Start picks the same driver.
            m_Data.Driver = m_CurDriver.Name;
            data.EventDriver = m_Data;
        }

        public override IEnumerator Load(SL_GAME data)
        {
            // A save without event data keeps the current state. The driver itself is only chosen
            // again when Start runs.
            if (data.EventDriver != null)
                m_Data = data.EventDriver;
            yield break;
        }

        public override void Destroy()
        {
            Instance = null;
        }
    }
}
