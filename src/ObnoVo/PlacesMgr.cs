/*
 * Loads place definitions from XML and keeps each place's runtime state, such as its school,
 * whether it is unlocked, any forecast event and how often it was reached. It also drives NPC
 * exploration trips. AddNpcMapExplore queues a trip, and Step advances it each frame through three
 * stages: flying out, exploring for 120 time units, then flying back. Reaching a place can unlock
 * its children, and stories fire on the way and at the place. Definitions are resolved lazily
 * through GetPlaceDef. Runtime state goes out through Save and comes back through Load, which also
 * rebuilds the school cache that RandomPlaceSchool reads.
 */
using System;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using ObnoVo.SaveLoad;
using System.Linq;
using Newtonsoft.Json;

namespace ObnoVo
{
    public class PlacesMgr : IManagerModule
    {
        /// <summary>
        /// Set by Init and cleared by Destroy, so it is only usable between those calls.
        /// </summary>
        public static PlacesMgr Instance;
        /// <summary>
        /// Static definitions keyed by place name, filled only by Init. Places below uses the same
        /// keys for runtime state, and a name can appear here before it has an entry there.
        /// </summary>
        Dictionary<string, PlaceDef> m_mapPlaces = new Dictionary<string, PlaceDef>();
        #region 数据

        /// <summary>
        /// Per-place save state. The short JSON property names keep the serialized keys compact.
        /// </summary>
        public class PlaceData
        {
            [JsonProperty("S")]
            public int School;
            [JsonProperty("U")]
            public bool UnLock;
            [JsonProperty("F")]
            public g_emExploreKind Forecast;
            [JsonProperty("A")]
            public bool Arrived;//探索过
            [JsonProperty("AC")]
            public int ArrivedCount;
        };
        #endregion
        #region 数据
        /// <summary>
        /// Runtime state per place name. Entries are created by AddPlaceData, either in bulk by
        /// MakeRandomPlaces or lazily by UnLockPlace.
        /// </summary>
        public Dictionary<string, PlaceData> Places = new Dictionary<string, PlaceData>();
        /// <summary>
        /// One ongoing trip of an NPC. StageP counts time spent in the current Stage and is reset
        /// on each stage change; NeedTime is the one-way flight time.
        /// </summary>
        public class MapExploreData
        {
            public int NpcID;
            public string Place;
            public int Stage;//0:飞行 1.探索 2.飞回
            public float NeedTime;
            public float StageP;
            public float Story;//可以为随机事件计时提供一点初始随机
        };
        public List<MapExploreData> MapExplors = new List<MapExploreData>();
        #endregion

        #region 功能
        /// <summary>
        /// Clears all runtime state and reloads every *.xml under Settings/World/Places, including
        /// subfolders. Empty files are skipped. A file that fails to parse is logged and skipped. A
        /// duplicate name makes Dictionary.Add throw, so entries of that file before the duplicate
        /// stay and the rest are dropped.
        /// </summary>
        public override void Init()
        {
            KLog.Log(KLogLevel.Init, "Load PlaceDef");
            Instance = this;

            m_mapPlaces.Clear();
            Places.Clear(); 
            MapExplors.Clear();
            SchoolCache.Clear();

            string[] files = Directory.GetFiles(GFileUtil.LocateFile("Settings/World/Places"), "*.xml", SearchOption.AllDirectories);
            for (int i = 0; i < files.Length; i++)
            {
                string txt = GFileUtil.ReadTXT(files[i].Replace("\\", "/"), true);
                if (txt.Length == 0) continue;
                try
                {
                    XmlSerializer _xmldes = new XmlSerializer(typeof(PlaceDefs));
                    PlaceDefs _templet = (PlaceDefs)_xmldes.Deserialize(new StringReader(txt));
                    foreach (PlaceDef def in _templet.Places)
                    {
                        m_mapPlaces.Add(def.Name, def);
                    }
                }
                catch (Exception err)
                {
                    KLog.Err(files[i] + "\n" + err.ToString());
                }
            }
            
            KLog.Log(KLogLevel.Init, "Load PlaceDef Count:" + m_mapPlaces.Count);
        }
        /// <summary>
        /// Picks a random place name where t selects the filter: 0 any place, 1 unlocked only, 2
        /// locked only. It advances the enumerator to a random start, then walks at most
        /// Places.Count entries, wrapping back to the first entry when the end is reached. It
        /// returns null when no entry matches within that walk.
        /// </summary>
        public string RandomPlaceUnOrLock(int t)
        {
            Dictionary<string, PlaceData>.Enumerator itor = Places.GetEnumerator();
            int c = World.RandomRange(1, Places.Count + 1);

            for (int i = 0; i < c; i++)
                itor.MoveNext();

            for (int i = 0; i < Places.Count; i++)
            {
                KeyValuePair<string, PlaceData> pair = itor.Current;
                PlaceData data = pair.Value;
                if (t == 0)
                    return pair.Key;
                else
                if (t == 1 && data.UnLock == true)
                    return pair.Key;
                else
                if (t == 2 && data.UnLock == false)
                    return pair.Key;

                if (itor.MoveNext() == false)
                {
                    itor = Places.GetEnumerator();
                    itor.MoveNext();
                }
            }

            return null;
        }

        /// <summary>
        /// Creates fresh runtime data for every defined place, overwriting existing entries.
        /// Definitions without a Location get none.
        /// </summary>
        public void MakeRandomPlaces()
        {
            foreach (KeyValuePair<string, PlaceDef> pair in m_mapPlaces)
            {
                AddPlaceData(GetPlaceDef(pair.Key));
            }
        }

        /// <summary>
        /// The first pass unlocks the places marked as initially unlocked, together with their
        /// children, so those are unlocked and announced first. The second pass then unlocks
        /// everything else. UnLockPlace returns early for places already unlocked, so each place is
        /// counted once.
        /// </summary>
        public void UnlockAll()
        {
            foreach (KeyValuePair<string, PlaceDef> pair in m_mapPlaces)
            {
                if (pair.Value.UnLocked > 0) {
                    UnLockPlace(pair.Key);
                    if (pair.Value.Children != null) {
                        foreach (string child in pair.Value.Children) {
                            UnLockPlace(child);
                        }
                    }
                }
            }
            foreach (KeyValuePair<string, PlaceDef> pair in m_mapPlaces)
            {
                UnLockPlace(pair.Key);
            }
        }

        /// <summary>
        /// Returns true when the place has no children. It calls GetPlaceData on each child and
        /// reads its UnLock flag, so each child needs existing runtime data.
        /// </summary>
        public bool CheckChildAllUnlock(string name)
        {
            var def = GetPlaceDef(name);
            if (def.Children == null || def.Children.Count == 0)
            {
                return true;
            }           
            foreach (var map in def.Children)
            {
                var data = GetPlaceData(map);
                if (data.UnLock == false)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// When level is negative, returns the entry at a random offset. Otherwise it walks round
        /// the dictionary from that offset, as RandomPlaceUnOrLock does, looking for a definition
        /// whose Level equals level. It returns null if none is found.
        /// </summary>
        public string RandomPlace(int level = -1)
        {
            Dictionary<string, PlaceData>.Enumerator itor = Places.GetEnumerator();
            int c = World.RandomRange(1, Places.Count);

            for (int i = 0; i < c; i++)
                itor.MoveNext();

            if (level < 0)
                return itor.Current.Key;

            for (int i = 0; i < Places.Count; i++)
            {
                KeyValuePair<string, PlaceData> pair = itor.Current;
                PlaceDef def = GetPlaceDef(pair.Key);
                if (def.Level == level)
                    return pair.Key;

                if (itor.MoveNext() == false)
                {
                    itor = Places.GetEnumerator();
                    itor.MoveNext();
                }
            }


            return null;
        }

        /// <summary>
        /// Chooses one event tag uniformly from the definition, ignoring Rate, and stores it as the
        /// forecast only for unlocked places. TriggerStory then uses that forecast instead of a
        /// weighted roll, and clears it once a story is found.
        /// </summary>
        public g_emExploreKind RandomPlaceForecast(string place)
        {
            PlaceData data = Places[place];
            PlaceDef def = GetPlaceDef(place);
            if (def.Events == null) {
                return g_emExploreKind.None;
            }
            PlaceDef.PlaceEventTag tag = def.Events[World.RandomRange(0, def.Events.Count)];
            if (data.UnLock) {
                data.Forecast = tag.Name;
            }
            return tag.Name;
        }

        /// <summary>
        /// Collects cached schools whose rank lies in [rankmin, rankmax] and picks one at random.
        /// It returns 0 when none qualify, for example when the cache is empty.
        /// </summary>
        public int RandomPlaceSchool(int rankmin = -4, int rankmax = 4)
        {
            List<int> schools = new List<int>();
            for (int i = 0; i < SchoolCache.Count; i++)
            {
                int sch = SchoolCache[i];
                SchoolData data = SchoolGlobleMgr.Instance.GetSchoolData(sch);
                if ((int)data.Rank >= rankmin && (int)data.Rank <= rankmax)
                {
                    schools.Add(data.ID);
                }
            }

            if (schools.Count > 0)
            {
                return schools[World.RandomRange(0, schools.Count)];
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Returns null and stores nothing when the definition has no Location. A School of 0 in
        /// the definition means a random school is assigned. Only positive school IDs enter
        /// SchoolCache, once each.
        /// </summary>
        public PlaceData AddPlaceData(PlaceDef def)
        {
            if (def.Location == null)
                return null;

            PlaceData data = new PlaceData();
            Places[def.Name] = data;

            data.School = def.School;

            if (data.School == 0)
            {
                data.School = SchoolGlobleMgr.Instance.RandomSchool();

            }

            if (data.School > 0 && SchoolCache.Contains(data.School) == false)
            {
                SchoolCache.Add(data.School);
            }
            data.UnLock = def.UnLocked > 0;
            return data;
        }


        /// <summary>
        /// Empty names and names without runtime data count as not locked. Callers that look for
        /// locked places therefore only ever get places that already have data.
        /// </summary>
        public bool IsLocked(string name)
        {
            if (string.IsNullOrEmpty(name))
                return false;

            if (Places.ContainsKey(name) == false)
            {
                return false;
            }

            PlaceData data = GetPlaceData(name);
            if (data == null)
                return false;

            return !data.UnLock;
        }



        /// <summary>
        /// Returns the first place owned by the school in dictionary order, or null for
        /// non-positive IDs or no match.
        /// </summary>
        public string GetSchoolPlace(int school)
        {
            if (school <= 0)
                return null;

            foreach(KeyValuePair<string, PlaceData> pair in Places)
            {
                if (pair.Value.School == school)
                    return pair.Key;
            }
            return null;
        }
        /// <summary>
        /// Despite its name, it returns a random child that is still locked, that is, a candidate
        /// for unlocking. It returns null when all known children are unlocked.
        /// </summary>
        public string GetRandomUnLockPlace(string name)
        {
            List<string> List = new List<string>();
            PlaceDef def = GetPlaceDef(name);

            foreach (string place in def.Children)
            {
                if (IsLocked(place))
                {
                    List.Add(place);
                }
            }
            if (List.Count > 0)
            {
                return List[World.RandomRange(0, List.Count)];
            }
            return null;
        }
        /// <summary>
        /// Unknown names return null. A defined name without data gets its data created first.
        /// Already-unlocked places return null, so the side effects below happen only on the first
        /// unlock: the found-place stat, the school relation, the optional message and the
        /// PlaceUpdate event.
        /// </summary>
        public PlaceData UnLockPlace(string name, int school = 0, bool msg = false)
        {
            if (string.IsNullOrEmpty(name))
                return null;

            if (Places.ContainsKey(name) == false)
            {
                if (m_mapPlaces.ContainsKey(name))
                {
                    AddPlaceData(GetPlaceDef(name));
                }
                else
                {
                    return null;
                }
            }

            PlaceData data = GetPlaceData(name);
            if (data == null || data.UnLock == true)
                return null;

            SchoolMgr.Instance.AddSchoolData(g_emSchoolData.FoundPlace, 1);
            if (data.School > 0)
                SchoolMgr.Instance.AddSchoolRelation(data.School, 0);

            data.UnLock = true;

            if (msg) {
                PlaceDef def = GetPlaceDef(name);
                Wnd_Message.Show(string.Format("一个新的地点被发现：{0}", def.DisplayName), 1);
            }

            EventMgr.Instance.EventTrigger(g_emEvent.PlaceUpdate);
            return data;
        }

        public PlaceData GetPlaceData(string name)
        {
            PlacesMgr.PlaceData outdata = null;
            Places.TryGetValue(name, out outdata);
            return outdata;
        }

        /// <summary>
        /// Throws through the assert for unknown names. On first use it merges the definition with
        /// its Parent, resolved recursively through this same method, or with _Base when no parent
        /// is set, and then marks the result as initialised.
        /// </summary>
        public PlaceDef GetPlaceDef(string name)
        {
            GException.G_Assert(m_mapPlaces.ContainsKey(name), name);
            PlaceDef def = m_mapPlaces[name];
            if (!def._Init)
            {
                PlaceDef parent = PlaceDef._Base;
                if (!string.IsNullOrEmpty(def.Parent))
                    parent = GetPlaceDef(def.Parent);
                def = GameUlt.InheritClass<PlaceDef>(def, parent);
                def._Init = true;
            }
            return def;
        }

        public float GetLingCost(string place)
        {
            return 0f;
        }

        /// <summary>
        /// Straight-line distance between the place's map Location and World.Instance.OurPlace. It
        /// needs a non-null Location.
        /// </summary>
        public float GetDistance(string place)
        {
            PlaceDef def = GetPlaceDef(place);
            float dis = Vector2.Distance(new Vector2(def.Location.X, def.Location.Y), World.Instance.OurPlace);
            return dis;
        }

        /// <summary>
        /// One-way flight time equals three times the distance divided by the effective speed. For
        /// example, a distance of 10, WorldMapFlySpeed 2, an add-percent of 0.5 and a driver bonus
        /// of 0 give 30 / (2 × 1.5 × 1) = 10.
        /// </summary>
        public float GetCoat(Npc npc, string place)
        {
            float len = GetDistance(place) * 3f;
            return len / (npc.GetProperty("WorldMapFlySpeed") * (1f + npc.GetProperty("WorldMapFlySpeedAddP")) * (1f + GameEventMgr.Instance.GetCurDriver().MapExploringAddp));
        }

        /// <summary>
        /// Queues a trip starting at stage 0. The first on-the-way story fires after 600 to 4800
        /// time units. Ling cost, achievement, school stat and tracking are all applied at
        /// departure.
        /// </summary>
        public void AddNpcMapExplore(Npc npc, string place)
        {
            MapExploreData data = new MapExploreData() { NpcID = npc.ID, Place = place };
            data.Story = World.RandomRange(1f, 8f) * 600f;
            data.NeedTime = GetCoat(npc, place);

            MapExplors.Add(data);

            float costLing = GetLingCost(place);
            npc.AddLing(-costLing);

            GameWatch.Instance.Achievement.AddCount(g_emAchievementCountKind.Explore_Count, 1);
            SchoolMgr.Instance.AddSchoolData(g_emSchoolData.Explore, 1);
            GameWatch.Instance.BuryingPoint(BuryingPointType.Explore, 1);
        }

        /// <summary>
        /// Unlocks a share of the children proportional to ArrivedCount / ExploreNum. Children that
        /// are already unlocked count toward that share. For example, ArrivedCount 2, ExploreNum 4
        /// and 3 children give floor(0.5 × 3) = 1; if one child is already unlocked, the count
        /// drops to 0 and nothing happens, otherwise one "sys_openplace" story fires. Ratios above
        /// 3 return early.
        /// </summary>
        public void TryUnlock(PlaceData data, PlaceDef def, int npcid)
        {
            if (def.Children == null || def.Children.Count == 0 || def.ExploreNum <= 0)
                return;
            float p = data.ArrivedCount * 1f / def.ExploreNum;
            if (p > 3f)
                return;
            int count = Mathf.FloorToInt(p * def.Children.Count);

            count = Mathf.Clamp(count, 0, def.Children.Count);

            if (count == 0)
                return;

            foreach (string name in def.Children)
            {
                if (IsLocked(name) == false)
                {
                    count--;
                    if (count <= 0)
                        return;
                }
            }
            if (count > 0)
            {
                for (int i = 0; i < count; i++)
                    MapStoryMgr.Instance.TriggerStorySelection("sys_openplace", ThingMgr.Instance.FindThingByID(npcid) as Npc, def.Name);
                GameWatch.Instance.Achievement.AddCount(g_emAchievementCountKind.FindPlace_Count, count);
            }
        }
        /// <summary>
        /// Trips finished this frame. They are removed after the loop, because removing from
        /// MapExplors inside its foreach would throw.
        /// </summary>
        List<MapExploreData> lisremove = new List<MapExploreData>();
        /// <summary>
        /// Does nothing while the world is loading. Job progress spans the whole trip over
        /// NeedTime*2+120. With NeedTime 60 the total is 240, so 30 units into exploring the
        /// progress is (30+60)/240 = 0.375.
        /// </summary>
        public override void Step(float dt)
        {
            if (WorldMgr.Instance.IsLoading) return;
            lisremove.Clear();
            foreach (MapExploreData data in MapExplors)
            {
                data.StageP += dt;
                Npc npc = ThingMgr.Instance.FindThingByID(data.NpcID) as Npc;
                switch (data.Stage)
                {
                    case 0:
                        ChekStoryOnTheWay(data, dt);
                        npc.JobEngine.CurJob.GetCurToil().SetProgress(data.StageP / (data.NeedTime*2 + 120));
                        if (data.StageP >= data.NeedTime)
                        {
                            data.Stage = 1;
                            data.StageP = 0;

                            PlaceData placedata = GetPlaceData(data.Place);
                            // On the first arrival, TryUnlock still sees the count raised by
                            // ExperienceFindSpeedAddV. The count is then set to 1, and a
                            // "sys_openplacelink" story fires if any linked place is still locked.
                            bool frist = placedata.ArrivedCount == 0;
                            placedata.ArrivedCount += (int)(1 + npc.GetProperty("ExperienceFindSpeedAddV"));

                            PlaceDef def = GetPlaceDef(data.Place);
                            TryUnlock(placedata, def, data.NpcID);
                            if (frist)
                            {
                                placedata.ArrivedCount = 1;
                                if (def.Links != null && def.Links.Count > 0 )
                                {
                                    bool hidlink = false;
                                    foreach (string link in def.Links)
                                    {
                                        if (IsLocked(link))
                                        {
                                            hidlink = true;
                                            break;
                                        }
                                    }
                                    if (hidlink)
                                    {
                                        Npc excnpc = ThingMgr.Instance.FindThingByID(data.NpcID) as Npc;
                                        MapStoryMgr.Instance.TriggerStorySelection("sys_openplacelink", excnpc, data.Place);
                                    }
                                }
                            }
                        }
                        break;
                    case 1:
                        npc.JobEngine.CurJob.GetCurToil().SetProgress((data.StageP + data.NeedTime)/(data.NeedTime * 2 + 120));
                        if (data.StageP >= 120)
                        {
                            TriggerStory(data.Place, data.NpcID);
                            data.StageP = 0;
                            data.Stage = 2;
                        }
                        break;
                    case 2:
                        npc.JobEngine.CurJob.GetCurToil().SetProgress((data.StageP + data.NeedTime+120)/ (data.NeedTime * 2 + 120));
                        ChekStoryOnTheWay(data, dt);
                        if (data.StageP >= data.NeedTime)
                        {
                            LeaveNpcMapExplore(data);
                            lisremove.Add(data);
                        }
                        break;
                }

                // A disciple's StoryBroken timer only ticks while that disciple is on a trip. It
                // fires its neck story once, when the timer crosses zero.
                if (npc.Rank == g_emNpcRank.Disciple && npc.PropertyMgr.Practice.StoryBroken > 0)
                {
                    npc.PropertyMgr.Practice.StoryBroken -= dt;
                    //触发
                    if (npc.PropertyMgr.Practice.StoryBroken <= 0)
                    {
                        MapStoryMgr.Instance.TriggerStorySelection(npc.PropertyMgr.Practice.CurNeck.Story, npc);
                    }
                }
            }
            foreach(var data in lisremove)
            {
                MapExplors.Remove(data);
            }
        }


        /// <summary>
        /// Runs only during the flight stages. It fires a story of the "_OnTheWay" place and rearms
        /// the timer to between 3000 and 6000 units. A Story value of zero or less never fires.
        /// </summary>
        private void ChekStoryOnTheWay(MapExploreData data, float dt)
        {
            if (data.Story > 0)
            {
                data.Story -= dt;
                if (data.Story <= 0)
                {
                    data.Story = World.RandomRange(5f, 10f) * 600f;
                    TriggerStory("_OnTheWay", data.NpcID);
                }
            }
        }

        private void TriggerStory(string placename, int npcid, bool nosecret = false)
        {
            Npc exNpc = ThingMgr.Instance.FindThingByID(npcid) as Npc;
            PlaceDef def = GetPlaceDef(placename);

            SecretData secret = MapStoryMgr.Instance.GetSecretByPlace(placename);

            string story = string.Empty;
            bool issecret = false;
            if (!nosecret && secret != null)
            {
                SecretDef secretDef = MapStoryMgr.Instance.GetSecretDef(secret.ID);
                story = secretDef.Story;
                issecret = true;
            }
            else
            {
                PlaceData placeData = GetPlaceData(placename);
                g_emExploreKind kind = g_emExploreKind.None;
                if (placeData != null && placeData.Forecast != g_emExploreKind.None) {
                    kind = placeData.Forecast;
                } else {
                    kind = RandomPlaceEvent(def);
                }   
                if (kind == g_emExploreKind.None)
                    return;
            
                story = MapStoryMgr.Instance.RandomStory(kind);
                if (placeData != null && !string.IsNullOrEmpty(story)) {
                    placeData.Forecast = g_emExploreKind.None;
                }
            }
            

            if (!string.IsNullOrEmpty(story))
            {
                MapStoryMgr.Instance.TriggerStorySelection(story, exNpc, placename, secret, (jump) => 
                {
                    //主动跳过事件
                    if (jump)
                    {
                        return;
                    }
                    //触发当地的秘闻
                    if (issecret)
                    {
                        TriggerStory(placename, npcid, true);
                    }
                });
            }
        }


        /// <summary>
        /// Weighted pick by Rate. With rates 1 and 3 the total is 4; a roll of 2.5 passes 1, then
        /// reaches 4, so the second tag is returned.
        /// </summary>
        private g_emExploreKind RandomPlaceEvent(PlaceDef place)
        {
            if (place.Events == null || place.Events.Count == 0)
            {
                return g_emExploreKind.None;
            }
            float allp = 0;
            foreach (PlaceDef.PlaceEventTag tag in place.Events)
            {
                allp += tag.Rate;
            }

            float p = World.RandomRange(0, allp);
            float sp = 0;
            
            foreach (PlaceDef.PlaceEventTag tag in place.Events)
            {
                sp += tag.Rate;
                if (sp >= p)
                {
                    return tag.Name;
                }
            }
            return g_emExploreKind.None;
        }

        /// <summary>
        /// Called when the return flight completes, just before the trip is queued for removal.
        /// </summary>
        private void LeaveNpcMapExplore(MapExploreData data)
        {
            Npc npc = ThingMgr.Instance.FindThingByID(data.NpcID) as Npc;
            npc.LeaveMapExplore();
        }




        /// <summary>
        /// Turns the trip around. Mid-flight, the NPC flies back as long as it has already flown:
        /// with NeedTime 60 and StageP 20, StageP becomes 40, leaving 20. During exploration the
        /// full return flight is needed. A trip already flying back is unchanged.
        /// </summary>
        public void CallBackNpc(MapExploreData data)
        {
            if (data.Stage == 0)
            {
                data.Stage = 2;
                data.StageP = data.NeedTime - data.StageP;
            }
            else if (data.Stage == 1)
            {
                data.Stage = 2;
                data.StageP = 0;
            }
        }
        #endregion



        #region 存讀檔
        /// <summary>
        /// Stores references to the live collections rather than building separate ones.
        /// </summary>
        public override void Save(ObnoVo.SaveLoad.SL_GAME data)
        {
            data.Place = new SL_PlACE();
            data.Place.Founded = Places;
            data.Place.MapExplors = MapExplors;
        }
        /// <summary>
        /// Replaces the runtime collections with the loaded ones and adds their schools to
        /// SchoolCache. Definitions still come from Init.
        /// </summary>
        public override IEnumerator Load(ObnoVo.SaveLoad.SL_GAME data)
        {
            Places = data.Place.Founded;
            MapExplors = data.Place.MapExplors;

            foreach(KeyValuePair<string, PlaceData> pair in Places)
            {
                PlaceData placedata = pair.Value;

                if (placedata.School > 0 && SchoolCache.Contains(placedata.School) == false)
                {
                    SchoolCache.Add(placedata.School);
                }
            }

            yield break;
        }
        #endregion
        #region 释放
        /// <summary>
        /// Distinct positive school IDs assigned to places. It is cleared by Init and filled by
        /// AddPlaceData and Load.
        /// </summary>
        private List<int> SchoolCache = new List<int>();
        public override void Destroy()
        {
            Instance = null;
        }
        #endregion
    };
}
