/*
 * Holds the state of one running game world, including its map, weather, warehouse, clock, flags
 * and saved values, and drives it frame by frame. Newtonsoft.Json saves only members marked
 * JsonProperty, so after a load LoadStart must run to fill null collections, rebuild the map and
 * weather, and set IsStart. A fresh game goes through MakeMap, Start and PlayerReady instead. Step
 * advances a 600-second day, rolls days into years and starts timed coroutines. All randomness
 * goes through the static RandomRange helpers, which require SetRandomSeed to have been called
 * first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using ObnoVo.Fight;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class World
    {
        [JsonProperty] public bool HasTeacher;
        [JsonProperty] public int SaveID;
        [JsonProperty] public string UserID;
        [JsonProperty] public WorldWarehouse Warehouse;
        public string GameEventDriver = "NormalFate";

        [JsonProperty] public Map map;
        [JsonProperty] public Vector2 OurPlace = new Vector2(1263, 792);


        [JsonProperty] public g_emGameMode GameMode;
        [JsonProperty] public int ChallengeIndex = 0;
        [JsonProperty] public bool NewBee = false;
        [JsonProperty] public bool RealMode = false;

        private string[] Biomes = new string[] { "128Biome", "128Biome", "192Biome" };

        private int FengshuiEnable = 0;
        [JsonProperty] public List<int> ReincarnateSee = new List<int>();
        [JsonProperty] public bool LingView;

        /// <summary>
        /// Registers the new object as the static Instance, which coroutines check for null to
        /// detect that the world has been destroyed.
        /// </summary>
        public World()
        {
            World.Instance = this;
            Warehouse = new WorldWarehouse(this);
            Weather = new WeatherMapData();
        }
        /// <summary>
        /// Seeds the random generator from the static Seed before copying the JSON-marked members
        /// of w. It then points the warehouse back at this instance, so warehouse code reaches the
        /// new world rather than w.
        /// </summary>
        public World(World w)
        {
            World.Instance = this;
            World.SetRandomSeed(Seed);
            GameUlt.CopyJsonProperty(typeof(World), w, this);
            this.Warehouse.World = this;
        }
        public static World Instance { get; private set; }

        [JsonProperty]
        public WeatherMapData Weather{ get; private set; }
        /// <summary>
        /// True while at least one "FengShui" building is counted by the warehouse.
        /// </summary>
        public bool Fengshui
        {
            get
            {
                return Warehouse.GetBuildingCount("FengShui")>0;
            }
        }
        /// <summary>
        /// Seconds elapsed in the current year, at 600 per day; for example, day 3 at DaySecond 150
        /// gives 3*600+150 = 1950.
        /// </summary>
        public float YearSecond
        {
            get
            {
                return this.YearDayCount * 600 + this.DaySecond;
            }
        }
        [JsonProperty] public int FrameCount { get; private set; }


        /// <summary>
        /// Maps DaySecond (0 to 600) onto a 24-hour clock; for example, DaySecond 300 gives
        /// 300/600*24 = 12.
        /// </summary>
        public float DayHour
        {
            get
            {
                return this.DaySecond / 600 * 24;
            }
        }
        [JsonProperty] public int DayCount {get;private set;}
        [JsonProperty] public int YearDayCount { get; set; }


        [JsonProperty] 
        public float TolSecond{ get; private set; }
        [JsonProperty] public float DaySecond { get;private set;}
        [JsonProperty] public bool KongMing {get;set;}

        [JsonProperty]
        public int YearCount { get;set;}


        /// <summary>
        /// Null after deserializing a save that lacks it, which is why SetFlag, GetFlag and
        /// LoadStart create it lazily.
        /// </summary>
        [JsonProperty] public Dictionary<int, int> WorldFlags { get; private set; }
        public bool IsStart { get;private set;}
        /// <summary>
        /// Buffers frame time until it reaches 0.1 seconds before adding it to TolSecond. It is
        /// saved, so a partial buffer survives a reload.
        /// </summary>
        [JsonProperty] private float TolSecondTemp = 0f;
        [JsonProperty] public float Newborn = 0;
        [JsonProperty]
        public Dictionary<string, float> FuSaves = new Dictionary<string, float>();
        
        public void LoadInit()
        {
            World.Instance = this;
            World.SetRandomSeed(Seed);
        }

        /// <summary>
        /// Requires both the RealMode flag and HardCore mode; RealMode alone in another mode gives
        /// false.
        /// </summary>
        public bool IsRealMode
        {
            get => RealMode && GameMode == g_emGameMode.HardCore;
        }


        public void SetFlag(int key, int v)
        {
            if (WorldFlags == null)
            {
                WorldFlags = new Dictionary<int, int>();
            }
            WorldFlags[key] = v;
        }
        /// <summary>
        /// Night covers hours 0 to 5 and 19 to 24 inclusive, so DaySecond 125 (hour 5.0) still
        /// counts as night.
        /// </summary>
        public bool IsNight()
        {
            return DayHour <= 5 || DayHour >= 19;
        }
        /// <summary>
        /// Returns 0 for any key that was never set, so callers cannot tell an unset flag from one
        /// stored as 0.
        /// </summary>
        public int GetFlag(int key)
        {
            if (WorldFlags == null)
            {
                WorldFlags = new Dictionary<int, int>();
            }
            int saves = 0;
            WorldFlags.TryGetValue(key, out saves);
            return saves;
        }
        /// <summary>
        /// Returns early if LingView is already true, so the tilemap is made visible only on the
        /// first call. LoadStart re-applies visibility after a load.
        /// </summary>
        public void OpenLingView()
        {
            if (LingView)
            {
                return;
            }
            LingView = true;
            MapRender.Instance.GetTilemap(g_emTileMapType.Ling).IsVisible = true;
        }
        public void OpenFengshui()
        {
            FengshuiEnable++;
        }
        public void CloseFengshui()
        {
            FengshuiEnable--;
        }
        /// <summary>
        /// Keeps ids unique, so the list grows at most once per id.
        /// </summary>
        public void AddReincarnateSee(int id)
        {
            if(!ReincarnateSee.Contains(id))
            {
                ReincarnateSee.Add(id);
            }
        }
        public bool CheckReincarnateSee(int id)
        {
            return ReincarnateSee.Contains(id);
        }
        /// <summary>
        /// Day number on which the last roll for MapRender.AddXianHe was made; it is not saved and
        /// starts at 0 after each load.
        /// </summary>
        private int XianHe = 0;
        public float GetFuValue(string name)
        {
            float value = 0;
            FuSaves.TryGetValue(name, out value);
            return value;
        }
        /// <summary>
        /// Keeps the highest value seen per name. The first save stores v as given; later saves
        /// only raise it. For example, stored 3 then v=2 stays 3, while v=5 becomes 5.
        /// </summary>
        public void SaveFuValue(string name,float v)
        {
            if (!FuSaves.ContainsKey(name))
            {
                FuSaves.Add(name, v);
                return;
            }
            if (v > FuSaves[name])
            {
                FuSaves[name] = v;
            }
        }
        /// <summary>
        /// Order matters here. Collections are filled before anything reads them, and the map
        /// finishes AfterLoad before weather is initialised from it. ChangeDay then fires
        /// DayChange, and only after that does IsStart let Step and Render run. The teacher
        /// coroutine starts only for Normal or HardCore saves on day 0 or 1 that never had one.
        /// </summary>
        public void LoadStart()
        {
            if (WorldFlags == null)
            {
                WorldFlags = new Dictionary<int, int>();
            }
            if (ReincarnateSee == null)
            {
                ReincarnateSee = new List<int>();
            }
            if (FuSaves == null)
            {
                FuSaves = new Dictionary<string, float>();
            }
            map.AfterLoad();
            Weather.LoadInit(map);

            ChangeDay();
            IsStart = true;

            if (LingView)
            {
                MapRender.Instance.GetTilemap(g_emTileMapType.Ling).IsVisible = true;
            }

            if (GameMode == g_emGameMode.Challenge)
            {
                CHelper = new ChallengeHelper(ChallengeIndex);
                CHelper.Enter();
            }

            if (!HasTeacher)
            {
                if (GameMode == g_emGameMode.Normal || GameMode == g_emGameMode.HardCore)
                {
                    if (DayCount <= 1)
                    {
                        GameWatch.Instance.StartCoroutine(ShowTeacher());
                    }
                }
            }
            GameFix();
        }

        private void GameFix()
        {
            // Runs a one-off food cleanup only for saves whose recorded load version is above 0
            // and at most the given threshold.
            if (GameWatch.Instance.LoadVersion > 0 && GameWatch.Instance.LoadVersion <= 0.9462)
            {
                GlobleDataMgr.Instance.CleanFood();
            }
        }

        /// <summary>
        /// Weather must be initialised before SetDay, because SetDay reads Weather.YearLength and
        /// calls ChangeDay, which calls Weather.ChangeDay.
        /// </summary>
        public void Start(int daycount = 80, float h = 8)
        {
            Weather.Init(map);
            this.SetDay(daycount, h);
            IsStart = true;
        }

        /// <summary>
        /// Sets the map's back-reference to this world before AfterInit so the map can reach it
        /// during setup.
        /// </summary>
        public void MakeMap(Map m)
        {
            map = m;
            map.World = this;
            map.AfterInit();
        }
        public void PlayerReady()
        {
            GameWatch.Instance.TrueQuit = false;

            // Copies the active player list before iterating, so changes made while processing
            // each npc do not alter the sequence being walked.
            List<Npc> plys = new List<Npc>(map.Things.GetPlayerActiveNpcs());
            foreach (var item in plys)
            {
                if (item.IsLead)
                {
                    NpcMgr.Instance.AddNpcHotPoint(item.ID, 25);
                }
                item.AddModifier("Character_Initialization", 1f, false, 1);

                item.AddMood("BaseExpect1");
                if (item.Reaincarnate > 0)
                {
                    AddReincarnateSee(item.Reaincarnate);
                }
                foreach (var kv in item.PropertyMgr.ExperienceList)
                {
                    NpcExperienceMgr.DoExperience(item, kv);
                }
            }

            // When the school has no gong unlocked yet, one of these five is unlocked at random so
            // the selection window opened in BeginEvent has an entry at index 0.
            var gonglist = new List<string>{ "Gong_1_Shui", "Gong_8_Jin", "Gong_9_Mu", "Gong_10_Huo", "Gong_11_Tu" };
            if (SchoolMgr.Instance.GongList.Count == 0)
            {

                SchoolMgr.Instance.UnLockGong(gonglist[RandomRange(0, gonglist.Count)]);
            }
            GameWatch.Instance.StartMonoCoroutine(BeginEvent());
        }

        /// <summary>
        /// Opening sequence for a new game. Time.timeScale is set very low while the intro text
        /// shows. After each wait the coroutine stops if World.Instance has become null, because
        /// Destroy may have run meanwhile. It waits for ShowTeacher to finish before reusing the
        /// shared saves field, then waits 60 game seconds. Only on the player's first game does it
        /// start a long rainstorm.
        /// </summary>
        private IEnumerator BeginEvent()
        {
            Wnd_GameMain.Instance.Show();
            Wnd_GameMain.Instance.Hide();
            Time.timeScale = 0.01f;
            GameWatch.Instance.PlayBGM("bgm_open");
            
            yield return Wnd_GameStartDesc.ShowWait("数日逃亡之后……", 1.4f);
            GlobleDataMgr.Instance.NewCount ++;
            MainManager.Instance.Play(1);
            MapCamera.Instance.OpenCameras();

            Wnd_GameMain.Instance.Show();
            MapCamera.Instance.LookKey(map.RandomBronGrid());
            yield return new WaitForSeconds(3);
            if (World.Instance == null)
            {
                yield break;
            }
            Wnd_SelectGongs2.Instance.Select(null, null, SchoolMgr.Instance.GongList[0]);
            MainManager.Instance.NeedSave();
            yield return ShowTeacher();
            // The deadline is measured in TolSecond, which only advances through Step. It
            // therefore follows game time and stops while the game is paused.
            saves = TolSecond + 60;
            yield return new WaitUntil(() => { return (TolSecond >= saves); });
            if (World.Instance == null)
            {
                yield break;
            }
            if (GlobleDataMgr.Instance.NewCount == 1)
            {
                if (World.Instance != null)
                {
                    Weather.BeginWeather("Rainstorm_Long");
                }
            }
        }
        /// <summary>
        /// Spawns the teacher npc roughly 5 game seconds after the call. It places the npc on a
        /// birth cell with no item on it, or on a random birth grid if every such cell is occupied.
        /// It clears high plants and mines within radius 4 around the npc, then sets HasTeacher so
        /// later loads do not spawn another. It shares the saves field with BeginEvent.
        /// </summary>
        public IEnumerator ShowTeacher()
        {
            if (World.Instance == null)
            {
                yield break;
            }

            saves = TolSecond + 5f;
            yield return new WaitUntil(() => { return (TolSecond >= saves); });
            if (World.Instance == null)
            {
                yield break;
            }

            GameEventMgr.Instance.TriggerEvent(10024);
            saves = TolSecond + 0.1f;
            yield return new WaitUntil(() => { return (TolSecond >= saves); });

            Npc npc = NpcRandomMechine.MakeReincarnateNpc(10000);
            ThingMgr.Instance.EquptNpc(npc, 10, g_emNpcRichLable.Richest, false, true);

            List<int> keys = new List<int>();
            foreach (var item in map.BornSpace)
            {
                if (map.Things.GetThingAtGrid(item, g_emThingType.Item) == null)
                {
                    keys.Add(item);
                }
            }

            var fbitem = npc.Equip.GetEquip(g_emEquipType.AtkFabao);
            if(fbitem!=null)
            {
                FightMgr.Instance.FabaoMgr.CreateFaBao(fbitem, npc, 0, g_emFaBaoMode.Practice);
            }
            NpcMgr.Instance.AddNpc(npc, keys.Count > 0 ? keys[RandomRange(0, keys.Count)] : map.RandomBronGrid(), World.Instance.map, g_emFightCamp.Friend);

            npc.AddModifier("SysTeacherModifier", 1f, false, 1);

            npc.Needs.AddNeedValue(g_emNeedType.Practice, 9999);
            npc.JobEngine.BeginJobImmediately(JobMgr.Instance.CreateJob("JobIdle", null, 1f, "Jumpoffjian",
                "落地"));

            MapCamera.Instance.LookKey(npc.Key);
            MapCamera.Instance.LockAtThing(npc);
            GridMgr.Inst.DoAroundKey(npc.Key, 4, delegate(int index, int node)
            {
                // High plants end their cut animation, drop their harvest and are cut-removed;
                // mines drop their harvest and are removed through ThingMgr. Other plant kinds are
                // left in place.
                PlantThing plant = map.Things.GetThingAtGrid(node, g_emThingType.Plant) as PlantThing;
                if (plant != null)
                {
                    if (plant.def.Plant.Kind == g_emPlantKind.HighPlant || plant.def.Plant.Kind == g_emPlantKind.Mine)
                    {
                        if (plant.def.Plant.Kind == g_emPlantKind.HighPlant && plant.View != null)
                        {
                            plant.View.CutEnd();
                        }

                        plant.DoHarvest(null);
                        plant.DoDrop(null);
                        if (plant.def.Plant.Kind == g_emPlantKind.HighPlant)
                        {
                            plant.CutRemove();
                        }
                        else
                        {
                            ThingMgr.Instance.RemoveThing(plant);
                        }
                    }
                }

                return true;
            });

            EffectPool.Instance.GetEffect(100003, npc.Pos, 10f);

            npc.SetSpecialFlag(g_emNpcSpecailFlag.TeachFlag, 1);
            HasTeacher = true;
            yield return new WaitForSeconds(1);
            yield return Wnd_TalkPanel.ShowTalk("神秘修行者", UILogicMgr.Instance.GetTeacherData(10003));
            yield return new WaitForSeconds(2);
            MapCamera.Instance.LockAtThing(null);
        }

        /// <summary>
        /// Deadline in TolSecond used by the WaitUntil lambdas in BeginEvent and ShowTeacher. It is
        /// one field, so two of those coroutines running at once would overwrite each other's
        /// deadline.
        /// </summary>
        private float saves;

        /// <summary>
        /// Coroutine that generates a new map. The biome name is chosen by GameWatch.SizeLevel,
        /// where 0 and 1 give "128Biome" and 2 gives "192Biome". The maker is destroyed before
        /// AfterInit runs on the finished map.
        /// </summary>
        public IEnumerator MakeMap(int size)
        {
            var mapmake = new MapMaker();
            map = new Map(size);
            map.Seed = GameWatch.Instance.Seed;
            yield return mapmake.Make(Biomes[GameWatch.Instance.SizeLevel], size, size,this, map);
            mapmake.Destroy();
            map.AfterInit();
            mapmake = null;
        }

        /// <summary>
        /// Static, so it is shared by every World and is the value the copy constructor and
        /// LoadInit reseed from.
        /// </summary>
        [JsonProperty] public static int Seed = 0;
        public static void SetRandomSeed(int seed)
        {
            World.Seed = seed;
            KMathUtl.SetRandomSeed(seed);
            m_bRandomInited = true;
        }

        static bool m_bRandomInited = false;
        /// <summary>
        /// Each random helper asserts that SetRandomSeed ran first, so draws made before seeding
        /// fail loudly instead of using an unseeded generator.
        /// </summary>
        public static float RandomRange(float a, float b)
        {
            GException.G_Assert(m_bRandomInited);
            float v = KMathUtl.Random(a, b);
            return v;
        }
        public static int RandomRange(int a, int b)
        {
            GException.G_Assert(m_bRandomInited);
            int v = KMathUtl.Random(a, b);
            return v;
        }
        /// <summary>
        /// True when a uniform draw in [0,1] is at most a. For example, a=0.001 succeeds about once
        /// in a thousand calls, and a≥1 always succeeds.
        /// </summary>
        public static bool RandomRate(float a)
        {
            GException.G_Assert(m_bRandomInited);
            var rd = RandomRange(0f, 1f);
            return rd <= a;
        }
        /// <summary>
        /// Rejection sampling: it rounds each normal draw up to an int and redraws until the value
        /// falls in [min,max] inclusive. The range must be reachable by the distribution, or the
        /// loop keeps drawing.
        /// </summary>
        public static int RandomNumberInNormalDistributionInt(float a, float b, int min, int max)
        {
            int v = Mathf.CeilToInt(RandomNumberInNormalDistribution(a, b));
            while (v < min || v > max)
            {
                v = Mathf.CeilToInt(RandomNumberInNormalDistribution(a, b));
            }
            return v;
        }
        public static float RandomNumberInNormalDistribution(float a, float b)
        {
            GException.G_Assert(m_bRandomInited);
            return KMathUtl.GetNumberInNormalDistribution(a, b);
        }
        /// <summary>
        /// Sets the calendar position without advancing time. For example, h=8 gives DaySecond
        /// 8/24*600 = 200. YearDayCount wraps daycount by Weather.YearLength, and DayCount changes
        /// only when curday is 0 or more.
        /// </summary>
        public void SetDay(int daycount,float h,int curday = -1)
        {
            if (curday>=0)
            {
                DayCount = curday;
            }
            YearDayCount = daycount % Weather.YearLength;
            DaySecond = h / 24 * 600;
            ChangeDay();
        }
        public void Render(float dt)
        {
            if (!IsStart)
            {
                return;
            }
            Weather.Update(dt);
        }
        ChallengeHelper CHelper;
        /// <summary>
        /// Skips all advancement until IsStart is set and while debug mode is on. Otherwise it
        /// updates the challenge helper, time, day and year counters, map, weather and warehouse,
        /// then the Newborn countdown.
        /// </summary>
        public void Step(float dt)
        {
            if (!IsStart || GameMain.Instance.DebugMode)
            {
                return;
            }

            if (CHelper != null)
            {
                CHelper.Step(dt);
            }

            // At most one roll per day number: a 0.1% chance per frame triggers four 1% attempts
            // to add a XianHe, and XianHe is then set to DayCount whether or not any attempt
            // succeeded.
            if (XianHe < DayCount && RandomRate(0.001f))
            {
                for (int i = 0; i < 4;i++)
                {
                    if (RandomRate(0.01f))
                    {
                        MapRender.Instance.AddXianHe();                        
                    }
                }
                XianHe = DayCount;
            }

            FrameCount ++;

            EventMgr.Instance.EventTrigger(g_emEvent.UpdateFrame);

            TolSecondTemp += dt;
            if (TolSecondTemp >= 0.1f)
            {
                TolSecond += TolSecondTemp;
                TolSecondTemp = 0;
            }
            DaySecond += dt;

            // Any time beyond 600 is dropped when DaySecond resets to 0. A year ends when
            // YearDayCount reaches Weather.YearLength, which resets it and reports the new
            // YearCount to achievements.
            if (DaySecond >= 600)
            {
                DayCount ++;

                YearDayCount++;
                if (YearDayCount>= Weather.YearLength)
                {
                    YearDayCount = 0;
                    YearCount++;

                    GameWatch.Instance.Achievement.CheckAchievement(g_emAchievementCountKind.YearChange, YearCount);
                }

                DaySecond = 0;
                this.ChangeDay();
            }
            map.Step(dt);

            Weather.Step(dt);
            Warehouse.Step(dt);

            // Counts down in game seconds. When it crosses zero it is clamped to 0 so the NewBorn
            // coroutine starts only once.
            if (Newborn > 0)
            {
                Newborn = Newborn - dt;
                if (Newborn <= 0)
                {
                    Newborn = 0;
                    GameWatch.Instance.StartCoroutine(NewBorn());
                }
            }
        }

        /// <summary>
        /// Spawns a replacement player npc after a time skip. With a 0.1% chance it reuses
        /// reincarnation data for name and sex, otherwise it makes a random human. It drops the
        /// biome's BeginItem2 items at the npc's cell, using a full MaxStack when an entry's count
        /// is zero or less.
        /// </summary>
        private IEnumerator NewBorn()
        {
            Wnd_GameStartDesc.Instance.Show("春去冬来，草长莺飞。数年后……", 0);

            yield return new KWaitForSeconds(1);
            map.RandomKillSchool();
            Npc npc = null;
            if (RandomRate(0.001f))
            {
                var data = NpcMgr.Instance.RandomReincarnateData(true);
                if(data!= null)
                {
                    npc = NpcRandomMechine.RandomNpc("Human", data.Sex,0, null, data.LastName, data.FristName, true);
                }
            }

            if (npc == null)
            {
                npc = NpcRandomMechine.RandomNpc("Human");
            }
            ThingMgr.Instance.EquptNpc(npc, 0, (g_emNpcRichLable)RandomRange(0, 5), false, false);
            npc.SetCamp(g_emFightCamp.Player);
            npc.ChangeRank(g_emNpcRank.Worker);

            npc.AddModifier("Character_Initialization", 1f, false, 1);
            npc.AddMood("BaseExpect1");
            NpcMgr.Instance.AddNpc(npc, map.RandomBronGrid(), map, g_emFightCamp.Player);
            if(WorldMgr.Instance.curWorld.map.Biomedef.BeginItem2!= null)
            {
                foreach (var item in WorldMgr.Instance.curWorld.map.Biomedef.BeginItem2)
                {
                    int count = item.Count;
                    string name = item.Name;
                    if (count <= 0)
                    {
                        count = ThingMgr.Instance.GetDef(g_emThingType.Item, name).MaxStack;
                    }
                    map.DropItems(name, item.Stuff, count, npc.Key, true, true, 0f, -1f, true);
                }
            }


            npc.JobEngine.BeginJobImmediately(JobMgr.Instance.CreateJob("JobIdle", null, 20f, "ksLRDL", "观察四周"));
            yield return new WaitForSeconds(10);
            Wnd_GameStartDesc.Instance.wait = 0.1f;

            yield return new WaitForSeconds(1);

            MapCamera.Instance.LookKey(npc.Key);

           

            GameEventMgr.Instance.TriggerEvent(10029, npc);
        }

        /// <summary>
        /// Fired on every day rollover, by SetDay and after a load. It resets KongMing and unlocks
        /// an achievement when the app has been running at least 4 hours (14400 s) and the local
        /// clock hour is 0 to 5.
        /// </summary>
        private void ChangeDay()
        {
            KongMing = false;
            EventMgr.Instance.EventTrigger(g_emEvent.DayChange);
            Weather.ChangeDay();

            if(Time.realtimeSinceStartup >= 4 * 3600)
            {
                DateTime dateTime = DateTime.Now;
                if (dateTime.Hour <= 5 && dateTime.Hour >= 0)
                {
                    GameWatch.Instance.Achievement.UnLockAchievement(2023);
                }
            }
        }

        /// <summary>
        /// Ignores both arguments and returns true for any input.
        /// </summary>
        public bool CheckActionCondition(ActionCondition con, Npc npc)
        {
            return true;
        }

        /// <summary>
        /// Shifts the position by half a cell before lookup; for example, (3.2, 4.7) becomes (3.7,
        /// 5.2).
        /// </summary>
        public int Position2GridKey(Vector3 pos)
        {
            return GridMgr.Inst.Postion2Key(pos + P05);
        }
        Vector3 P05 = new Vector3(0.5f, 0.5f, 0);
        public Vector3 Key2Position(int key)
        {

            return GridMgr.Inst.Grid2Postion(key);
        }

        public Vector3 Key2Position(int a, int b)
        {
            return GridMgr.Inst.Grid2Postion(a, b) - P05; 
        }

        /// <summary>
        /// Clears World.Instance, which lets running coroutines see the world is gone and stop at
        /// their null checks.
        /// </summary>
        public void Destroy()
        {
            map.Destroy();
            map = null;
            World.Instance = null;
        }

        public void AddMood2AllPlayerNpc(string name,string ex = null)
        {
            var npcs = map.Things.GetPlayerActiveNpcs();
            foreach (var item in npcs)
            {
                item.AddMood(name,ex);
            }
        }
    }

    /// <summary>
    /// Pairs an item with a count.
    /// </summary>
    public class ItemLocation
    {
        public ItemThing item;
        public int Count;
    }
}
