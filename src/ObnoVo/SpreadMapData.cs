/*
 * Tracks per-cell spread powers, with the first slot being fire, and drives fire growth, spreading
 * and burn-out. SetSpread is the path that changes a power. It keeps per-kind counts of active
 * cells, attaches heat and light effect sources and extra walk cost when a cell goes positive,
 * removes them at zero, and raises a SpreadChange event. Step runs on world time: it schedules
 * each burning cell, raises its power, spreads from power 3 to flammable neighbours and puts the
 * fire out when nothing flammable remains. Saves keep only powers and schedule times, so AfterLoad
 * rebuilds sources, walk cost and counts.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
    public class SpreadMapData
    {
        /// <summary>
        /// Powers are indexed by spread kind minus 1. Because of OptIn only P and NextUpdate are
        /// serialized, so TSouce and LSouce are null after loading until AfterLoad runs.
        /// </summary>
        [JsonObject(MemberSerialization.OptIn)]
        public class SpreadData
        {
            /// <summary>
            /// 温度来源
            /// </summary>
            public MapEffectSourceData TSouce;

            /// <summary>
            /// 光照来源
            /// </summary>
            public MapEffectSourceData LSouce;

            /// <summary>
            /// P[0]/1 火传播力 0-3
            /// </summary>
            [JsonProperty]
            public int[] P = new int[2];

            /// <summary>
            /// World second at which Step next handles this cell; 0 means not yet scheduled.
            /// </summary>
            [JsonProperty]
            public float NextUpdate;
        }

        GridManager<SpreadMapData.SpreadData> GDMData = new GridManager<SpreadData>();


        public int[] SpreadCount = new int[2];

        private Map _map;

        /// <summary>
        /// Resolved lazily and cached, so it must not be read before World.Instance.map exists.
        /// </summary>
        private Map map
        {
            get
            {
                if (_map == null)
                {
                    _map = ObnoVo.World.Instance.map;
                }
                return _map;
            }
        }

        public void GetSaveData(SL_Map data)
        {
            data.Spread = new ObnoVo.SaveLoad.SL_Map.SL_Spread();
            var d = GDMData.GetAllData();
            data.Spread.Datas = d;
        }

        public void LoadSaveData(SL_Map data)
        {
            if (data.Spread != null)
            {
                GDMData.SetAllData(data.Spread.Datas);
            }
        }

        //读档后恢复火的热、光和通行代价，以及计数
        public void AfterLoad()
        {
            // Counts are added onto the current SpreadCount values. Sources are attached only to
            // active cells that lack them, the same setup SetSpread gives a cell going positive.
            foreach (var kv in GDMData.GetAllData())
            {
                var data = kv.Value;
                for (int i = 0; i < data.P.Length; i++)
                {
                    if (data.P[i] > 0) SpreadCount[i]++;
                }
                if ((data.P[0] > 0 || data.P[1] > 0) && data.TSouce == null)
                {
                    data.TSouce = map.Effect.AddEffectSource(kv.Key, g_emMapEffectKind.Tempture, 100, 0.2f, 0, 1, 0);
                    data.LSouce = map.Effect.AddEffectSource(kv.Key, g_emMapEffectKind.Light, 110, 0.3f, 0, 2, 0);
                    map.AddNodeWalkCost(kv.Key, 50);
                }
            }
        }

        /// <summary>
        /// 设置传播力
        /// </summary>
        /// <param name="key"></param>
        /// <param name="kind"></param>
        /// <param name="power"></param>
        public void SetSpread(int key, g_emSpreadKind kind, int power)
        {
            int old = 0;
            var data = GDMData.GetGridData(key);
            if (data == null)
            {
                if (power == 0)
                {
                    // Setting zero on a cell with no entry creates nothing and raises no event.
                    return;
                }
                data = new SpreadData();
                GDMData.SetGridData(key, data);
            }
            else
            {
                old = data.P[(int)kind - 1];
            }
            data.P[(int)kind - 1] = power;
            if (power > 0)
            {
                // Sources and the +50 walk cost are attached once per cell, so raising power from
                // 1 to 3 adds no more cost. A zero power removes them and takes the 50 back.
                if (data.TSouce == null)
                {
                    data.TSouce = map.Effect.AddEffectSource(key, g_emMapEffectKind.Tempture, 100, 0.2f, 0, 1, 0);
                    data.LSouce = map.Effect.AddEffectSource(key, g_emMapEffectKind.Light, 110, 0.3f, 0, 2, 0);
                    map.AddNodeWalkCost(key, 50);
                }
            }
            else
            {
                if (data.TSouce != null)
                {
                    map.Effect.RemoveEffectSource(data.TSouce);
                    map.Effect.RemoveEffectSource(data.LSouce);
                    data.LSouce = null;
                    data.TSouce = null;
                    map.AddNodeWalkCost(key, -50);
                }
            }

            // Only zero/non-zero transitions change counts: 0 to 2 adds one, while 2 to 3 adds
            // nothing. Once 60 cells burn, each further new fire cell calls
            // BeginWeather("FireRain") again, for example going from 59 to 60 or from 60 to 61.
            if (old == 0 && power > 0)
            {
                this.SpreadCount[(int)kind - 1]++;
                if (kind == g_emSpreadKind.Fire)
                {
                    if (this.SpreadCount[(int)kind - 1] >= 60)
                    {
                        this.map.World.Weather.BeginWeather("FireRain");
                    }
                }
            }
            if (old > 0 && power == 0)
            {
                this.SpreadCount[(int)kind - 1]--;
                if (this.SpreadCount[(int)kind - 1] < 0)
                {
                    this.SpreadCount[(int)kind - 1] = 0;
                }
            }

            EventMgr.Instance.EventTrigger(g_emEvent.SpreadChange, null, kind, key, power);
        }

        public int GetSpreadCount(g_emSpreadKind kind)
        {
            return SpreadCount[(int)kind - 1];
        }

        public void AddFireAtKey(int key, int power = 1, bool checkrate = true)
        {

            // With checkrate false the cell is set whatever lies on it; otherwise
            // CheckFlammability must find a thing and win its roll.
            if (!checkrate || CheckFlammability(key))//对于自然火灾增加判定
            {
                SetSpread(key, g_emSpreadKind.Fire, power);
            }

            var building = World.Instance.map.Things.GetThingAtGrid(key, g_emThingType.Building) as BuildingThing;
            // A completed flammable building spreads the same power to every cell it occupies,
            // without a roll, even when the cell itself failed the check.
            if (building != null && building.BuildingState >= g_emBuildingState.Done && building.def.Flammability != null && building.def.Flammability.Flammability > 0)
            {
                var keys = building.GetObstacleKeys();
                foreach (var k in keys)
                {
                    SetSpread(k, g_emSpreadKind.Fire, power);
                }
            }
        }

        public void Init(int w, int h)
        {
        }

        /// <summary>
        /// 判定可燃物
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        private bool CheckFlammability(int key, bool checkrate = true)
        {
            var data = GDMData.GetGridData(key);
            // A cell already on fire never qualifies, so spreading never resets a burning
            // neighbour back to power 1.
            if(data != null && data.P[0] > 0)
            {
                return false;
            }
            var things = World.Instance.map.Things.GetThingsAtGrid(key);
            if (things == null)
            {
                return false;
            }
            foreach (var t in things)
            {
                if (t.IsHide || t.IsDeath)
                {
                    continue;
                }
                if (t.Flammability <= 0)
                {
                    continue;
                }
                // Each visible, living flammable thing gets its own roll in list order, and the
                // first success is enough. More flammable things therefore make ignition likelier.
                if (!checkrate || World.RandomRate(t.Flammability))
                {
                    return true;
                }
            }
            return false;
        }

        private bool IsDataEmpty(SpreadData data)
        {
            foreach (var t in data.P)
            {
                if (t > 0)
                {
                    return false;
                }
            }
            return true;
        }


        private float stepdt = 4;
        private List<int> addlist = new List<int>();
        private List<int> removelist = new List<int>();

        /// <summary>
        /// 获取扩散强度
        /// </summary>
        /// <param name="key"></param>
        /// <param name="k"></param>
        /// <returns></returns>
        public int GetSpreadPower(int key, g_emSpreadKind k)
        {
            var d = GDMData.GetGridData(key);
            if (d == null)
            {
                return 0;
            }
            return d.P[(int)k - 1];
        }

        public void Step(float dt)
        {
            if (GameMain.Instance.DebugMode)
            {
                return;
            }
            float wob = map.GetWorldProperty(g_emMapProperty.IntensityOfFire);
            // Rebuilt every call: 4 seconds and rad +1 by default. A nonzero IntensityOfFire w
            // gives |4w| seconds, and a negative w makes fires lose power each tick.
            stepdt = 4;
            int rad = 1;
            if (wob != 0)// 如果扩大速率不等于0，则间隔时间等于此值的绝对值，正值为由小到大
            {
                stepdt = Mathf.Abs(4 * wob);
                if (wob < 0)
                {
                    rad = -1;
                }
            }
            // Factor 1.2^((1 - T/20) * rad). At 20 degrees it is 1. At 0 degrees with rad 1 it is
            // 1.2, so the interval grows from 4 to 4.8 seconds. At 40 degrees it is about 0.83,
            // giving about 3.3 seconds.
            float gb = Mathf.Pow(1.2f, (1 - map.GetGlobleTemperature() / 20f) * rad);
            stepdt *= gb;

            var allData = GDMData.GetAllData();
            float nowSecond = World.Instance.TolSecond;
            foreach (KeyValuePair<int, SpreadData> kv in allData)
            {
                if (kv.Value.P[0] > 0 && nowSecond >= kv.Value.NextUpdate)
                {
                    int addp = rad;
                    float next = nowSecond + stepdt;
                    // Inside a Room, power always rises and IntensityOfFire is ignored; at a room
                    // temperature of 20, next = now + 4 + 1, which is 5 seconds ahead.
                    var room = AreaMgr.Instance.CheckArea(kv.Key, "Room") as AreaRoom;
                    if (room != null)
                    {
                        addp = 1;
                        next = nowSecond + 4 + Mathf.Pow(1.2f, (1 - room.Temperature / 20f) * addp);
                    }//房间加快
                    // A cell seen for the first time is only scheduled, so a new fire waits one
                    // interval before growing or going out.
                    if (kv.Value.NextUpdate == 0)
                    {
                        kv.Value.NextUpdate = next;
                        continue;
                    }
                    else
                    {
                        kv.Value.NextUpdate = next;
                    }
                    var things = World.Instance.map.Things.GetThingsAtGrid(kv.Key);
                    // The fire goes out when no visible, living thing on the cell has a positive
                    // def flammability. Teach mode keeps such fires burning.
                    if (things == null || things.Find((t) => { return t.IsHide == false && t.IsDeath == false && t.def.Flammability != null && t.def.Flammability.Flammability > 0; }) == null)//灭了
                    {
                        if (GameMain.Instance.TeachMode)
                        {
                            continue;
                        }
                        SetSpread(kv.Key, g_emSpreadKind.Fire, 0);
                        if (IsDataEmpty(kv.Value))
                        {
                            // Entries are removed only after the loop so allData is not modified
                            // while it is being enumerated.
                            removelist.Add(kv.Key);
                        }
                        continue;
                    }

                    // Only power-3 fires spread. Each neighbour gets its own roll and may be
                    // listed more than once.
                    if (kv.Value.P[0] == 3 && !GameMain.Instance.TeachMode)
                    {
                        List<int> neighbor = GridMgr.Inst.GetNeighbor(kv.Key);
                        foreach (int n in neighbor)
                        {
                            if (CheckFlammability(n, true) == true)
                            {
                                addlist.Add(n);
                            }
                        }
                    }
                    // Power moves by addp within 0..3, so with rad -1 a fire goes 3, 2, 1, 0.
                    SetSpread(kv.Key, g_emSpreadKind.Fire, Mathf.Clamp(kv.Value.P[0] + addp, 0, 3));
                }
            }
            foreach (var k in removelist)
            {
                GDMData.SetGridData(k, null);
            }
            removelist.Clear();
            foreach (var v in addlist)
            {
                // New fires start at power 1. A duplicate key finds old equal to 1 and changes no
                // count.
                SetSpread(v, g_emSpreadKind.Fire, 1);
            }
            addlist.Clear();
        }
    }
}
