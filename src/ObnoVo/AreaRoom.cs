/*
 * A room area keeps the things, wall pieces, doors and owners that belong to its grids, and
 * derives temperature, beauty, impression, layout and fengshui from them. UpdateRoom rebuilds
 * these lists by entering every thing on the room's grids and collecting room-forming buildings
 * and plants on the grids just outside. After that, the grid and thing enter/leave hooks keep the
 * lists current. A change never recomputes at once: UpdateData only sets UpdateDataFlag, and the
 * next Step runs DoUpdateData. DoUpdateData also asks neighbouring rooms across doors to
 * recompute, and a change of fengshui rank is pushed to owners and to the school manager.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using System.Linq;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class AreaRoom : AreaBase
    {

        /// <summary>
        /// Every thing that has entered through one of the room's grids, each held once.
        /// </summary>
        public List<Thing> m_lisThingsInRoom = new List<Thing>();
        /// <summary>
        /// Boundary pieces that UpdateRoom finds on grids next to the room but outside it:
        /// room-forming buildings, including doors, and room-forming plants.
        /// </summary>
        public List<Thing> m_lisWalls = new List<Thing>();

        /// <summary>
        /// The subset of walls whose building def marks them as a door. An empty list makes
        /// IsConnected false and makes GetNearestEnterSpace return 0.
        /// </summary>
        public List<Thing> m_lisDoors = new List<Thing>();

        /// <summary>
        /// NPCs who own a sleeping building inside the room. AddOwner keeps nulls and duplicates
        /// out.
        /// </summary>
        public List<Npc> m_lisOwner = new List<Npc>();

        public bool IsConnected
        {
            get { return m_lisDoors.Count > 0; }
        }
        /// <summary>
        /// Base temperature that Step eases toward the map's global temperature. A value of exactly
        /// 0 counts as not yet set, and the next Step snaps it straight to the global value.
        /// </summary>
        private float m_fTemperature;
        /// <summary>
        /// Heat from things and walls in the room. It is eased separately from the base
        /// temperature, at twice the rate.
        /// </summary>
        private float m_fTemperatureOffset;
        /// <summary>
        /// DoUpdateData recomputes this from each wall's stuff heat, divided by the room's grid
        /// count.
        /// </summary>
        private float m_fTemperatureWall; //墙温*墙数量

        /// <summary>
        /// Pending-recompute request read by Step. 0 means nothing to do, 1 is a local change that
        /// also pokes neighbouring rooms, and 2 is a request from a neighbour that pokes no
        /// further. It starts at 1, so the first Step computes all values.
        /// </summary>
        private int UpdateDataFlag = 1;
        /// <summary>
        /// Set by UpdateRoom when any wall piece is a room-forming plant; DoUpdateData then adds
        /// one point of fengshui value.
        /// </summary>
        private bool m_bWallHasMine;

        /// <summary>
        /// The result is clamped so it never reports below -273, however negative the offset is.
        /// </summary>
        public float Temperature
        {
            // 墙 + 温度偏移值
            get { return Mathf.Max(-273,m_fTemperature + m_fTemperatureOffset); }
        }

        /// <summary>
        /// Floor grids plus wall pieces; DoUpdateData divides total beauty by this.
        /// </summary>
        public int RoomSize { get;private set; }

        /// <summary>
        /// True when more than one door leads out to a non-room or Normal-rank side. DoUpdateData
        /// also subtracts three points in that case.
        /// </summary>
        public bool FengshuiOut { get;private set; }

        public float ImpressionValue { get; private set; }
        public float LayoutValue { get; private set; }

        public float BeautyValue { get; private set; }

        /// <summary>
        /// Bit flags. AddRoomKind ORs in the room kind of each finished building, so one room can
        /// carry several kinds at once.
        /// </summary>
        public g_emRoomKind RoomKind {
            get;private set;
        }
        public float FengshuiValue { get; private set; }

        /// <summary>
        /// The rank is derived from FengshuiValue on every read, so it changes as soon as the value
        /// does.
        /// </summary>
        public g_emFengshuiRank FengShui { get { return GameDefine.GetRoomFengshui(FengshuiValue); }}


        /// <summary>
        /// The door match for each room kind from the last recompute: 2 means a door faces the
        /// kind's wanted direction, 1 is neutral, and 0 means opposite. It is emptied when the door
        /// layout fails.
        /// </summary>
        public Dictionary<g_emRoomKind, int> RoomFengshuiRs = new Dictionary<g_emRoomKind, int>();

        /// <summary>
        /// Marks the area for updating, gives it a default name when it has none, and turns on its
        /// HUD and a mini help entry.
        /// </summary>
        protected override void OnInit(AreaTypeDef def)
        {
            NeedUpdate = true;
            if (string.IsNullOrEmpty(Name))
            {
                Name = "房间";
            }
            HasHUD = true;
            UILogicMgr.Instance.ShowMiniHelp(19, true);
        }

        public AreaRoom() : base(null) { }

        /// <summary>
        /// Searches only the things listed in this room. All other filters pass straight through to
        /// the map's building search, with a fixed 0 after tag.
        /// </summary>
        public BuildingThing FindBuilding(Npc npc, int r, string tag,bool needworkspace = false,bool issort = false,
            int tagmin = 0,int tagmax = 9999, Func<BuildingThing, bool> con = null, string thingname = null)
        {
            return map.Things.FindBuilding(m_lisThingsInRoom, npc, r, tag,0, needworkspace, issort, tagmin, tagmax, con, thingname);
        }

        protected override void OnBuildingEnter(int key, BuildingThing thing)
        {

        }
        protected override void OnBuildingLeave(int key, BuildingThing thing)
        {

        }


        /// <summary>
        /// For each door, takes a walkable grid within 3 that lies in no room, and keeps the
        /// candidate with the smallest squared distance to okey. For example, candidates at squared
        /// distances 9 and 4 return the one at 4. The result is 0 when there is no door or no
        /// candidate.
        /// </summary>
        public int GetNearestEnterSpace(int okey)
        {
            if (m_lisDoors == null || m_lisDoors.Count == 0)
                return 0;

            int nearest_d = int.MaxValue;
            int nearest_m = 0;
            foreach (var item in m_lisDoors)
            {
                int enterspace = item.map.GetWalkableAround(item.Key, 3, true, 0, node =>
                {
                    return AreaMgr.Instance.CheckArea(node, "Room") == null;
                });
                if (enterspace > 0)
                {
                    int d = GridMgr.Inst.sqrDistance(okey, enterspace);
                    if (d < nearest_d)
                    {
                        nearest_m = enterspace;
                        nearest_d = d;
                    }
                }
            }
            return nearest_m;
        }

        /// <summary>
        /// While the world is loading, only the list changes and the NPC's fengshui modifier is
        /// left alone.
        /// </summary>
        public void AddOwner(Npc npc)
        {
            if (npc == null || m_lisOwner.Contains(npc)) return;
            m_lisOwner.Add(npc);
            if (!WorldMgr.Instance.IsLoading)
            {
                UpdateFengshuiModifier(npc);
            }
        }

        /// <summary>
        /// The NPC loses every room fengshui modifier here, even if it was not in the owner list.
        /// </summary>
        public void RemoveOwner(Npc npc)
        {
            m_lisOwner.Remove(npc);
            UpdateFengshuiModifier(npc, true);
        }

        /// <summary>
        /// When any wall piece leaves, all walls are unregistered and every grid is removed, so the
        /// room is dissolved rather than patched.
        /// </summary>
        public void OnWallLeave(Thing t)
        {
            if (m_lisWalls.Contains(t))
            {
                AreaMgr.Instance.RegiestWall(this, m_lisWalls, true);
                // 直接清除
                RemoveAllGrid();
            }
        }

        /// <summary>
        /// Every thing and valid NPC on the grid leaves before the life area and shadow go, so
        /// owners, membership and building views are undone first.
        /// </summary>
        protected override void OnRemoveGird(int key)
        {
            var things = map.Things.GetThingsAtGrid(key);
            if(things != null)
            {
                for(int i=0; i<things.Count; i++)
                {
                    ThingLeave(key, things[i]);
                }
            }
            foreach (var item in map.Things.m_lisNpcs)
            {
                if (item.IsValid && item.Key == key)
                {
                    ThingLeave(key, item);
                }
            }
            map.RemoveLifeArea(key, true);
            MapRender.Instance.Shadow.RemoveGridShadow(key, ID);
        }

        /// <summary>
        /// Grids are re-entered and UpdateRoom rebuilds walls and doors, because these lists carry
        /// no JsonProperty and so are not restored from the save under OptIn serialisation.
        /// </summary>
        protected override void OnAfterLoad()
        {
            foreach (int key in m_lisGrids)
            {
                OnAddGird(key);
            }
            UpdateRoom();
        }
        protected override void OnAfterLoad2() {
            base.OnAfterLoad2();

            UpdateData();    // 迁移完建筑添加后,再更新园艺值。
        }
        

        /// <summary>
        /// Mirror of OnRemoveGird: things and valid NPCs standing on the new grid enter, then the
        /// life area and shadow are added.
        /// </summary>
        protected override void OnAddGird(int key)
        {
            var things = map.Things.GetThingsAtGrid(key);
            if (things != null)
            {
                for (int i = 0; i < things.Count; i++)
                {
                    ThingEnter(key, things[i]);
                }
            }
            foreach (var item in map.Things.m_lisNpcs)
            {
                if (item.IsValid && item.Key == key)
                {
                    ThingEnter(key, item);
                }
            }

            map.AddLifeArea(key, true);
            MapRender.Instance.Shadow.AddGridShadow(key, ID, 1f, 2f);
        }

        /// <summary>
        /// A sleeping building adds its owners on every entry. The room list, view hook and
        /// recompute request happen only the first time the thing is seen.
        /// </summary>
        protected override void OnThingEnter(int key, Thing thing)
        {
            if (thing.def.Type == g_emThingType.Building && thing.TagData.CheckTag("Sleep") > 0)
            {
                foreach (var owner in ((BuildingThing)thing).Owners)
                {
                    AddOwner(owner);
                }
            }

            thing.EnterRoom(this);

            // A duplicate stops here, after it has already been told about the room.
            if (m_lisThingsInRoom.Contains(thing)) return;
            m_lisThingsInRoom.Add(thing);
            if (thing.ThingType == g_emThingType.Building)
            {
                BuildingThing building = (BuildingThing)thing;
                // A building below OnBuilded stays listed but skips the view hook and the
                // recompute. OnBuildingFinished requests the recompute later.
                if (building.BuildingState < g_emBuildingState.OnBuilded)
                    return;
                if (building.View != null)
                {
                    building.View.EnterRoom();
                }
            }
            UpdateData();
        }

        /// <summary>
        /// Only records the request, so any number of calls within one tick cause a single
        /// recompute in Step. A later call overwrites the flag, so a neighbour's 2 can replace a
        /// pending 1.
        /// </summary>
        public void UpdateData(int flag = 1)
        {
            UpdateDataFlag = flag;
        }

        public void OnBuildingFinished(int key, BuildingThing building)
        {
            UpdateData();
        }

        /// <summary>
        /// Unlike entering, leaving always drops the thing from the list. It then requests a
        /// recompute unless the thing is an unfinished building.
        /// </summary>
        protected override void OnThingLeave(int key, Thing thing)
        {
            if(thing.def.Type == g_emThingType.Building && thing.TagData.CheckTag("Sleep") > 0)
            {
                List<Npc> owns = new List<Npc>();
                owns.AddRange(((BuildingThing)thing).Owners);
                foreach (var owner in owns)
                {
                    RemoveOwner(owner);
                }
            }

            thing.LeaveRoom();
            m_lisThingsInRoom.Remove(thing);

            if (thing.ThingType == g_emThingType.Building)
            {
                BuildingThing building = (BuildingThing)thing;
                if (building.BuildingState < g_emBuildingState.OnBuilded)
                    return;
                if (building.View != null)
                {
                    building.View.LeaveRoom();
                }
            }

            UpdateData();
        }

        /// <summary>
        /// Mathf.Lerp clamps its factor, so a beauty of 4 gives 0.5, anything at or above 8 gives
        /// 1, and negative beauty gives 0.
        /// </summary>
        public float GetBeautyEvaluate()
        {
            return Mathf.Lerp(0, 1, BeautyValue / 8);
        }

        public float GetCleanEvaluate()
        {
            return 1f;
        }

        /// <summary>
        /// Same clamped 0..1 mapping as beauty: an impression of 2 gives 0.25.
        /// </summary>
        public float GetImpressionEvaluate()
        {
            return Mathf.Lerp(0, 1, ImpressionValue/8);
        }

        public float GetLayoutEvaluate()
        {
            return LayoutValue;
        }

        public override void OnRemove()  // 管理层移除
        {
            SchoolMgr.Instance.RemoveUnitFengshui(ID);
        }

        /// <summary>
        /// Heat is summed over valid things, skipping unfinished buildings and buildings whose
        /// drive machine is not driving. Each contribution scales with RoomValue and the square of
        /// Failing and is divided by the grid count, so the same heater warms a larger room less.
        /// Stuff-based heat also scales by stuff count (at least 1) over 4.
        /// </summary>
        public override void Step(float dt)
        {
            if (WorldMgr.Instance.IsLoading)
                return;
            float hot = 0;
            for (int i = 0; i < m_lisThingsInRoom.Count; ++i)
            {
                Thing t = m_lisThingsInRoom[i];
                if(t == null || !t.IsValid)
                {
                    continue;
                }
                if (t.ThingType == g_emThingType.Building)
                {
                    BuildingThing building = t as BuildingThing;
                    if (building.BuildingState < g_emBuildingState.OnBuilded)
                        continue;
                    if (building.DriveMachine != null && !building.DriveMachine.Driving)
                        continue;
                }

                if (t.def.Heat != null)
                {
                    hot += t.def.Heat.RoomValue * 25f / m_lisGrids.Count * t.def.Heat.Failing * t.def.Heat.Failing;
                }
                else if (t.StuffDef != null && t.StuffDef.Heat != null)
                {
                    hot += t.StuffDef.Heat.RoomValue * 25f * Mathf.Max(1, t.StuffCount) / 4 / m_lisGrids.Count * t.StuffDef.Heat.Failing * t.StuffDef.Heat.Failing;
                }
            }
            if (m_fTemperature == 0)
            {
                m_fTemperature = WorldMgr.Instance.curWorld.map.GetGlobleTemperature();
                m_fTemperatureOffset = hot + m_fTemperatureWall;
            }
            else
            {
                // At dt 1 the base temperature closes 5% of its gap per call and the offset closes
                // 10%. For example, a base of 10 with a global of 20 becomes 10.5.
                m_fTemperature = Mathf.Lerp(m_fTemperature, WorldMgr.Instance.curWorld.map.GetGlobleTemperature(), 0.05f * dt);
                m_fTemperatureOffset = Mathf.Lerp(m_fTemperatureOffset, hot + m_fTemperatureWall, 0.1f * dt);
            }

            // Runs at most one recompute per Step and then clears the request.
            if (UpdateDataFlag > 0)
            {
                DoUpdateData();
                UpdateDataFlag = 0;
            }
        }

        /// <summary>
        /// Strips every room fengshui modifier from the NPC, then re-adds only the one mapped to
        /// the current rank unless removing. An NPC therefore carries at most one of these
        /// modifiers from this room.
        /// </summary>
        void UpdateFengshuiModifier(Npc npc, bool remove = false)
        {
            foreach (var item in GameDefine.RoomFengshui2Npc)
            {
                npc.RemoveModifier(item.Value);
                if (!remove && FengShui == item.Key)
                {
                    npc.AddModifier(item.Value,1f);
                }
            }
        }

        /// <summary>
        /// Two directions count as opposite when their enum values sum to Down+Up or to Left+Right.
        /// </summary>
        static bool IsOppositeDir(g_emThingDir a, g_emThingDir b)
        {
            int sum = (int)a + (int)b;
            return sum == (int)g_emThingDir.Down + (int)g_emThingDir.Up || sum == (int)g_emThingDir.Left + (int)g_emThingDir.Right;
        }

        /// <summary>
        /// One pass over the room's things gathers the average building fengshui, item rates,
        /// obstacle counts and room kinds. Walls and floor grids then add beauty and wall heat. The
        /// door layout adjusts fengshui by up to three points either way, and a rank change is
        /// broadcast at the end.
        /// </summary>
        private void DoUpdateData()
        {
            // RoomKind is reset so AddRoomKind rebuilds it only from the buildings present now.
            RoomKind = g_emRoomKind.None;
            // 房间大小
            RoomSize = m_lisGrids.Count + m_lisWalls.Count;

            //美化和空间美化
            float beauty = 0;
            // 园艺
            int allrate = 0;
            int itemcount = 0;

            int obstacle = 0;

            float allbfs = 0;
            int bfscount = 0;
            
            for (int i = 0; i < m_lisThingsInRoom.Count; ++i)
            {
                Thing t = m_lisThingsInRoom[i];
                if (t == null || !t.IsValid)
                {
                    continue;
                }
                if (t.ThingType == g_emThingType.Building)
                {
                    BuildingThing building = (BuildingThing)t;
                    if (building.BuildingState < g_emBuildingState.OnBuilded)
                        continue;
                }
                // Only buildings that count for this room add their own fengshui rank, mapped
                // through Building2RoomFengshui.
                if (t.ThingType == g_emThingType.Building && ((BuildingThing)t).IsEnterRoomCount(this))
                {
                    allbfs += GameDefine.Building2RoomFengshui[(int)GameDefine.GetBuildingFengshui(((BuildingThing)t).FengShuiValue)];
                    bfscount++;
                }


                if(t.def.Type == g_emThingType.Building || t.def.Type == g_emThingType.Plant || t.def.Type == g_emThingType.Item )
                {
                    allrate += t.Rate;
                    itemcount++;
                }


                // Buildings and tall or mine plants add their number of obstacle grids, or 1 if
                // they report none.
                if (t.def.Type == g_emThingType.Building || (t.def.Type == g_emThingType.Plant && (t.def.Plant.Kind == g_emPlantKind.HighPlant ||t.def.Plant.Kind == g_emPlantKind.Mine )))
                {
                    var ks = t.GetObstacleKeys();
                    if (ks != null && ks.Count > 0)
                    {
                        obstacle += t.GetObstacleKeys().Count;
                    }
                    else
                    obstacle += 1;
                }

                if(t.def.Type == g_emThingType.Building && t.def.Building.RoomKind != g_emRoomKind.None)
                {
                    AddRoomKind(t.def.Building.RoomKind);
                }

            }

            m_fTemperatureWall = 0;
            for (int i = 0; i < m_lisWalls.Count; i++)
            {
                Thing t = m_lisWalls[i];
                // 空间美化
                beauty += t.Beauty;
                if (t.StuffDef != null && t.StuffDef.Heat != null)
                {
                    m_fTemperatureWall += t.StuffDef.Heat.RoomValue * 25f * Mathf.Max(1,t.StuffCount) / 4 / m_lisGrids.Count * t.StuffDef.Heat.Failing * t.StuffDef.Heat.Failing;
                }
            }

            //地表
            for (int i = 0; i < m_lisGrids.Count; ++i)
            {
                float b = map.Effect.GetEffect(m_lisGrids[i], g_emMapEffectKind.Beauty, map.GetBaseBeauty(m_lisGrids[i]));
                beauty += b;
            }
            // Example: floor beauty totalling 20 plus wall beauty of 10, in a room of size 10,
            // gives 3.
            BeautyValue = beauty / RoomSize;

            // Mean Rate over buildings, plants and items, or 0 when there are none.
            if (itemcount > 0)
                ImpressionValue = allrate*1.0f / itemcount;
            else ImpressionValue = 0;

            if (obstacle > 0)
            {
                if(obstacle <= 4)
                    LayoutValue = 1;
                LayoutValue = obstacle * 1.0f / m_lisGrids.Count;
            }
            else
                LayoutValue = 0;

            // The old rank is kept so the end of the method can detect a change.
            var oldfengshui = FengShui;
            // 园艺系统
            if (bfscount > 0)
            {
                // The layout bonus applies only when something counts as an obstacle. With no
                // counted building, the value drops to -99999, far below what the later ±3 and +1
                // adjustments can lift.
                FengshuiValue = allbfs / bfscount;
                if (obstacle > 0) // 不加布局一颗植物也没有的话，变成很好。
                    FengshuiValue += GameDefine.GetValueByMap(GameDefine.LayoutValueLevel, LayoutValue);
            }
            else
                FengshuiValue = -99999;

            RoomFengshuiRs.Clear();

            FengshuiOut = false;

            // lastdir is 0 until a door leading out to a non-room or Normal-rank side is found. It
            // then holds that door's key, with lastkey its direction, and becomes -1 once a second
            // such door appears.
            int lastdir = 0;
            g_emThingDir lastkey = g_emThingDir.None;
            List<g_emThingDir> dirs = new List<g_emThingDir>();
            foreach (var item in m_lisDoors)
            {
                int key0 = 0;
                int key1 = 0;
                bool isuplow = true;
                // A vertical door checks the grids above and below it; any other door checks left
                // and right.
                if (item.Dir == g_emThingDir.Down || item.Dir == g_emThingDir.Up)
                {
                    key0 = GridMgr.Inst.GetGrid(item.Key, g_emGridDir.Up);
                    key1 = GridMgr.Inst.GetGrid(item.Key, g_emGridDir.Down);
                    isuplow = true;
                }
                else
                { 
                    key0 = GridMgr.Inst.GetGrid(item.Key, g_emGridDir.Left);
                    key1 = GridMgr.Inst.GetGrid(item.Key, g_emGridDir.Right);
                    isuplow = false;
                }

                AreaRoom room0 = AreaMgr.Instance.CheckArea(key0, "Room") as AreaRoom;
                AreaRoom room1 = AreaMgr.Instance.CheckArea(key1, "Room") as AreaRoom;
                // A neighbouring room of Normal rank is treated as no room at all.
                if (room0 != null && room0 != this && room0.FengShui == g_emFengshuiRank.Normal)
                    room0 = null;
                if (room1 != null && room1 != this && room1.FengShui == g_emFengshuiRank.Normal)
                    room1 = null;
                // Only a local recompute (flag 1) pokes neighbours, and it passes flag 2 so they
                // do not poke back. This stops two adjacent rooms from requesting each other
                // forever.
                if (UpdateDataFlag == 1 && room0 != null && room0 != this)
                {
                    room0.UpdateData(2);
                }
                if (UpdateDataFlag == 1 && room1 != null && room1 != this)
                {
                    room1.UpdateData(2);
                }
                // Once lastdir is -1, the remaining doors only notify their neighbours.
                if (lastdir == -1)
                    continue;

                // Recorded direction: Up when the grid above is this room, else Down; Right when
                // the grid to the left is this room, else Left.
                g_emThingDir thisdir = g_emThingDir.Down;
                if (!isuplow)
                {
                    thisdir = room0 == this ? g_emThingDir.Right : g_emThingDir.Left;
                } else
                {
                    thisdir = room0 == this ? g_emThingDir.Up : g_emThingDir.Down;
                }
                dirs.Add(thisdir);
                if (room0 == null || room1 == null)
                {
                    if (lastdir != 0)
                    {
                        lastdir = -1;
                    }
                    else
                    {
                        lastdir = item.Key;
                        lastkey = thisdir;
                    }
                }
            }

            // Reached with at most one outward door. Each room kind compares that door, or all
            // doors if there is none, against the kind's wanted direction. maxchange ends as the
            // lowest result across kinds: with one kind matched (+3) and another opposite (-3),
            // the room gets -3.
            if (lastdir >= 0)
            {
                if (RoomKind != g_emRoomKind.None)
                {
                    float maxchange = 3f;
                    foreach (var item in Enum.GetNames(typeof(g_emRoomKind)))
                    {
                        g_emRoomKind roomkind = (g_emRoomKind)Enum.Parse(typeof(g_emRoomKind), item);
                        if((RoomKind & roomkind) > 0)
                        {
                            var roomk = GameDefine.m_RoomKindData[roomkind];
                            // With exactly one outward door, only its direction is compared.
                            if (lastdir > 0)
                            {
                                if (lastkey == roomk.Dir)
                                {
                                    if (maxchange > 3f)
                                    {
                                        maxchange = 3f;
                                    }
                                    RoomFengshuiRs[roomkind] = 2;
                                }
                                else if (IsOppositeDir(lastkey, roomk.Dir))
                                {
                                    // strict check 封闭
                                    if (maxchange > -3f)
                                    {
                                        maxchange = -3f;
                                    }
                                    RoomFengshuiRs[roomkind] = 0;
                                }
                                else
                                {
                                    //normal check 中性
                                    if (maxchange > 0f)
                                    {
                                        maxchange = 0f;
                                    }
                                    RoomFengshuiRs[roomkind] = 1;
                                }
                            }
                            else
                            {
                                // With no outward door, any door facing the wanted direction is a
                                // match. Otherwise one door that is not opposite is enough for
                                // neutral.
                                if (dirs.Contains(roomk.Dir))
                                {
                                    if (maxchange > 3f)
                                    {
                                        maxchange = 3f;
                                    }
                                    RoomFengshuiRs[roomkind] = 2;
                                }
                                else
                                {
                                    bool open = false; // 只要有一扇门和期望门不完全相反 就是中性
                                    foreach (var dir in dirs)
                                    {
                                        if (!IsOppositeDir(dir, roomk.Dir))
                                        {
                                            if (maxchange > 0f)
                                            {
                                                maxchange = 0f;
                                            }
                                            RoomFengshuiRs[roomkind] = 1;
                                            open = true;
                                            break;
                                        }
                                    }
                                    if (open)
                                        continue;
                                    if (maxchange > -3f)
                                    {
                                        maxchange = -3f;
                                    }
                                    RoomFengshuiRs[roomkind] = 0;
                                }
                            }
                        }
                    }
                    FengshuiValue += maxchange;
                } else
                {
                    // A room with no kind gets the full three points.
                    FengshuiValue += 3f;
                }
            } else
            {
                // Two or more outward doors cost three points and clear every per-kind result.
                FengshuiValue -= 3f;

                RoomFengshuiRs.Clear();
                FengshuiOut = true;
            }

            if (m_bWallHasMine)
            {
                FengshuiValue ++;
            }

            // A rank change updates the school's record (Normal removes it), refreshes each
            // owner's modifier, may finish a tutorial task and checks the achievement.
            if (FengShui != oldfengshui)
            {
                if(FengShui == g_emFengshuiRank.Normal)
                {
                    SchoolMgr.Instance.RemoveUnitFengshui(ID);
                } else
                {
                    SchoolMgr.Instance.SetUnitFengshui(ID, FengShui);
                }
                foreach (var item in m_lisOwner)
                {
                    UpdateFengshuiModifier(item);
                }
                if (World.Instance.NewBee && World.Instance.Fengshui)
                {
                    if(FengShui == g_emFengshuiRank.VeryGood || FengShui == g_emFengshuiRank.Best)
                    {
                        TeachMgr.Instance.FinishTask(13);
                    }
                }
                GameWatch.Instance.Achievement.CheckAchievement(g_emAchievementCountKind.RoomFengshui, 0, FengShui.ToString());
            }
        }

        void AddRoomKind(g_emRoomKind k)
        {
            if ((RoomKind & k) > 0)
                return;
            RoomKind |= k;
        }

        /// <summary>
        /// Unregisters the old walls and clears all four lists. Re-entering things on every grid
        /// refills things and owners. Every neighbour grid outside the room becomes a wall
        /// candidate, and the new walls are registered before a recompute is requested.
        /// </summary>
        public void UpdateRoom()
        {
            AreaMgr.Instance.RegiestWall(this, m_lisWalls, true);

            m_lisThingsInRoom.Clear();
            m_lisWalls.Clear();
            m_lisDoors.Clear();
            m_lisOwner.Clear();
            List<int> wallkeys = new List<int>();
            for (int i = 0; i < m_lisGrids.Count; i++)
            {
                int key = m_lisGrids[i];
                var things = map.Things.GetThingsAtGrid(key);
                if (things != null)
                {
                    for (int j = 0; j < things.Count; j++)
                    {
                        ThingEnter(key, things[j]);
                    }
                }
                var ns = GridMgr.Inst.GetNeighbor(key);
                for (int j = 0; j < ns.Count; j++)
                {
                    int k = ns[j];
                    // Wall candidates are kept unique and never include the room's own grids.
                    if (!wallkeys.Contains(k) && !m_lisGrids.Contains(k))
                        wallkeys.Add(k);
                }
            }

            m_bWallHasMine = false;
            for (int i = 0; i < wallkeys.Count; i++)
            {
                var thing = map.Things.GetThingAtGrid(wallkeys[i], g_emThingType.Building);
                // On a grid holding both, a room-forming building wins over a plant; doors are
                // added to both lists.
                if (thing != null && thing.def.Building.CanMakeRoom > 0)
                {
                    if (thing.def.Building.IsDoor  > 0)
                    {
                        m_lisDoors.Add(thing);
                        // A door without a roof def gets GrassRoof.
                        if(string.IsNullOrEmpty(thing.RoofDef))
                        {
                            thing.RoofDef = "GrassRoof";
                        }
                    }
                    m_lisWalls.Add(thing);
                }
                else
                {
                    var thingPlant = map.Things.GetThingAtGrid(wallkeys[i], g_emThingType.Plant);
                    if(thingPlant != null && thingPlant.def.Plant.CanMakeRoom > 0)
                    {
                        m_lisWalls.Add(thingPlant);
                        m_bWallHasMine = true;
                    }
                }
            }

            AreaMgr.Instance.RegiestWall(this, m_lisWalls);
            UpdateData();
        }
    }


}
