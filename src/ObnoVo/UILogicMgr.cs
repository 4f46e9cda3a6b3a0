/*
 * Routes map input (clicks, drags, scroll and per-frame ticks) first to an always-active global
 * mode and then to whichever interaction mode is current, and records clicks, drag begins and drag
 * ends through the replay manager. Init must run first: it publishes the static Instance and loads
 * the menu-list XML, help XML and the mini-help and teacher tables that the lookup methods read.
 * ChangeMode swaps the current mode by calling leave on the old one and enter on the new one.
 * Windows are cached one per type and are hidden and disposed together on Destroy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FairyGUI;
using UnityEngine;
using System.Xml.Serialization;
using System.Text;



namespace ObnoVo
{
    /// <summary>
    /// UI管理类,负责ui的各种点击相应
    /// 可以有多种不同的响应状态，例如选择模式，指示模式
    /// </summary>

    public class UILogicMgr : IManagerModule
    {
        /// <summary>
        /// Holds one mode object per g_emUILogicMode value, keyed by the enum's int. Every lookup
        /// by the current Mode assumes Init has registered that key.
        /// </summary>
        Dictionary<int, UILogicModeBase> m_mapModes = new Dictionary<int, UILogicModeBase>();

        /// <summary>
        /// Runs alongside the current mode: every input and tick handler below calls it before the
        /// current mode.
        /// </summary>
        UILogicMode_Global m_Global = new UILogicMode_Global();


        public static UILogicMgr Instance
        {
            get; private set;
        }


        bool inited;

        public g_emUILogicMode Mode
        {
            get;private set;
        }

        public Dictionary<String, Dictionary<String, List<UIMainMenuListDef_Data>>> MainMenuListDatas
        {
            get;
            private set;
        }


        private Dictionary<string, UIHelpDef> mapHelpData = new Dictionary<string, UIHelpDef>();
        private Dictionary<int, MiniHelpDef> mapMiniHelps = new Dictionary<int, MiniHelpDef>();

        /// <summary>
        /// Windows are hidden before being disposed. Clearing Instance makes GetWindow return null
        /// from then on.
        /// </summary>
        public override void Destroy()
        {
            foreach (KeyValuePair<string, Window> v in Windows)
            {
                v.Value.Hide();
                v.Value.Dispose();
            }

            Windows.Clear();

            foreach (var v in m_mapModes)
            {
                v.Value.OnDestroy();
            }

            Instance = null;
        }

        /// <summary>
        /// Returns early when the stage camera already matches the requested state, so the touch
        /// flag and icon visibility are only touched on a real change.
        /// </summary>
        public void HideOrShowUI(bool v)
        {
            if (StageCamera.main.enabled == v)
            {
                return;
            }


            StageCamera.main.enabled = v;
            GRoot.inst.touchable = v;
            RenderPool.Instance.SetIconShow(v);


        }


        public override bool PauseUpdate
        {
            get { return true; }
        }

        /// <summary>
        /// Window cache keyed by the window's full type name, so each window type has at most one
        /// instance.
        /// </summary>
        private Dictionary<string, Window> Windows = new Dictionary<string, Window>();

        /// <summary>
        /// Lazily creates and caches the window on first request. The window is only constructed
        /// here, not shown.
        /// </summary>
        public T GetWindowInstance<T>() where T : Window, new()
        {
            Window w = null;
            string key = typeof(T).ToString();
            if (Windows.TryGetValue(key, out w))
            {
                return w as T;
            }

            w = new T();
            Windows[key] = w;

            return w as T;

        }

        /// <summary>
        /// Returns null instead of throwing when the manager is not initialised or has been
        /// destroyed.
        /// </summary>
        public static T GetWindow<T>()  where T: Window,new()
        {
            if (UILogicMgr.Instance == null)
                return null;

            return UILogicMgr.Instance.GetWindowInstance<T>();
        }


        public override void Init()
        {
            // Instance is set before any loading, so code run during the steps below can already
            // reach the manager.
            UILogicMgr.Instance = this;
            inited = true;

            string strContent = GFileUtil.ReadTXT("Settings/Ui/MainList.xml");
            XmlSerializer xs = new XmlSerializer(typeof(UIMainMenuListDefs));

            UIMainMenuListDefs defs = (UIMainMenuListDefs)xs.Deserialize(new StringReader(strContent));

            MainMenuListDatas = new Dictionary<string, Dictionary<string, List<UIMainMenuListDef_Data>>>();

            // Groups menu entries in two levels: first by Kind, then by Type. For example, an
            // entry with Kind "X" and no Type ends up in MainMenuListDatas["X"]["Main"].
            for (var i=0;i< defs.Datas.Count; i++)
            {
                UIMainMenuListDef_Data h = defs.Datas[i];

                if (!MainMenuListDatas.ContainsKey(h.Kind))
                {
                    MainMenuListDatas[h.Kind] = new Dictionary<string, List<UIMainMenuListDef_Data>>();
                }

                string tkind = h.Type;

                if (string.IsNullOrEmpty(tkind))
                {
                    tkind = "Main";
                }

                if (!MainMenuListDatas[h.Kind].ContainsKey(tkind))
                {
                    MainMenuListDatas[h.Kind][tkind] = new List<UIMainMenuListDef_Data>();
                }

                MainMenuListDatas[h.Kind][tkind].Add(h);

            }

            m_mapModes.Add((int)g_emUILogicMode.Select, new UILogicMode_Select());
            m_mapModes.Add((int)g_emUILogicMode.Build, new UILogicMode_Build());
            m_mapModes.Add((int)g_emUILogicMode.Command, new UILogicMode_Command());
            m_mapModes.Add((int)g_emUILogicMode.Area, new UILogicMode_Area());
            m_mapModes.Add((int)g_emUILogicMode.IndividualCommand, new UILogicMode_IndividualCommand());

            // The Select mode is entered through ChangeMode so the mouse icon and replay handling
            // run as for any later mode switch.
            ChangeMode(g_emUILogicMode.Select);
            m_Global.OnModeEnter();

            InitHelpData();
            InitMiniHelpData();
            InitTeacherData();

        }

        public void  InitHelpData()
        {
            // Clearing first lets this be called again to reload. Dictionary.Add throws on a
            // duplicate help Name, so names in Help.xml must be unique.
            mapHelpData.Clear();
            string strContent2 = GFileUtil.ReadTXT("Settings/Ui/Help.xml");

            XmlSerializer xs2 = new XmlSerializer(typeof(UIHelpDefs));
            UIHelpDefs defs2 = (UIHelpDefs)xs2.Deserialize(new StringReader(strContent2));
            for (var i = 0; i < defs2.Datas.Count; i++)
            {
                UIHelpDef h2 = defs2.Datas[i];

                mapHelpData.Add(h2.Name, h2);
            }
        }

        public MiniHelpDef GetMiniHelpData(int id)
        {
            MiniHelpDef md = null;

            mapMiniHelps.TryGetValue(id, out md);

            return md;
        }

        /// <summary>
        /// Shows nothing in teach mode, while the world is loading or in Challenge game mode, and
        /// skips tips already marked as seen. With rc false the tip is shown without being marked,
        /// so it can appear again later.
        /// </summary>
        public void ShowMiniHelp(int id,bool rc = true)
        {
            if( GameMain.Instance.TeachMode || WorldMgr.Instance.IsLoading 
                || World.Instance.GameMode == g_emGameMode.Challenge)
            {
                return;
            }

            if (GlobleDataMgr.Instance.CheckMiniHelp(id))
            {
                return;
            }

            if (rc)
            {
                GlobleDataMgr.Instance.SetMiniHelp(id);
            }

            Wnd_TalkPanel.ShowMiniHelp(id);
        }

        private Dictionary<int, TeachData> mapTeacher = new Dictionary<int, TeachData>();
        /// <summary>
        /// One teacher-tip row from Teacher.txt. UnLock is compared with the school unlock level,
        /// and a negative value keeps the tip out of random selection.
        /// </summary>
        public class TeachData
        {
            public int id;

            public string txt;
            public int UnLock;
            public string Point; //教学指向的控件(名字或标题，|分隔依次点击)
            public string Wait; //教学等待完成的新手任务ID、指令或区域(|分隔)

        }

        void InitTeacherData()
        {
            mapTeacher.Clear();
            string filename = GFileUtil.LocateFile("Settings/Ui/Teacher.txt");
            string content = GFileUtil.ReadTXT(filename.Replace('\\', '/'), true); //LUA需要‘/'
            KTabObject tabobj = KTabReader.OpenString(content, Encoding.UTF8);

            // Rows before index 3 are skipped. Rows with an ID of 0 or less are ignored, and a
            // duplicate ID overwrites the earlier row. A failing row is logged with the file and
            // row number, and loading continues.
            for (int i = 3; i <= tabobj.Row; ++i)
            {
                try
                {
                    int ID = tabobj.GetValue<int>(i, "ID", 0);
                    if (ID <= 0) continue;

                    var HelpD = new TeachData();

                    HelpD.id = ID;
                    HelpD.txt = tabobj.GetValue<String>(i, "TXT", null);
                    HelpD.UnLock = tabobj.GetValue<int>(i, "Unlock", 0);
                    HelpD.Point = tabobj.GetValue<String>(i, "Point", null);
                    HelpD.Wait = tabobj.GetValue<String>(i, "Wait", null);
                    mapTeacher[ID] = HelpD;      
                }
                catch (Exception e)
                {
                    KLog.Err(filename + "\nROW:" + i + "\n" + e.ToString());
                }
            }
        }

        /// <summary>
        /// Picks uniformly among tips whose UnLock lies between 0 and the current unlock level. For
        /// example, with level 2, tips with UnLock 0, 1 and 2 qualify but tips with -1 or 3 do not.
        /// Returns the tip's text through GetTeacherData, or null when none qualify.
        /// </summary>
        public string GetRandomTeacher()
        {
            List<int> ids = new List<int>();

            foreach(var v in mapTeacher)
            {
                if (v.Value.UnLock >= 0
               && v.Value.UnLock <= SchoolMgr.Instance.UnLockLevel)
                {
                    ids.Add(v.Key);
                }
            }

            if (ids.Count == 0)
                return null;

            return GetTeacherData(ids[UnityEngine.Random.Range(0,ids.Count)]);
        }

        public TeachData GetTeacher(int id)
        {
            TeachData td = null;
            mapTeacher.TryGetValue(id, out td);
            return td;
        }

        public string GetTeacherData(int id)
        {
            TeachData td = null;

            if(mapTeacher.TryGetValue(id,out td))
            {
                return GameDefine.GetFixedStory(null, td.txt, null, null);
            }

            return null;

        }



        void InitMiniHelpData()
        {
            mapMiniHelps.Clear();
            string filename = GFileUtil.LocateFile("Settings/Ui/MiniHelp.txt");
            string content = GFileUtil.ReadTXT(filename.Replace('\\', '/'), true); //LUA需要‘/'
            KTabObject tabobj = KTabReader.OpenString(content, Encoding.UTF8);

            // Same row handling as the teacher table, except that only an ID of exactly 0 is
            // skipped, so negative IDs are kept.
            for (int i = 3; i <= tabobj.Row; ++i)
            {
                try
                {

                    MiniHelpDef h2 = new MiniHelpDef();


                    h2.ID = tabobj.GetValue<int>(i, "ID", 0);

                    if (h2.ID == 0) continue;

                    h2.Txt = tabobj.GetValue<String>(i, "Txt", null);
                    h2.Link = tabobj.GetValue<String>(i, "Link", null);
                    h2.Voice = tabobj.GetValue<String>(i, "Voice", null);
                    h2.Pic = tabobj.GetValue<String>(i, "Pic", null);

                    mapMiniHelps[h2.ID] = h2;

                }
                catch (Exception e)
                {
                    KLog.Err(filename + "\nROW:" + i + "\n" + e.ToString());
                }
            }

            
        }


        /// <summary>
        /// Linear scan of all help entries for those whose Root equals the given name. Returns an
        /// empty list when none match.
        /// </summary>
        public List<UIHelpDef> GetHelpChildren(string name)
        {
            List<UIHelpDef> hs = new List<UIHelpDef>();

            foreach (var v in mapHelpData)
            {
                if(v.Value.Root == name )
                {
                    hs.Add(v.Value);
                }
            }

            return hs;
        }

        public UIHelpDef GetHelpDef(string name)
        {
            UIHelpDef hd = null;

            mapHelpData.TryGetValue(name, out hd);

            return hd;
        }

        /// <summary>
        /// Collects one line for each menu entry whose Unlock level was crossed by moving from old
        /// to now, counting only entries flagged UnLockShow. For example, with old=2 and now=4, an
        /// entry with Unlock 3 or 4 is listed, but one with Unlock 2 is not. The result stays null
        /// when nothing was unlocked.
        /// </summary>
        public string GetUnLockDesc(int old, int now)
        {
            string ret = null;
            foreach (var v in MainMenuListDatas)
            {
                foreach (var v2 in v.Value)
                {
                    foreach (var h in v2.Value)
                    {
                        if (now >= h.Unlock && old < h.Unlock && h.UnLockShow)
                        {
                            string name = h.Display;
                            // A Build entry without its own display name falls back to the
                            // building definition's ThingName.
                            if (h.CMDType == "Build" && string.IsNullOrEmpty(name))
                            {
                                name = ThingMgr.Instance.GetDef(g_emThingType.Building, h.ObjName).ThingName;
                            }

                            ret += string.Format("[color=#D06508][{0}][/color]已解锁\n", name);
                        }
                    }
                }
            }

            return ret;

        }


        /// <summary>
        /// The leave handler of the previous mode runs before Mode changes. The mode's icon field
        /// is updated only when data supplies an icon; otherwise the mouse icon is cleared but the
        /// mode keeps its earlier icon value. Only mode changes made while the replay manager is
        /// recording are recorded.
        /// </summary>
        public void ChangeMode(g_emUILogicMode mode, UIMainMenuListDef_Data data = null, params object[] objs)
        {
            if (Mode != g_emUILogicMode.None)
            {
                m_mapModes[(int)Mode].OnModeLeave();
            }

            Mode = mode;

            GException.G_Assert(m_mapModes.ContainsKey((int)mode));

            if (data == null || string.IsNullOrEmpty(data.Icon))
                RenderPool.Instance.SetMouseIcon(null);
            else
            {
                RenderPool.Instance.SetMouseIcon(data.Icon);
                m_mapModes[(int)Mode].icon = data.Icon;
            }
                

            m_mapModes[(int)Mode].OnModeEnter(objs);

            if (ReplayMgr.Instance.State == ReplayMgr.ReplayState.Recording)
                ReplayMgr.Instance.RecordCMD(new ReplayCommandChangeMode(mode, objs));
        }

        public  UILogicModeBase GetCurMode()
        {
            return m_mapModes[(int)Mode];
        }


        /// <summary>
        /// Returns true at the first entry in the given kind and type list that is unlocked by
        /// level. A non-Build entry counts immediately, while a Build entry also needs its building
        /// to auto-unlock or be in the school's unlock list. Returns false for an unknown kind or
        /// type.
        /// </summary>
        public bool CheckBuildKindUnlock(string listkind,string listType)
        {
            Dictionary<string, List<UIMainMenuListDef_Data>> dic = null;

            MainMenuListDatas.TryGetValue(listkind, out dic);
            if (dic == null)
                return false;

            List<UIMainMenuListDef_Data> data = null;
            if (!dic.TryGetValue(listType,out data))
                return false;

            foreach (var v in data)
            {
                if (v.Unlock <= SchoolMgr.Instance.UnLockLevel)
                {
                    if (v.CMDType == "Build")
                    {
                        ThingDef def2 = ThingMgr.Instance.GetDef(g_emThingType.Building, v.ObjName);

                        if (def2.Building.AutoUnLock > 0 || SchoolMgr.Instance.IsBuildingInUnLockList(v.ObjName))
                        {
                            return true;
                        }

                        continue;
                    }
                    return true;
                }
            }


            return false;


        }


        public override void Step(float dt)
        {
            // Ticks are skipped until Init has run and the world layer exists, because both
            // handlers need the mouse grid key.
            if (!inited || UI_WorldLayer.Instance == null)
                return;

            m_Global.OnModeStep(UI_WorldLayer.Instance.MouseGridKey, dt);
            m_mapModes[(int)Mode].OnModeStep(UI_WorldLayer.Instance.MouseGridKey,dt);
        }

        /// <summary>
        /// While set, map clicks are dropped before reaching either handler and are not recorded.
        /// Drags and scrolls still go through.
        /// </summary>
        public bool NoClick;

        public void OnMapClick(Vector3 pos,int key, int bnt)
        {
            if (NoClick)
                return;


            m_Global.OnClickMap(pos,key, bnt);
            m_mapModes[(int)Mode].OnClickMap(pos, key, bnt);


            ReplayMgr.Instance.RecordCMD(new ReplayCommandMouseOnMap( g_emMouseOnMap.OnMapClick, pos, key, bnt  ));
        }



        /// <summary>
        /// Unlike Step, this has no guard, so it needs UI_WorldLayer.Instance to exist.
        /// </summary>
        public void OnUpdate(float dt)
        {
            m_Global.OnUpdate(UI_WorldLayer.Instance.MouseGridKey, dt);
            m_mapModes[(int)Mode].OnUpdate(UI_WorldLayer.Instance.MouseGridKey, dt);
        }


        public void OnMapDragBegin(Vector3 pos,int key,int bnt)
        {
            m_Global.OnDragBegin(pos, key, bnt);
            m_mapModes[(int)Mode].OnDragBegin(pos, key, bnt);

            ReplayMgr.Instance.RecordCMD(new ReplayCommandMouseOnMap(g_emMouseOnMap.OnMapDragBegin, pos, key, bnt));
        }

        /// <summary>
        /// Drag-move events go to both handlers but, unlike drag begin and drag end, are not
        /// recorded for replay.
        /// </summary>
        public void OnMapDraging(Vector3 pos, int key, int bnt)
        {
            m_Global.OnDraging(pos, key, bnt);
            m_mapModes[(int)Mode].OnDraging(pos, key, bnt);


        }

        public void OnMapDragEnd(Vector3 pos, int key, int bnt)
        {
            m_Global.OnDragEnd(pos, key, bnt);
            m_mapModes[(int)Mode].OnDragEnd(pos, key, bnt);

            ReplayMgr.Instance.RecordCMD(new ReplayCommandMouseOnMap(g_emMouseOnMap.OnMapDragEnd, pos, key, bnt));
        }

        public void OnScroll(Vector2 offset)
        {

         

            m_Global.OnScroll(offset);
            m_mapModes[(int)Mode].OnScroll(offset);

        }
     

    }
}
