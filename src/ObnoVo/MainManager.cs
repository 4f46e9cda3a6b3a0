/*
 * Runs the game's manager modules as one shared instance. The constructor registers every module
 * in a fixed order. PreRun, Init, Step, Save, Load and both AfterLoad passes walk that list front
 * to back, and Destroy walks it back to front. Pause and Play share syspause, playerpause and
 * Runing, so nested system pauses (saving, for example) stack with the player's own pause. While
 * Runing is false, Step advances only modules that set PauseUpdate. Saving runs as coroutines:
 * DoAutoSave or DoSave pauses and shows a window, then Save gathers every module's state into one
 * SL_GAME written as JSON, and the game then resumes, returns to the menu or quits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using ObnoVo.Fight;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
    /// <summary>
    /// 游戏的总管理器
    /// </summary>
    public class MainManager
    {
        /// <summary>
        /// Registration order from the constructor; every per-module pass follows it, and Destroy
        /// follows it in reverse.
        /// </summary>
        private readonly List<IManagerModule> m_lisManagers = new List<IManagerModule>();
        /// <summary>
        /// The same modules keyed by Type.ToString(), the namespace-qualified name, for
        /// GetManagerByType.
        /// </summary>
        private readonly Dictionary<string, IManagerModule> m_mapManager = new Dictionary<string, IManagerModule>();
        
        /// <summary>
        /// Speed that Play writes to Time.timeScale; it is kept while paused so resuming returns to
        /// it.
        /// </summary>
        private float gamespeed = 1.0f;

        private bool Inited = false; //已经初始化成功
        /// <summary>
        /// Count of outstanding system pauses: each Pause(true) adds one and each Play(..., true)
        /// removes one, and the game resumes only at zero with no player pause.
        /// </summary>
        public int syspause = 0;
        /// <summary>
        /// Set by a player Pause and cleared by a player Play; it stops a system Play from resuming
        /// even when syspause reaches zero.
        /// </summary>
        private bool playerpause = false; //暂停优先级最高；
        public static MainManager Instance { get; private set; }
        public bool Runing { get; private set; }
        /// <summary>
        /// Set by Load when a HardCore save fails GlobleDataMgr's validity check; while set, Step
        /// strikes random map points.
        /// </summary>
        private bool hack = false;
        /// <summary>
        /// Time gathered since the last save, compared with the auto-save setting in minutes times
        /// 60.
        /// </summary>
        private float savetime;
        private bool friststep;
        /// <summary>
        /// Re-entry guard for Save; a Save started while another runs returns at once.
        /// </summary>
        private bool doing;
        public MainManager()
        {
            // Fails if another MainManager still holds Instance; Destroy clears it so a new one
            // can be built.
            GException.G_Assert(Instance == null);

            Instance = this;

            // The order here is the order of PreRun, Init, Step, Save, Load and AfterLoad and the
            // reverse order of Destroy, so moving a line changes which module sees the others'
            // state first in each pass.
            AddManager(new EventMgr());
            AddManager(new LuaMgr());
            AddManager(new ReplayMgr());
            AddManager(new UiSetting());
            AddManager(new MapStoryMgr());
            AddManager(new SchoolGlobleMgr());
            AddManager(new SchoolMgr());
            AddManager(new PropertyMgr());
            AddManager(new ModifierMgr());
            AddManager(new BiomenMgr());
            AddManager(new PlacesMgr());
            AddManager(new PracticeMgr());
            AddManager(new TerrainMgr());
            AddManager(new ThingMgr());
            AddManager(new AreaMgr());
            AddManager(new CommandMgr());
            AddManager(new NpcMgr());
            AddManager(new EsotericaMgr());
            AddManager(new WorldMgr());
            AddManager(new FightMgr());
            AddManager(new JobMgr());
            AddManager(new GameEventMgr());
            AddManager(new UILogicMgr());
            AddManager(new TeachExMgr());
            AddManager(new TeachMgr());
            AddManager(new SaveMgr());
            AddManager(new MsgMgr());
            AddManager(new TestManager());
        }

        /// <summary>
        /// PreRun
        /// </summary>
        public void PreRun()
        {
            for (int i = 0; i < m_lisManagers.Count; i++) m_lisManagers[i].PreRun();
        }

        /// <summary>
        /// 游戏开始
        /// </summary>
        public void Run()
        {
            // Makes Run a one-time call.
            if (Inited) return;
            Inited = true;
            LuaMgr.Instance.InitGloble();
            GameEventMgr.Instance.Start();
            // Player-level Play, which does nothing while a system pause is outstanding.
            Play();
            
            // 打开游戏主界面
            UIMgr.OpenDynmicWnd("worldlayer", "worldlayer");
        }

        /// <summary>
        /// 获取管理器
        /// </summary>
        public static T GetManager<T>()
        {
            // Dereferences Instance, so a MainManager must exist first.
            return Instance.GetManagerByType<T>();
        }

        /// <summary>
        /// 添加管理器
        /// </summary>
        private void AddManager(IManagerModule manager)
        {
            // Contains catches the same object added twice; a second object of the same type makes
            // Dictionary.Add throw because its type-name key repeats.
            GException.G_Assert(!m_lisManagers.Contains(manager));
            m_lisManagers.Add(manager);
            var fullName = manager.GetType().ToString();
            m_mapManager.Add(fullName, manager);
        }

        /// <summary>
        /// 初始化
        /// </summary>
        public IEnumerator Init()
        {
            GameWatch.Instance.TipTitle = "载入配置";

            for (int i = 0; i < m_lisManagers.Count; i++)
            {
                GameWatch.Instance.CoroutineTip = "读取配置文件:" + i;
                // The predicate runs Init and returns true, so each module initializes once and
                // the loop yields between modules for the tip text. The lambda captures the shared
                // loop variable i, which still holds the right value because the predicate is
                // evaluated before the loop increments it.
                yield return new WaitUntil(() =>
                {
                    m_lisManagers[i].Init();
                    return true;
                });
            }
        }

        /// <summary>
        /// 刷新管理模块
        /// </summary>
        public void Step(float dt)
        {
            // Before Run, only UILogicMgr steps, so the interface works while the world has not
            // started.
            if (!Inited)
            {
                var uiLogicMgr = GetManager<UILogicMgr>();
                if (uiLogicMgr != null)
                {
                    uiLogicMgr.Step(dt);
                }
                
                return;
            }

            for (int i = 0; i < m_lisManagers.Count; i++)
            {
                // While paused, only modules with PauseUpdate keep stepping.
                if (Runing || m_lisManagers[i].PauseUpdate)
                    m_lisManagers[i].Step(dt);
            }

            if (Runing)
            {
                // Dividing by timeScale removes the game speed from dt: dt 0.04 at timeScale 2
                // adds 0.02.
                savetime += dt / Time.timeScale;
                var auto = GameWatch.Instance.GetAutoSaveTime();

                // auto is in minutes: auto 5 saves once savetime reaches 300; a value of 0 or less
                // disables it, as does GameMain's CloseAutoSave.
                if (auto > 0 && savetime >= auto * 60 && !GameMain.Instance.CloseAutoSave)
                {
                    DoAutoSave();
                }

                if (hack && World.RandomRate(0.1f))
                {
                    // The bound World.RandomRange(1, 4) is drawn again at every loop check, so the
                    // strike count depends on those repeated draws.
                    for (int i = 0; i < World.RandomRange(1, 4); i++)
                    {
                        var key = World.Instance.map.GetRandomWalkAbleKeyinLifeArea();
                        World.Instance.map.StrikePoint(key, 100, 0.3f);
                    }
                }                  
            }
        }

        /// <summary>
        /// 需要存档
        /// </summary>
        public void NeedSave()
        {
            // Large enough to pass the threshold for any setting up to 16666 minutes, so the next
            // running Step saves if auto-save is on.
            savetime = 999999;
        }

        /// <summary>
        /// 自动存档
        /// </summary>
        public void DoAutoSave(int q = 0)
        {
            // Reset first so Step does not start another save while this one runs.
            savetime = 0;

            // System pause, undone by Play(0, true) in DoSave when q is 0; for 1 and 2 the game
            // stays paused.
            Pause(true);

            // q picks what follows the save: 0 resumes, 1 returns to the menu, 2 quits the
            // application.
            GameWatch.Instance.StartMonoCoroutine(DoSave(q));
        }

        /// <summary>
        /// 手动存档
        /// </summary>
        public void DoSave(string name = null)
        {
            savetime = 0;

            Pause(true);

            // A non-empty name is used as the file name, changes the window text and adds a
            // completion message.
            GameWatch.Instance.StartMonoCoroutine(DoSave(0, name));
        }

        /// <summary>
        /// Pause trace: DoAutoSave sets syspause to 1, Save raises it to 2 and its own Play lowers
        /// it to 1, and the Play below brings it to 0 and resumes unless the player had paused.
        /// </summary>
        private IEnumerator DoSave(int quit = 0, string name = null)
        {
            var wnd = Wnd_Message.Show(string.IsNullOrEmpty(name) ? "自动存档.." : "存档中...", 0, null, true, "存档");

            yield return new WaitForSecondsRealtime(0.5f); //窗口挡住的时候再进行存档，防止下边可点击
            // Yielding the IEnumerator runs Save as a nested coroutine and continues when it ends;
            // auto is passed as true for automatic and named saves alike.
            yield return Save(true, name, false, false);


            wnd.Close();
            if (quit == 0)
            {
                Play(0, true);
                if (!string.IsNullOrEmpty(name)) Wnd_Message.Show("存档完毕！", 1);
            }
            else if (quit == 1)
            {
                GameWatch.Instance.Back2Menu();
            }
            else if (quit == 2)
            {
                GameWatch.Instance.TrueQuit = true;
                Application.Quit();
            }
        }

        /// <summary>
        /// 存档
        /// </summary>
        /// <param name="filename">自定义的存档点名字</param>
        public IEnumerator Save(bool auto = false, string filename = null, bool bug = false, bool txt = false)
        {
            // Returns before pausing, so the caller's own Play still balances only its own Pause.
            if (doing) yield break;
            Instance.Pause(true);
            doing = true;
            // Start tick for the cost logged after writing.
            var tickcount = Environment.TickCount;
            SL_GAME data = new SL_GAME();
            data.MapSize = World.Instance.map.Size;
            data.Seed = GameWatch.Instance.Seed; //当前地图的随机是seed
            data.Version = Application.version;
            string js = null;
            var ok = true;

            GameWatch.Instance.TipTitle = "记录世界";
            GameWatch.Instance.CoroutineTip = "准备数据";
            yield return new WaitForFixedUpdate();
            // Collection runs inside a WaitUntil predicate that returns true; an exception from
            // any module or from serialization is logged and sets ok false, which skips the write.
            yield return new WaitUntil(() =>
            {
                try
                {
                    for (int i = 0; i < m_lisManagers.Count; i++)
                    {
                        m_lisManagers[i].Save(data);
                    }

                    js = JsonConvert.SerializeObject(data, GameWatch.JsonSetting);
                }
                catch (Exception e)
                {
                    KLog.Log(KLogLevel.Err, e.ToString());
                    ok = false;
                }

                return true;
            });
            
            if (ok)
            {
                GameWatch.Instance.CoroutineTip = "写入数据";
                yield return new WaitForFixedUpdate();
                yield return new WaitUntil(() =>
                {
                    try
                    {
                        // There are three routes. A manual save of a game not begun normally goes
                        // to the fixed "TestSaveLoad" slot in Normal mode. HardCore auto saves
                        // keep writing the one file named by LoadFile, given a timestamp name the
                        // first time. Any other save uses filename, with the auto-save index when
                        // auto and 0 otherwise.
                        if (!GameWatch.Instance.NormalBegin && !auto)
                        {
                            SaveMgr.Instance.Save(js, "TestSaveLoad", 0, g_emGameMode.Normal, txt);
                        }
                        else if (auto && World.Instance.GameMode == g_emGameMode.HardCore)
                        {
                            if (string.IsNullOrEmpty(GameWatch.Instance.LoadFile))
                                GameWatch.Instance.LoadFile = (DateTime.Now.ToString("yyyy-MM-dd HH_mm_ss"));
                            SaveMgr.Instance.Save(js, GameWatch.Instance.LoadFile, 0, World.Instance.GameMode, txt);
                        }
                        else
                        {
                            SaveMgr.Instance.Save(js, filename, auto ? GlobleDataMgr.Instance.GetAutoSaveIndex() : 0, World.Instance.GameMode, txt);
                        }
                    }
                    catch (Exception e)
                    {
                        KLog.Log(KLogLevel.Err, e.ToString());
                        ok = false;
                    }

                    return true;
                });

                if (ok)
                {
                    GameWatch.Instance.CoroutineTip = "即将完成";
                    yield return new WaitForFixedUpdate();

                    // bug skips recording the HardCore save time.
                    if (!bug && World.Instance.GameMode == g_emGameMode.HardCore)
                    {
                        GlobleDataMgr.Instance.SetSaveTime(World.Instance.SaveID, World.Instance.TolSecond);
                    }

                    GlobleDataMgr.SaveData();
                    KLog.Dbg("SaveGameCost:{0}", Environment.TickCount - tickcount);
                    Resources.UnloadUnusedAssets();
                    GC.Collect();
                    GameWatch.Instance.CoroutineTip = null;
                }
            }

            // Balances the Pause(true) above on both success and failure, before any failure
            // window appears.
            Instance.Play(0, true);
            if (!ok)
            {
                doing = false;
                GameWatch.Instance.CoroutineTip = null;
                Wnd_Message.Show("非常抱歉！存档失败。\n愤怒的您可能会责怪开发团队，您的确有理由这样做，这本不应该发生。\n我们非常抱歉！请尝试读取旧的存档。\n如果需要支持或者报告问题，请发送邮件至:support@mail.example。", 1, null, false);
                yield break;
            }

            // The success path clears doing here; the failure path clears it above.
            doing = false;
        }

        /// <summary>
        /// Holds the loaded SL_GAME from Load through the AfterLoad passes; AfterLoad2 clears it.
        /// </summary>
        SL_GAME loaddata;

        public IEnumerator Load()
        {
            GameWatch.Instance.TipTitle = "读取存档";
            GameWatch.Instance.CoroutineTip = "载入存档文件";
            WorldMgr.Instance.IsLoading = true;

            try
            {
                // ".Teach." loads the bundled TeachSave text asset instead of a save file; a null
                // LoadFile falls back to "TestSave".
                if (GameWatch.Instance.LoadFile == ".Teach.")
                {
                    loaddata = SaveMgr.Instance.LoadFromTxt<SL_GAME>(Resources.Load<TextAsset>("TeachSave").text);
                }
                else
                {
                    loaddata = SaveMgr.Instance.Load<SL_GAME>(GameWatch.Instance.LoadFile ?? "TestSave");
                }
            }
            catch (Exception e)
            {
                KLog.Err(e.ToString());
                loaddata = null;
            }

            // A read that threw or returned null sets LoadFail and stops before any module loads.
            if (loaddata == null)
            {
                GameWatch.Instance.Error = g_emGameError.LoadFail;
                yield break;
            }

            for (int i = 0; i < m_lisManagers.Count; i++)
            {
                GameWatch.Instance.CoroutineTip = "读取存档:" + i;
                // Each module's Load is yielded so it can spread work over frames; an error set by
                // any module stops the rest and skips AfterLoad.
                yield return m_lisManagers[i].Load(loaddata);

                if (GameWatch.Instance.Error != g_emGameError.None)
                    yield break;
            }
            
            // hack is raised only for HardCore saves that fail CheckSaveVaild.
            if (World.Instance.GameMode == g_emGameMode.HardCore)
            {
                if (!GlobleDataMgr.Instance.CheckSaveVaild())
                    hack = true;
            }

            // AfterLoad must come before AfterLoad2, because AfterLoad2 clears loaddata.
            AfterLoad();
            AfterLoad2();
            loaddata = null;

            // Moves both GameWatch and World to Normal, records the event, and starts the
            // LightningStorm_Hack weather when the message closes.
            if (hack)
            {
                GameWatch.Instance.Mode = g_emGameMode.Normal;
                World.Instance.GameMode = g_emGameMode.Normal;
                GameWatch.Instance.BuryingPoint(BuryingPointType.GodHit, 1);
                Wnd_Message.Show("逆转因果，有干天和。已无法在真仙模式下使用。\n(你已经离开真仙模式)", 1, (rs) =>
                {
                    World.Instance.Weather.BeginWeather("LightningStorm_Hack", true);
                });
            }
        }

        public void AfterLoad()
        {
            // An exception from a module propagates out to the caller and skips the modules after
            // it.
            try
            {
                for (int i = 0; i < m_lisManagers.Count; i++)
                    m_lisManagers[i].AfterLoad(loaddata);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public void AfterLoad2()
        {
            try
            {
                for (int i = 0; i < m_lisManagers.Count; i++)
                    m_lisManagers[i].AfterLoad2(loaddata);
            }
            catch (Exception e)
            {
                throw e;
            }

            // From here on, any later AfterLoad or AfterLoad2 call passes null.
            loaddata = null;
        }


        public void Render(float dt)
        {
            // Nothing renders while paused.
            if (!Runing) return;
            ThingMgr.Instance.Render(dt);
            WorldMgr.Instance.Render(dt);
            MsgMgr.Instance.Render(dt);
        }

        public void Pause(bool sys = false)
        {
            // Only the first of nested system pauses does the work; later ones just count.
            if (sys)
            {
                syspause++;
                if (syspause > 1) return;
            }
            else
            {
                playerpause = true;
            }

            // Sets timeScale to 1, not 0: the pause is carried by Runing, which stops Step and
            // Render, and the GameSpeedChange event sends -1 to mark it.
            Time.timeScale = 1.0f;
            EventMgr.Instance.EventTrigger(g_emEvent.GameSpeedChange, null, -1f);

            // NPC animations pause only on the change from running to paused; the foreach casts
            // each Thing to Npc and skips those with no view, not AtG, or hidden.
            if (Runing)
            {
                List<Thing> lstNpc = ThingMgr.Instance.GetThingList(g_emThingType.Npc);
                if (lstNpc != null)
                {
                    foreach (Npc npc in lstNpc)
                    {
                        if (npc.view == null || !npc.AtG || npc.IsHide) continue;
                        npc.view.PauseAni();
                    }
                }
            }

            Runing = false;
        }

        public void Play(float speed = 0, bool sys = false)
        {
            // A player Play is ignored while any system pause remains.
            if (syspause > 0 && !sys) return;

            if (sys)
            {
                // Two Pause(true) calls give syspause 2; the first Play(0, true) leaves 1 and
                // returns, and the second reaches 0 and resumes only if playerpause is false.
                syspause--;
                if (syspause > 0) return;
                if (playerpause) return;
            }
            else
            {
                playerpause = false;
            }

            // A speed of 0 keeps the previous gamespeed, which is how resume calls restore it.
            if (speed > 0 && gamespeed != speed) gamespeed = speed;
            EventMgr.Instance.EventTrigger(g_emEvent.GameSpeedChange, null, gamespeed);

            Time.timeScale = gamespeed;
            Runing = true;

            List<Thing> lstNpc = ThingMgr.Instance.GetThingList(g_emThingType.Npc);
            if (lstNpc != null)
            {
                foreach (Npc npc in lstNpc)
                {
                    if (npc.view == null || !npc.AtG || npc.IsHide) continue;
                    npc.view.ContinueAni();
                }
            }
        }

        public void ChangeSpeed(float speed)
        {
            // While running, the new speed goes through a player Play; while stopped, it is stored
            // for the next Play.
            if (Runing)
            {
                Play(speed);
            }
            else
            {
                gamespeed = speed;
            }
        }

        public void Destroy()
        {
            // Cleared first so Step and Render stop driving the modules.
            Runing = false;

            // 移除游戏主界面
            UIMgr.CloseUI("worldlayer", "worldlayer");

            // 4月，新增时，所有都是有先后顺序的
            for (int i = m_lisManagers.Count - 1; i >= 0; i--)
            {
                // Each Destroy runs in its own try, so a failing module is logged and the rest
                // still tear down.
                try
                {
                    m_lisManagers[i].Destroy();
                    KLog.Dbg("{0} Destory!", m_lisManagers[i].GetType().Name);
                }
                catch (Exception e)
                {
                    KLog.Err(e.ToString());
                }
            }

            m_lisManagers.Clear();
            // Lets a new MainManager pass the constructor's assert.
            Instance = null;
        }

        public T GetManagerByType<T>()
        {
            // Matches the exact type name only: asking for a base class or an interface a module
            // implements returns default, which is null for reference types.
            if (m_mapManager.TryGetValue(typeof(T).ToString(), out var manager))
            {
                // Cast through object because T has no constraint tying it to IManagerModule.
                return (T)(object) manager;
            }

            return default(T);
        }
    }
}
