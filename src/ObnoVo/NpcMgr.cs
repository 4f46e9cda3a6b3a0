/*
 * Loads NPC definition data and serves it to the rest of the game: race, body, damage, mood,
 * relation, favour and story definitions come from XML folders, while backstories and
 * reincarnation rows come from tab text tables, and name pools load lazily per race. Init has to
 * run first, because it sets the static Instance and fills the tables. The Get*Def methods then
 * resolve each definition's Parent chain on first access. The class also keeps a popularity score
 * per NPC, ranks the scores at most once per frame, saves and loads them as id/score pairs, and
 * uses them to gate hot-only story events. It rebuilds reborn NPCs from a generated template,
 * registers added NPCs, and reports unstaffed work kinds during the next Step after a request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;
using ObnoVo.Fight;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
    public class NpcMgr : IManagerModule
    {
        /// <summary>
        /// Set in Init and cleared in Destroy. Static callers such as the rest of the game reach
        /// this manager through it.
        /// </summary>
        public static NpcMgr Instance { get; private set; }


        public NpcFeatureMgr FeatureMgr { get; private set; }
        public NpcExperienceMgr ExperienceMgr { get; private set; }


        /// <summary>
        /// Cached from MainManager in Init. AddNpc and AddNpcTest use it to register things.
        /// </summary>
        private ThingMgr thingmgr;
        /// <summary>
        /// Keyed by def Name. A duplicate name throws inside Add, which makes the rest of that XML
        /// file's defs get skipped by the per-file catch.
        /// </summary>
        Dictionary<string,RaceDef> m_mapRaceDefs = new Dictionary<string, RaceDef>();
        Dictionary<string,BodyDef> m_mapBodyDefs = new Dictionary<string, BodyDef>();
        /// <summary>
        /// Holds every backstory row with a nonzero ID, including rows with a negative BeginYear
        /// that are kept out of the random pools.
        /// </summary>
        Dictionary<int,NpcBackstoryData> m_mapID2Story = new Dictionary<int, NpcBackstoryData>();
        /// <summary>
        /// Random backstory pools indexed by race and then by grade. Only stories with BeginYear
        /// &gt;= 0 are placed in the lists, so a list can exist and still be empty.
        /// </summary>
        Dictionary<string,Dictionary<g_emBackstoryGrades,List<NpcBackstoryData>>> m_mapBackstories = new Dictionary<string, Dictionary<g_emBackstoryGrades, List<NpcBackstoryData>>>();

        Dictionary<string,NpcDamageDef> m_mapDamageDefs = new Dictionary<string, NpcDamageDef>();


        public Dictionary<string,NpcRelationDef> m_mapRelationDefs = new Dictionary<string, NpcRelationDef>();
        public Dictionary<string,NpcFavourDef> m_mapFavourDefs = new Dictionary<string, NpcFavourDef>();

        public NpcAnimations AniData = new NpcAnimations();

        Dictionary<string,NpcMoodDef> m_mapMoodDefs = new Dictionary<string, NpcMoodDef>();
        /// <summary>
        /// Subset of the mood defs whose HappenChance is above zero, in load order. GetRandomMood
        /// rolls against them in this order.
        /// </summary>
        List<NpcMoodDef> m_lisRandomMoods = new List<NpcMoodDef>();
        Dictionary<string,NpcStoryDef> m_mapNpcStoryDefs = new Dictionary<string, NpcStoryDef>();

        /// <summary>
        /// Name tables keyed by race plus "_P" for prefixes, or by race, sex and "_S" for suffixes.
        /// Each table is read from disk once, on first request.
        /// </summary>
        Dictionary<string,KTabObject> m_mapNameNamePool = new Dictionary<string, KTabObject>();

        /// <summary>
        /// Reincarnation rows keyed by ID. A later file or row with the same ID replaces the
        /// earlier one.
        /// </summary>
        Dictionary<int,ReincarnateData> Reincarnates = new Dictionary<int, ReincarnateData>();
        List<Npc> m_lisNpc = new List<Npc>();

        private NpcEvent npcEvent;

        /// <summary>
        /// Per-NPC popularity keyed by NPC id. Index 0 is the accumulated score and index 1 is the
        /// rank from the last recompute, where 0 is highest and 999 means not yet ranked.
        /// </summary>
        private Dictionary<int, int[]> HotNpc = new Dictionary<int, int[]>();

        /// <summary>
        /// Instance is assigned before anything else. All definition tables are filled next, and
        /// the feature and experience managers are created only after the tables are loaded.
        /// </summary>
        public override void Init()
        {
            Instance = this;
            thingmgr = MainManager.GetManager<ThingMgr>();
            npcEvent = new NpcEvent();
            AniData.Init();
            InitDamages();
            InitRaceDefs();
            InitBodyDefs();
            InitBackstories();
            InitMoodDefs();
            InitRelationDefs();
            InitFavourDefs();
            InitNpcStoryDefs();
            InitReincarnateData();
            FeatureMgr = new NpcFeatureMgr();
            ExperienceMgr = new NpcExperienceMgr();
        }

        /// <summary>
        /// Only the score is persisted, as [id, score] pairs. Ranks are not stored because
        /// GetNpcHotRank rebuilds them.
        /// </summary>
        public override void Save(SL_GAME data)
        {
            data.HotNpc = new List<int[]>();
            foreach(KeyValuePair<int, int[]> v in HotNpc)
            {
                data.HotNpc.Add(new int[] { v.Key, v.Value[0] });

            }
        }

        /// <summary>
        /// Restores each score with a placeholder rank of 999, which is replaced the next time
        /// GetNpcHotRank recomputes ranks in a new frame. When the save has no hot list, the table
        /// is reset to empty.
        /// </summary>
        public override IEnumerator Load(SL_GAME data)
        {

            if (data.HotNpc == null)
            {
                HotNpc = new Dictionary<int, int[]>();
            }else
            {
                foreach (int[] v in data.HotNpc)
                {
                    HotNpc.Add(v[0], new int[] { v[1], 999 });
                }
            }
            yield break;
        }

        /// <summary>
        /// Adds v to the NPC's score, creating the entry with rank 999 if the NPC is new. The rank
        /// logged here comes from GetNpcHotRank, so within one frame it can be the ranking computed
        /// earlier in that frame.
        /// </summary>
        public void AddNpcHotPoint(int id, int v)
        {
            if (HotNpc.ContainsKey(id))
            {
                HotNpc[id][0] += v;
            }
            else
            {
                HotNpc.Add(id, new int[] { v, 999 });
            }
            // Running total of every point added through this method.
            HotTol += v;
            KLog.Dbg(string.Format("HotValue:{0}={1}", id, GetNpcHotRank(id)));
        }


        /// <summary>
        /// lastrank holds the frame number of the last recompute. ranktemp is reused scratch space,
        /// so ranking does not allocate a new list each time.
        /// </summary>
        int lastrank;
        List<int[]> ranktemp = new List<int[]>();
        /// <summary>
        /// Returns the NPC's position when all scores are sorted in descending order, or 999 for an
        /// id with no entry. The full ranking is recomputed at most once per World frame, and other
        /// calls in the same frame read the stored ranks.
        /// </summary>
        public int GetNpcHotRank(int id)
        {
            if (lastrank != World.Instance.FrameCount)
            {
                ranktemp.Clear();
                foreach(KeyValuePair<int, int[]> v in HotNpc)
                {
                    ranktemp.Add(new int[] { v.Key, v.Value[0] });
                }
                // Sorts descending by score. For scores A=10, B=30 and C=20 the ranks become B=0,
                // C=1 and A=2. List.Sort is not stable, so equal scores may swap ranks between
                // recomputes.
                ranktemp.Sort((int[] i1, int[] i2) => { return  i2[1].CompareTo(i1[1]); });
                for(int i =0; i< ranktemp.Count; i++)
                {
                    HotNpc[ranktemp[i][0]][1] = i;
                }
                lastrank = World.Instance.FrameCount;
            }

            int[] hot;
            if(!HotNpc.TryGetValue(id, out hot))
            {
                return 999;
            }
            return hot[1];
        }

        /// <summary>
        /// Matches the full name built as LastName followed by FristName, together with the sex.
        /// Rows with IsHide 0 or 1 can be found here, while rows with IsHide 2 or more cannot.
        /// </summary>
        public ReincarnateData GetReincarnateDataByName(string name, g_emNpcSex sex)
        {
            foreach (var v in Reincarnates)
            {
                if (v.Value.LastName + v.Value.FristName == name && v.Value.Sex == sex && v.Value.IsHide<2)
                {
                    return v.Value;
                }
            }
            return null;
        }
        public ReincarnateData GetReincarnateDataByID(int id)
        {
            ReincarnateData v = null;
            Reincarnates.TryGetValue(id, out v);
            return v;
        }
        /// <summary>
        /// Starts at a random entry and walks forward, wrapping around, for at most Count steps. It
        /// returns the first entry with IsHide &lt;= 0, so rows that are findable by name with
        /// IsHide 1 are never picked at random. When nosee is set, entries World reports as already
        /// seen are skipped as well. It returns null when no entry qualifies within one full lap.
        /// </summary>
        public ReincarnateData RandomReincarnateData(bool nosee = false)
        {
            Dictionary<int, ReincarnateData>.Enumerator it = Reincarnates.GetEnumerator();
            // mc is the number of MoveNext calls needed to land Current on the starting entry. It
            // must be at least 1, because a fresh enumerator has no Current until MoveNext has
            // been called once.
            int mc = World.RandomRange(1, Reincarnates.Count + 1);
            for (int i = 0; i < mc; i++)
                it.MoveNext();
            for (int c = 0; c < Reincarnates.Count; c++)
            {
                KeyValuePair<int, ReincarnateData> v = it.Current;
                if (nosee && World.Instance.CheckReincarnateSee(v.Key))
                {
                    // When the enumerator runs past the end, a new one is taken and advanced once,
                    // so the scan continues from the first entry.
                    if (!it.MoveNext())
                    {
                        it = Reincarnates.GetEnumerator();
                        it.MoveNext();
                    }
                    continue;
                }
                if (v.Value.IsHide <= 0)
                {
                    return v.Value;
                }
                if (!it.MoveNext())
                {
                    it = Reincarnates.GetEnumerator();
                    it.MoveNext();
                }
            }
            return null;
        }




        /// <summary>
        /// Reads every .txt table under the Reincarnate folder. Each row from 3 onward becomes one
        /// entry, and rows whose ID is 0 are skipped. A failure in any field logs the file and row
        /// and drops only that row, because the entry is stored only after all its columns have
        /// parsed.
        /// </summary>
        private void InitReincarnateData()
        {
            Reincarnates.Clear();
            string[] files = Directory.GetFiles(GFileUtil.LocateFile("Settings/Npc/Reincarnate"), "*.txt", SearchOption.AllDirectories);
            foreach (string f in files)
            {
                string data = GFileUtil.ReadTXT(f.Replace("\\", "/"));
                KTabObject ptb = KTabReader.OpenString(data);
                for (int i = 3; i <= ptb.Row; ++i)
                {
                    try
                    {
                        ReincarnateData v = new ReincarnateData();
                        v.ID = ptb.GetValue<int>(i, "ID");
                        if (v.ID == 0)
                            continue;
                        v.Age = ptb.GetValue<int>(i, "Age");
                        v.BackStory1 = ptb.GetValue<int>(i, "BackStory1");
                        v.BackStory2 = ptb.GetValue<int>(i, "BackStory2");
                        v.BackStory3 = ptb.GetValue<int>(i, "BackStory3");
                        v.ClothesStuff = ptb.GetValue<string>(i, "ClothesStuff");
                        v.Desc = ptb.GetValue<string>(i, "Desc");
                        v.BodyType = ptb.GetValue<g_emNpcBodyType>(i, "BodyType");
                        v.FristName = ptb.GetValue<string>(i, "FristName");
                        v.Hair = ptb.GetValue<int>(i, "Hair");
                        v.Beard = ptb.GetValue<int>(i, "Beard");
                        v.IsHide = ptb.GetValue<int>(i, "IsHide");
                        // BodyColor falls back to -1 when the cell gives no value.
                        v.BodyColor = ptb.GetValue<int>(i, "BodyColor",-1);
                        v.LastName = ptb.GetValue<string>(i, "LastName");
                        v.Sex = ptb.GetValue<g_emNpcSex>(i, "Sex");

                        int idx = 1;
                        v.Features = new List<string>();
                        // Reads Feature1, Feature2 and so on for as long as the table has a column
                        // with that name. Empty cells are skipped, so the list holds only filled
                        // entries.
                        while (ptb.GetColumnNumber("Feature" + idx) > 0)
                        {
                            string fs = ptb.GetValue<string>(i, "Feature" + idx);
                            if (!string.IsNullOrEmpty(fs))
                            {
                                v.Features.Add(fs);
                            }
                            ++idx;
                        }
                        idx = 1;
                        v.Experiences = new List<string>();
                        while (ptb.GetColumnNumber("Experience" + idx) > 0)
                        {
                            string fs = ptb.GetValue<string>(i, "Experience" + idx);
                            if (!string.IsNullOrEmpty(fs))
                            {
                                v.Experiences.Add(fs);
                            }
                            ++idx;
                        }
                        idx = 1;
                        v.Relations = new Dictionary<int, string>();
                        // Each filled RelationN cell has the form "id|text". For example "5|abc"
                        // becomes key 5 with value "abc". A repeated id in one row throws from Add
                        // and drops that row.
                        while (ptb.GetColumnNumber("Relation" + idx) > 0)
                        {
                            string rl = ptb.GetValue<string>(i, "Relation" + idx);
                            if (!string.IsNullOrEmpty(rl))
                            {
                                string[] rls = rl.Split('|');
                                int rid = int.Parse(rls[0]);
                                v.Relations.Add(rid, rls[1]);
                            }
                            ++idx;
                        }
                        Reincarnates[v.ID] = v;
                    }
                    catch (Exception e)
                    {
                        KLog.Err(f + "\nROW:" + i + "\n" + e.ToString());
                    }
                }
            }
            KLog.Dbg("Load Reincarnates Count:" + Reincarnates.Count);
        }

        /// <summary>
        /// Deserializes every RaceDef XML file. Each def's BaseP list is flattened into the
        /// BaseProperties dictionary, and later duplicates of a property name overwrite earlier
        /// ones. BaseP is then cleared, so only BaseProperties carries the values afterwards.
        /// </summary>
        private void InitRaceDefs()
        {
            string[] files = Directory.GetFiles(GFileUtil.LocateFile("Settings/Npc/Race"), "*.xml", SearchOption.AllDirectories);
            for (int i = 0; i < files.Length; ++i)
            {
                string xml = GFileUtil.ReadTXT(files[i].Replace("\\", "/"));
                // Empty files are skipped rather than handed to the serializer, which would fail
                // on them.
                if (xml.Length == 0)
                    continue;
                try
                {
                    XmlSerializer xs = new XmlSerializer(typeof(RaceDefs));
                    RaceDefs defs = (RaceDefs)xs.Deserialize(new StringReader(xml));
                    foreach(RaceDef v in defs.Defs)
                    {
                        v.BaseProperties = new Dictionary<string, string>();
                        foreach(RacePropertyData d in v.BaseP)
                        {
                            v.BaseProperties[d.Name] = d.Value;
                        }
                        v.BaseP = null;
                        m_mapRaceDefs.Add(v.Name, v);
                    }
                }
                catch (Exception e)
                {
                    KLog.Err(files[i] + "\n" + e.ToString());
                }
            }
        }
        /// <summary>
        /// Loads body defs by name. Parent inheritance is not applied here; GetBodyDef applies it
        /// on first access.
        /// </summary>
        private void InitBodyDefs()
        {
            string[] files = Directory.GetFiles(GFileUtil.LocateFile("Settings/Npc/Body"), "*.xml", SearchOption.AllDirectories);
            for (int i = 0; i < files.Length; ++i)
            {
                string xml = GFileUtil.ReadTXT(files[i].Replace("\\", "/"));
                if (xml.Length == 0)
                    continue;
                try
                {
                    XmlSerializer xs = new XmlSerializer(typeof(BodyDefs));
                    BodyDefs defs = (BodyDefs)xs.Deserialize(new StringReader(xml));
                    foreach (BodyDef v in defs.Defs)
                    {
                        m_mapBodyDefs.Add(v.Name, v);
                    }
                }
                catch (Exception e)
                {
                    KLog.Err(files[i] + "\n" + e.ToString());
                }
            }
        }
      

        /// <summary>
        /// Loads all backstories from one table, starting at row 3. Each story is indexed by ID
        /// and, when BeginYear &gt;= 0, is also added to the race and grade pool used by
        /// GetRandomStory. An error in a row logs that row and skips it.
        /// </summary>
        private void InitBackstories()
        {
            string f = GFileUtil.LocateFile(GGlobal.NPC_BackStories+"/Stories.txt");
            string data = GFileUtil.ReadTXT(f.Replace("\\", "/"));
            KTabObject ptb = KTabReader.OpenString(data);
            for (int i = 3; i <= ptb.Row; ++i)
            {
                try
                {
                    NpcBackstoryData v = new NpcBackstoryData();
                    v.ID = ptb.GetValue<int>(i, "ID");
                    if (v.ID == 0)
                        continue;
                    v.Race = ptb.GetValue<string>(i, "Race");
                    v.Grades = ptb.GetValue<g_emBackstoryGrades>(i, "Grades");
                    v.Sex = ptb.GetValue<g_emNpcSex>(i, "Sex");
                    v.Name = ptb.GetValue<string>(i, "Name");
                    v.Desc = ptb.GetValue<string>(i, "Desc");
                    v.BeginYear = ptb.GetValue<int>(i, "BeginYear");
                    v.NotJoinGameStart = ptb.GetValue<int>(i, "NotJoinGameStart") > 0;
                    // Each base property is read from the column named after its
                    // g_emNpcBasePropertyType enum member, using the array index as the enum
                    // value.
                    for (int bi = 0; bi < v.BaseProperty.Length; ++bi)
                    {
                        v.BaseProperty[bi] = ptb.GetValue<int>(i, ((g_emNpcBasePropertyType)bi).ToString());
                    }
                    // Skill columns are named after the g_emNpcSkillType members from 1 up to
                    // Count - 1. A cell "3,2" sets level 3 and love 2, "3" sets only the level,
                    // and an empty cell leaves both at their defaults.
                    for (int k = 1; k < (int)g_emNpcSkillType.Count; ++k)
                    {
                        string infos = ptb.GetValue<string>(i, ((g_emNpcSkillType)k).ToString());
                        if (string.IsNullOrEmpty(infos)) continue;
                        string[] infoSplit = infos.Split(',');
                        if (string.IsNullOrEmpty(infoSplit[0])) continue;
                        v.SkillLevel[k] = int.Parse(infoSplit[0]);
                        if (infoSplit.Length > 1)
                            v.SkillLove[k] = int.Parse(infoSplit[1]);
                    }

                    // Reads the feature columns F1 to F6 into Features[0..5].
                    for (int l = 0; l < 6; ++l)
                    {
                        v.Features[l] = ptb.GetValue<string>(i, "F" + (l + 1));
                    }
                    // The race and grade buckets are created even for a story that the BeginYear
                    // check below keeps out of the pool.
                    Dictionary<g_emBackstoryGrades, List<NpcBackstoryData>> mapG;
                    if (!m_mapBackstories.TryGetValue(v.Race, out mapG))
                    {
                        mapG = new Dictionary<g_emBackstoryGrades, List<NpcBackstoryData>>();
                        m_mapBackstories[v.Race] = mapG;
                    }
                    List<NpcBackstoryData> lisStory;
                    if (!mapG.TryGetValue(v.Grades, out lisStory))
                    {
                        lisStory = new List<NpcBackstoryData>();
                        mapG[v.Grades] = lisStory;
                    }
                    if(v.BeginYear >= 0)
                    {
                        lisStory.Add(v);
                    }
                    m_mapID2Story[v.ID] = v;
                }
                catch (Exception e)
                {
                    KLog.Err(f + "\nROW:" + i + "\n" + e.ToString());
                }
            }
            KLog.Dbg("Load Backstoriy Count:" + m_mapID2Story.Count);
        }

        /// <summary>
        /// Loads damage defs by name. As with the other XML loaders, a bad or duplicate entry stops
        /// the rest of its file, and earlier entries stay loaded.
        /// </summary>
        private void InitDamages()
        {
            string[] files = Directory.GetFiles(GFileUtil.LocateFile("Settings/Npc/Damages"), "*.xml", SearchOption.AllDirectories);
            for (int i = 0; i < files.Length; ++i)
            {
                string xml = GFileUtil.ReadTXT(files[i].Replace("\\", "/"));
                if (xml.Length == 0)
                    continue;
                try
                {
                    XmlSerializer xs = new XmlSerializer(typeof(NpcDamageDefs));
                    NpcDamageDefs defs = (NpcDamageDefs)xs.Deserialize(new StringReader(xml));
                    foreach (NpcDamageDef v in defs.Defs)
                    {
                        m_mapDamageDefs.Add(v.Name, v);
                    }
                }
                catch (Exception e)
                {
                    KLog.Err(files[i] + "\n" + e.ToString());
                }
            }
            KLog.Dbg("Load Damage Count:" + m_mapDamageDefs.Count);
        }
        /// <summary>
        /// Loads mood defs by name and also collects those with a positive HappenChance into the
        /// random mood list, keeping file order.
        /// </summary>
        private void InitMoodDefs()
        {
            string[] files = Directory.GetFiles(GFileUtil.LocateFile("Settings/Npc/Moods"), "*.xml", SearchOption.AllDirectories);
            for (int i = 0; i < files.Length; ++i)
            {
                string xml = GFileUtil.ReadTXT(files[i].Replace("\\", "/"));
                if (xml.Length == 0)
                    continue;
                try
                {
                    XmlSerializer xs = new XmlSerializer(typeof(NpcMoodDefs));
                    NpcMoodDefs defs = (NpcMoodDefs)xs.Deserialize(new StringReader(xml));
                    foreach (NpcMoodDef v in defs.Defs)
                    {
                        m_mapMoodDefs.Add(v.Name, v);
                        if(v.HappenChance > 0f)
                        {
                            m_lisRandomMoods.Add(v);
                        }
                    }
                }
                catch (Exception e)
                {
                    KLog.Err(files[i] + "\n" + e.ToString());
                }
            }
            KLog.Dbg("Load Mood Count:" + m_mapMoodDefs.Count);
        }

        /// <summary>
        /// Loads relation defs by name. RandomRelation later walks this map and resolves each entry
        /// through GetRelationDef.
        /// </summary>
        private void InitRelationDefs()
        {
            string[] files = Directory.GetFiles(GFileUtil.LocateFile("Settings/Npc/Relation"), "*.xml", SearchOption.AllDirectories);
            for (int i = 0; i < files.Length; ++i)
            {
                string xml = GFileUtil.ReadTXT(files[i].Replace("\\", "/"));
                if (xml.Length == 0)
                    continue;
                try
                {
                    XmlSerializer xs = new XmlSerializer(typeof(NpcRelationDefs));
                    NpcRelationDefs defs = (NpcRelationDefs)xs.Deserialize(new StringReader(xml));
                    foreach (NpcRelationDef v in defs.Defs)
                    {
                        m_mapRelationDefs.Add(v.Name, v);
                    }
                }
                catch (Exception e)
                {
                    KLog.Err(files[i] + "\n" + e.ToString());
                }
            }
        }



        /// <summary>
        /// Loads favour defs by name, with the same per-file error handling as the other XML
        /// loaders.
        /// </summary>
        private void InitFavourDefs()
        {
            string[] files = Directory.GetFiles(GFileUtil.LocateFile("Settings/Npc/Favour"), "*.xml", SearchOption.AllDirectories);
            for (int i = 0; i < files.Length; ++i)
            {
                string xml = GFileUtil.ReadTXT(files[i].Replace("\\", "/"));
                if (xml.Length == 0)
                    continue;
                try
                {
                    XmlSerializer xs = new XmlSerializer(typeof(NpcFavourDefs));
                    NpcFavourDefs defs = (NpcFavourDefs)xs.Deserialize(new StringReader(xml));
                    foreach (NpcFavourDef v in defs.Defs)
                    {
                        m_mapFavourDefs.Add(v.Name, v);
                    }
                }
                catch (Exception e)
                {
                    KLog.Err(files[i] + "\n" + e.ToString());
                }
            }
        }

        /// <summary>
        /// Replaces npc's generated traits with those of a freshly rolled NPC of the same race and
        /// Seed, then resets its job, rank and UI state. newNpc only serves as the source for
        /// npc.Reborn and is passed to ThingMgr.RemoveThing afterwards. The memery flag is
        /// forwarded unchanged to Reborn.
        /// </summary>
        public void RebornNpc(Npc npc, bool memery = false)
        {

            // The current job is interrupted and all equipment is removed before the traits are
            // replaced.
            npc.JobEngine.InterruptJob();
            npc.Equip.UnEquipAll(true);
            Npc newNpc = null;
            // A reincarnated NPC keeps its sex, prefix and suffix names and ComeNpc flag. Any
            // other NPC is rolled with sex None and no fixed names.
            if (npc.Reaincarnate > 0)
            {
                newNpc = NpcRandomMechine.RandomNpc(npc.Race.Name, npc.Sex, npc.Seed,null,npc.PropertyMgr.PrefixName, npc.PropertyMgr.SuffixName,npc.ComeNpc);
            }else
            {
                newNpc = NpcRandomMechine.RandomNpc(npc.Race.Name, g_emNpcSex.None, npc.Seed, null, null, null, false);
            }
            // Both flags are read before npc.Reborn, so the branch below acts on the NPC's state
            // from before the rebirth.
            bool player = npc.IsPlayerThing && !npc.IsVistor;
            bool Vistor = npc.IsVistor;
            npc.Reborn(newNpc, memery);
            ThingMgr.Instance.RemoveThing(newNpc);
            if (player && npc.Race.RaceType == g_emNpcRaceType.Wisdom)
            {
                npc.ChangeRank(g_emNpcRank.Worker, true,false,true);
     
            }else
            {
                if (Vistor)
                {
                    // Reborn visitors receive the visitor modifier with a 60 second duration
                    // before their rank is reset.
                    npc.AddModifier("SysVistorModifier", 1f, false, 1).Duration = 60f;
                }
                npc.ChangeRank(g_emNpcRank.Worker, true, false, true);
            }

            SchoolMgr.Instance.UpdateMaster();
            if (npc.view != null)
                npc.view.needUpdateMod = true;
            SchoolMgr.Instance.UpdateCount();
            MsgMgr.Instance.RemoveMsgByThing(npc);
            // The NPC starts an idle job of 5 seconds immediately, which replaces the job
            // interrupted at the start.
            npc.JobEngine.BeginJobImmediately( JobMgr.Instance.CreateJob("JobIdle", null, 5f, "dazuo","重生"));

        }

        /// <summary>
        /// Loads NPC story defs by name from the NpcStories folder. TriggerNpcStory and
        /// TestNpcStory look up and iterate these defs.
        /// </summary>
        private void InitNpcStoryDefs()
        {
            string[] files = Directory.GetFiles(GFileUtil.LocateFile("Settings/NpcStories"), "*.xml", SearchOption.AllDirectories);
            for (int i = 0; i < files.Length; ++i)
            {
                string xml = GFileUtil.ReadTXT(files[i].Replace("\\", "/"));
                if (xml.Length == 0)
                    continue;
                try
                {
                    XmlSerializer xs = new XmlSerializer(typeof(NpcStoryDefs));
                    NpcStoryDefs defs = (NpcStoryDefs)xs.Deserialize(new StringReader(xml));
                    foreach (NpcStoryDef v in defs.Defs)
                    {
                        m_mapNpcStoryDefs.Add(v.Name, v);
                    }
                }
                catch (Exception e)
                {
                    KLog.Err(files[i] + "\n" + e.ToString());
                }
            }
        }
        
        /// <summary>
        /// Returns the name table for a race, or null when the race defines no generator file for
        /// the requested part. Sex None is treated as male when the suffix file is checked and
        /// chosen, but its pool key still uses "None", so it is cached under its own key.
        /// </summary>
        KTabObject GetNpcNameTabObject(string race, g_emNpcSex sex, bool prefix = true)
        {
            RaceDef raceDef = GetRaceDef(race);
            if (sex == g_emNpcSex.Male || sex == g_emNpcSex.None)
            {
                if (!prefix && string.IsNullOrEmpty(raceDef.NameGeneratorMaleSuffix))
                    return null;
            }
            if (sex == g_emNpcSex.Female && !prefix && string.IsNullOrEmpty(raceDef.NameGeneratorFemaleSuffix))
            {
                return null;
            }
            if (prefix && string.IsNullOrEmpty(raceDef.NameGeneratorPrefix))
            {
                return null;
            }
            string nPoolName = string.Empty;
            if (prefix)
            {
                // Prefix pools do not depend on sex. For race Human the key is "Human_P", and a
                // female suffix pool for the same race would be "HumanFemale_S".
                nPoolName = raceDef.Name + "_P";
            }
            else
            {
                nPoolName = raceDef.Name + sex.ToString() + "_S";
            }

            KTabObject pool;
            if (!m_mapNameNamePool.TryGetValue(nPoolName, out pool))
            {
                string fName = string.Empty;
                if (prefix)
                {
                    fName = raceDef.NameGeneratorPrefix;
                }
                else
                {
                    fName = sex == g_emNpcSex.Female ? raceDef.NameGeneratorFemaleSuffix : raceDef.NameGeneratorMaleSuffix;
                }
                // GGlobal.NPCNameFile is a format string, and the chosen generator file name fills
                // its placeholder.
                string namepath = GFileUtil.LocateFile(string.Format(GGlobal.NPCNameFile, fName));

                string nameData = GFileUtil.ReadTXT(namepath.Replace("\\","/"));
                pool = KTabReader.OpenString(nameData);
                m_mapNameNamePool[nPoolName] = pool;
            }
            return pool;
        }


        /// <summary>
        /// Picks a random row from 1 to Row in column 1 of the prefix table. It returns an empty
        /// string when the race has no prefix generator.
        /// </summary>
        public string GetRandomPrefixName(string race, g_emNpcSex sex)
        {
            KTabObject pool = GetNpcNameTabObject(race, sex);
            if (pool == null)
                return string.Empty;
            return pool.GetValue<string>(World.RandomRange(1, pool.Row + 1), 1);
        }
        /// <summary>
        /// Same as GetRandomPrefixName but uses the sex-specific suffix table. The empty string
        /// also covers races that lack a suffix file for that sex.
        /// </summary>
        public string GetRandomSuffixName(string race, g_emNpcSex sex)
        {
            KTabObject pool = GetNpcNameTabObject(race, sex, false);
            if (pool == null)
                return string.Empty;
            return pool.GetValue<string>(World.RandomRange(1, pool.Row + 1), 1);
        }
        /// <summary>
        /// Rolls each random mood in list order and returns the first success, so earlier moods
        /// have priority. With chances 0.1 and 0.2, the first mood is returned 10% of the time, the
        /// second 0.9 × 0.2 = 18% of the time, and null the remaining 72%.
        /// </summary>
        public NpcMoodDef GetRandomMood()
        {
            for(int i=0;i< m_lisRandomMoods.Count; ++i)
            {
                if(World.RandomRange(0f,1f) <= m_lisRandomMoods[i].HappenChance)
                {
                    return m_lisRandomMoods[i];
                }
            }
            return null;
        }
        /// <summary>
        /// Looks up any loaded backstory by ID, including ones kept out of the random pools. It
        /// returns null for an unknown ID.
        /// </summary>
        public NpcBackstoryData GetStory(int id)
        {
            NpcBackstoryData data;
            m_mapID2Story.TryGetValue(id, out data);
            return data;
        }
        /// <summary>
        /// Scratch list reused by GetRandomStory, so the method neither allocates nor returns a
        /// shared collection.
        /// </summary>
        List<NpcBackstoryData> datas = new List<NpcBackstoryData>();
        /// <summary>
        /// Picks uniformly among the race and grade pool's stories that fit the sex and, when
        /// gamestart is set, are not marked NotJoinGameStart. A story whose Sex is None fits any
        /// sex. It returns null when the race or grade is missing or nothing passes the filter.
        /// </summary>
        public NpcBackstoryData GetRandomStory(g_emBackstoryGrades grades, g_emNpcSex sex, string race, bool gamestart = false)
        {
            Dictionary<g_emBackstoryGrades, List<NpcBackstoryData>> mapG;
            if (!m_mapBackstories.TryGetValue(race, out mapG))
            {
                return null;
            }
            List<NpcBackstoryData> lis;

            if (!mapG.TryGetValue(grades, out lis) || lis.Count == 0)
            {
                return null;
            }
            datas.Clear();
            foreach(NpcBackstoryData v in lis)
            {
                if ((gamestart && v.NotJoinGameStart) || (v.Sex != g_emNpcSex.None &&  sex != v.Sex))
                    continue;

                datas.Add(v);
            }
            if(datas.Count > 0)
            return datas[World.RandomRange(0, datas.Count)];
            return null;
        }
        /// <summary>
        /// Resolves inheritance lazily. On first access the def is merged with its Parent, which is
        /// itself resolved recursively first, or with BodyDef._Base when no Parent is set. The
        /// _Init flag is then set on the returned object. An unknown name fails the assert.
        /// </summary>
        public BodyDef GetBodyDef(string name)
        {
            GException.G_Assert(m_mapBodyDefs.ContainsKey(name), name);
            BodyDef def = m_mapBodyDefs[name];
            if (!def._Init)
            {
                BodyDef parent = BodyDef._Base;
                if (!string.IsNullOrEmpty(def.Parent))
                {
                    parent = GetBodyDef(def.Parent);
                }
                def = GameUlt.InheritClass<BodyDef>(def, parent);
                def._Init = true;
            }
            return def;
        }
        /// <summary>
        /// Uses the same lazy Parent/_Base merge as GetBodyDef, applied to relation defs.
        /// </summary>
        public NpcRelationDef GetRelationDef(string name)
        {
            GException.G_Assert(m_mapRelationDefs.ContainsKey(name), name);
            NpcRelationDef def = m_mapRelationDefs[name];
            if (!def._Init)
            {
                NpcRelationDef parent = NpcRelationDef._Base;
                if (!string.IsNullOrEmpty(def.Parent))
                {
                    parent = GetRelationDef(def.Parent);
                }
                def = GameUlt.InheritClass<NpcRelationDef>(def, parent);
                def._Init = true;
            }
            return def;
        }
        /// <summary>
        /// Uses the same lazy Parent/_Base merge as GetBodyDef, applied to damage defs.
        /// </summary>
        public NpcDamageDef GetDamageDef(string name)
        {
            GException.G_Assert(m_mapDamageDefs.ContainsKey(name), name);
            NpcDamageDef def = m_mapDamageDefs[name];
            if (!def._Init)
            {
                NpcDamageDef parent = NpcDamageDef._Base;
                if (!string.IsNullOrEmpty(def.Parent))
                {
                    parent = GetDamageDef(def.Parent);
                }
                def = GameUlt.InheritClass<NpcDamageDef>(def, parent);
                def._Init = true;
            }
            return def;
        }
        /// <summary>
        /// Uses the same lazy Parent/_Base merge as GetBodyDef, applied to race defs.
        /// GetNpcNameTabObject and AddNpcTest rely on it.
        /// </summary>
        public RaceDef GetRaceDef(string name)
        {
            GException.G_Assert(m_mapRaceDefs.ContainsKey(name), name);
            RaceDef def = m_mapRaceDefs[name];
            if (!def._Init)
            {
                RaceDef parent = RaceDef._Base;
                if (!string.IsNullOrEmpty(def.Parent))
                {
                    parent = GetRaceDef(def.Parent);
                }
                def = GameUlt.InheritClass<RaceDef>(def, parent);
                def._Init = true;
            }
            return def;
        }
        /// <summary>
        /// Uses the same lazy Parent/_Base merge as GetBodyDef, applied to mood defs.
        /// </summary>
        public NpcMoodDef GetMoodDef(string name)
        {
            GException.G_Assert(m_mapMoodDefs.ContainsKey(name), name);
            NpcMoodDef def = m_mapMoodDefs[name];
            if (!def._Init)
            {
                NpcMoodDef parent = NpcMoodDef._Base;
                if (!string.IsNullOrEmpty(def.Parent))
                {
                    parent = GetMoodDef(def.Parent);
                }
                def = GameUlt.InheritClass<NpcMoodDef>(def, parent);
                def._Init = true;
            }
            return def;
        }
        /// <summary>
        /// Uses the same lazy Parent/_Base merge as GetBodyDef, applied to favour defs.
        /// </summary>
        public NpcFavourDef GetFavourDef(string name)
        {
            GException.G_Assert(m_mapFavourDefs.ContainsKey(name), name);
            NpcFavourDef def = m_mapFavourDefs[name];
            if (!def._Init)
            {
                NpcFavourDef parent = NpcFavourDef._Base;
                if (!string.IsNullOrEmpty(def.Parent))
                {
                    parent = GetFavourDef(def.Parent);
                }
                def = GameUlt.InheritClass<NpcFavourDef>(def, parent);
                def._Init = true;
            }
            return def;
        }
        /// <summary>
        /// Unlike the other Get*Def methods, an unknown name only logs a warning and returns null,
        /// and callers such as TriggerNpcStory check for that null. A missing Parent name therefore
        /// also resolves to null here.
        /// </summary>
        public NpcStoryDef GetNpcStoryDef(string name)
        {
            NpcStoryDef def = null;
            if(!m_mapNpcStoryDefs.TryGetValue(name, out def))
            {
                KLog.Warn("CantFind NpcStory :" + name);
                return def;
            }
            if (!def._Init)
            {
                NpcStoryDef parent = NpcStoryDef._Base;
                if (!string.IsNullOrEmpty(def.Parent))
                {
                    parent = GetNpcStoryDef(def.Parent);
                }
                def = GameUlt.InheritClass<NpcStoryDef>(def, parent);
                def._Init = true;
            }
            return def;
        }

        /// <summary>
        /// Returns the first relation def, in dictionary order, that may auto-generate from npc
        /// toward npc2 and passes a roll against rate. It returns null when none does. Each def
        /// must pass, in order, the age window, the opposite-sex rule, the reincarnation
        /// exclusions, the banned-relation check, the fitting-relation check and the single-count
        /// limit.
        /// </summary>
        public NpcRelationDef RandomRelation(Npc npc, Npc npc2, float rate = 1f)
        {
            foreach (KeyValuePair<string, NpcRelationDef> iter in m_mapRelationDefs)
            {
                NpcRelationDef rDef = GetRelationDef(iter.Key);
                if (rDef.AutoGentrate == 0)
                    continue;
                // npc2 must be at least AgeMin and within npc.Age plus the min and max offsets.
                // For example, with npc aged 20 and offsets -5 to 5, npc2 must be 15 to 25.
                if (npc2.Age < rDef.AgeMin || npc2.Age < npc.Age + rDef.AgeOffsetMin || npc2.Age > npc.Age + rDef.AgeOffsetMax)
                    continue;
                if (rDef.OppositeSex > 0 && npc.Sex == npc2.Sex)
                    continue;
                if (npc.Reaincarnate > 0 && rDef.Name == "Parent")
                    continue;
                if (npc2.Reaincarnate > 0 && rDef.Name == "Child")
                    continue;

                bool has = false;
                // The def is skipped if npc2 already holds any relationship listed in BanRelation,
                // with anyone.
                if (rDef.BanRelation != null)
                {
                    foreach (string pre in rDef.BanRelation)
                    {
                        if (npc2.PropertyMgr.RelationData.m_mapRelationShips.ContainsKey(pre))
                        {
                            has = true;
                            break;
                        }
                    }
                }
                if (has)
                    continue;

                // Collects the relationships the pair already has in either direction into one
                // list.
                List<string> pre2 = npc.PropertyMgr.RelationData.GetRelationShip(npc2);
                List<string> pre3 = npc2.PropertyMgr.RelationData.GetRelationShip(npc);
                if (pre2 == null)
                    pre2 = pre3;
                else if (pre3 != null)
                    pre2.AddRange(pre3);

                // FitRelation applies only when the pair is already related. A single "None" entry
                // forbids the def for related pairs, and otherwise at least one listed
                // relationship must already exist. Unrelated pairs are not limited by FitRelation.
                if (rDef.FitRelation != null && rDef.FitRelation.Count > 0 && pre2 != null && pre2.Count > 0)
                {
                    if (rDef.FitRelation.Count == 1 && rDef.FitRelation[0] == "None")
                    {
                        has = true;
                        continue;
                    }

                    for (int i = 0; i < rDef.FitRelation.Count; ++i)
                    {
                        if (pre2.Contains(rDef.FitRelation[i]))
                        {
                            has = true;
                            break;
                        }
                    }
                    if (!has)
                        continue;
                }


                // Only allows at most one such relation for npc. SexOnly allows at most two, one
                // of each sex. For example, if npc already has one of this relation with a male,
                // another male npc2 is refused.
                if(rDef.SingleType != NpcRelationDef.em_RelationSingleType.Random)
                {
                    List<Npc> npcs = npc.PropertyMgr.RelationData.GetRelationShipNpcs(rDef.Name);
                    if(npcs != null)
                    {
                        if(rDef.SingleType == NpcRelationDef.em_RelationSingleType.Only && npcs.Count > 0)
                        {
                            continue;
                        }
                        if (rDef.SingleType == NpcRelationDef.em_RelationSingleType.SexOnly)
                        {
                            if(npcs.Count == 2)
                            {
                                continue;
                            }else if(npcs.Count == 1 && npcs[0].Sex == npc2.Sex)
                            {
                                continue;
                            }
                        }
                    }
                }


                // rate is the chance of accepting a def that passed every check. A failed roll
                // moves on to the next def rather than ending the search.
                if (World.RandomRange(0f,1f) > rate)
                    continue;
                return rDef;
            }
            return null;
        }
        /// <summary>
        /// NeedUpdateWorkFree is set by CheckWorkFree and consumed by Step.
        /// </summary>
        float HotTol;
        bool NeedUpdateWorkFree;
        /// <summary>
        /// Runs the work check at most once per Step, however many CheckWorkFree requests arrived
        /// since the previous Step.
        /// </summary>
        public override void Step(float dt)
        {
            if (NeedUpdateWorkFree)
            {
                NeedUpdateWorkFree = false;
                DoCheckWorkFree();
            }
        }


      
        /// <summary>
        /// Runs every NPC story def in test mode with effects off. Test mode bypasses the def's
        /// Rate roll and the rank and hot filters, and processes every event instead of one. obj is
        /// the def name plus "-OBJ".
        /// </summary>
        public void TestNpcStory(Npc me, Npc other)
        {
            foreach (KeyValuePair<string, NpcStoryDef> iter in m_mapNpcStoryDefs)
            {
                KLog.Dbg("Begin Test:" + iter.Key);
                TriggerNpcStory(iter.Key, me, other, iter.Key + "-OBJ",true,true);

            }
        }

        /// <summary>
        /// The top-ranked NPC is always hot. NPCs ranked below a quarter of the tracked count are
        /// hot by chance. For example, with 20 tracked and rank 3 (3 &lt; 5), the chance is (1 -
        /// 3/20) × 0.4 = 0.34. Everyone else, including untracked ids with rank 999, is not hot
        /// unless that quarter exceeds 999.
        /// </summary>
        public bool IsHotNpc(int id)
        {
            int rank = GetNpcHotRank(id);
            if (rank == 0)
                return true;
            else if(rank < HotNpc.Count/4)
            {
                return World.RandomRate((1f - (float)rank/HotNpc.Count)*0.4f);
            }
            return false;
        }

        /// <summary>
        /// Picks one event of a story def by weighted chance and applies it to me. Callers may pass
        /// a name with no def, since the lookup returns null and the method then does nothing.
        /// </summary>
        public void TriggerNpcStory(string name, Npc me, Npc other = null, string obj = null, bool noeffect = false, bool test = false)
        {
            // Nothing triggers in teach mode, for NPCs with a nonzero GodCount or in the Demon
            // state, or for races whose type is not Wisdom.
            if (GameMain.Instance.TeachMode)
                return;
            if (me.PropertyMgr.Practice.GodCount > 0 || me.HealthState == g_emNpcHealthState.Demon)
            {
                return;
            }
            if (me.Race.RaceType != g_emNpcRaceType.Wisdom)
                return;
            NpcStoryDef story = GetNpcStoryDef(name);
            if (story == null)
                return;
            // Outside test mode, the def's own Rate decides whether any event fires at all.
            if (!test && !World.RandomRate(story.Rate))
                return;
            if (story.Events == null || story.Events.Count == 0)
                return;
            try
            {
                var isHot = IsHotNpc(me.ID);
                float tol = 0;
                // tol sums the rates of events allowed for me's rank and hot status. Events with
                // Rank None fit any rank, and JustHot events need IsHotNpc to be true.
                foreach (NpcStoryDef.StoryData d in story.Events)
                {
                    if (d.JustHot > 0 && !isHot)
                        continue;
                    if (d.Rank == g_emNpcRank.None || me.Rank == d.Rank)
                    {
                        tol += d.Rate;
                    }
                }
                // Weighted pick by cumulative rate. For allowed rates 1 and 3, tol is 4, and a
                // roll of 2.5 skips the first event (1 < 2.5) and picks the second (4 >= 2.5).
                float v = World.RandomRange(0, tol);
                float val = 0;
                int i = 0;
                foreach (NpcStoryDef.StoryData d in story.Events)
                {
                    if (!test && d.Rank != g_emNpcRank.None && me.Rank != d.Rank)
                        continue;
                    if (!test && d.JustHot > 0 && !isHot)
                        continue;
                    val += d.Rate;
                    if (test||val >= v)
                    {
                        if (!noeffect && me.view != null)
                        {
                            me.view.AddTalk(true);
                        }
                        // Map stories are started only for player NPCs. Test mode calls TestStory
                        // instead of TriggerStorySelection.
                        if (!string.IsNullOrEmpty(d.MapStory) && me.IsPlayerThing)
                        {
                            if (test)
                            {
                                MapStoryMgr.Instance.TestStory(d.MapStory, me, "_InNpcStory");
                            }
                            else
                            {
                                MapStoryMgr.Instance.TriggerStorySelection(d.MapStory, me, "_InNpcStory");
                            }
                        }
                        if (!string.IsNullOrEmpty(d.Story))
                        {
                            string story2 = GMyUBB.inst.ParseStory(d.Story, me, other, obj);
                            // When the story text parses to nothing, the "Normal" story is tried
                            // instead and this call ends. The name check stops "Normal" from
                            // falling back to itself.
                            if (string.IsNullOrEmpty(story2))
                            {
                                if (name != "Normal")
                                    TriggerNpcStory("Normal", me, other, obj, noeffect, test);
                                return;
                            }

                            // The parsed text is stored as a memory tied to other's ID, or to 0
                            // when there is no other NPC.
                            me.AddMemery(story2, other == null ? 0 : other.ID);


                            if (test)
                                KLog.Dbg(i + ":" + story2);

                        }
                        ++i;
                        // Outside test mode only the first picked event runs. In test mode the
                        // loop continues, so every event is exercised and logged with its index.
                        if (!test)
                            break;
                    }

                }
            }
            catch (Exception e)
            {
                KLog.Err(e.ToString());
            }
        }

        /// <summary>
        /// Creates a bare NpcBase thing at cell key and initialises it as a Human. The map argument
        /// is not used in this path.
        /// </summary>
        public Npc AddNpcTest(int key,Map map)
        {
            Npc npc = (Npc)thingmgr.AddEmptyNpcThing("NpcBase");
            npc.SetPostion(key, false, true);

            npc.InitNpc(GetRaceDef("Human"));
            m_lisNpc.Add(npc);
            return npc;
        }

        /// <summary>
        /// Registers npc with ThingMgr at key on map, then sets its camp and runs InitNpcReal, in
        /// that order. The NPC is also recorded in m_lisNpc.
        /// </summary>
        public Npc AddNpc(Npc npc, int key,Map map, g_emFightCamp camp = g_emFightCamp.None)
        {
            thingmgr.AddNpcThing(npc, key, map);

            npc.SetCamp(camp);
            npc.InitNpcReal();
            m_lisNpc.Add(npc);
            return npc;
        }
       

        /// <summary>
        /// npcEvent may be null if Init never ran, hence the check before destroying it.
        /// </summary>
        public override void Destroy()
        {
            if(npcEvent != null)
            {
                npcEvent.Destroy();
            }
            Instance = null;
        }

        /// <summary>
        /// Only flags the request. The check itself runs on the next Step, so repeated calls are
        /// cheap.
        /// </summary>
        public void CheckWorkFree()
        {
            NeedUpdateWorkFree = true;
        }

        /// <summary>
        /// Builds the set of work kinds that at least one eligible worker can do, and posts a
        /// "missing hands" line for each reportable kind outside that set. Eligible means at G,
        /// rank Worker, not a visitor, and able to act. Despite its name, isNot holds the covered
        /// kinds.
        /// </summary>
        void DoCheckWorkFree()
        {
            List<Npc> lis = World.Instance.map.Things.GetPlayerActiveNpcs();
            List<g_emBehaviourWorkKind> isNot = new List<g_emBehaviourWorkKind>();
            for (int i = 0; i < lis.Count; ++i)
            {
                Npc n = lis[i];
                if (!n.AtG || n.Rank != g_emNpcRank.Worker || n.IsVistor)
                    continue;
                if (!n.CanDoAction)
                    continue;
                // Scans every kind from OutFire up to Count, skipping Xiulian and Rest. A kind
                // counts as covered when it is enabled and not banned for this worker.
                for (g_emBehaviourWorkKind j = g_emBehaviourWorkKind.OutFire; j < g_emBehaviourWorkKind.Count; ++j)
                {
                    if(j == g_emBehaviourWorkKind.Xiulian || j == g_emBehaviourWorkKind.Rest)
                    {
                        continue;
                    }
                    if (isNot.Contains(j))
                        continue;
                    if (!n.JobEngine.CheckBehaviourEnable(j) || n.JobEngine.CheckBehaviourBan(j))
                        continue;
                    isNot.Add(j);

                }
            }

            string lackWork = string.Empty;
            // Clean is left out of the report, as are Xiulian and Rest, even though Clean is
            // checked above. If every reported kind is covered, an empty message is set.
            for (g_emBehaviourWorkKind j = g_emBehaviourWorkKind.OutFire; j < g_emBehaviourWorkKind.Count; ++j)
            {
                if (j == g_emBehaviourWorkKind.Xiulian || j == g_emBehaviourWorkKind.Rest|| j == g_emBehaviourWorkKind.Clean)
                {
                    continue;
                }
                if (!isNot.Contains(j))
                {
                    lackWork += string.Format("[{0}]缺少人手\n", GameDefine.GetWorkName(j,false));
                }
            }
            Wnd_GameMain.Instance.SetMainBntMsg((int)Wnd_GameMain.g_emMainMsgKind.Error, lackWork);


        }
    }
}
