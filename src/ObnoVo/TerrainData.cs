/*
 * Keeps per-tile terrain for the map: each grid key can hold a top terrain def, an under layer
 * kept beneath overlaying terrain, a material (stuff) name and a direction. SetTerrain is the main
 * entry point; it decides the under layer, optionally redraws floor and edge tiles through
 * MapRender, and keeps the map's walk cost, beauty, LingAddion and element effects in step by
 * taking away the old tile's contributions and adding the new ones. Queries read the same grid,
 * and FindTerrain and RandomTerrain search nearby keys using a caller condition and a path check.
 * Saving groups keys by def name, stuff and direction; loading rebuilds only the grid, so
 * AfterLoad must run after LoadSaveData to reapply map effects and water-edge tiles.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
    /// <summary>
    /// With OptIn serialization, only members marked for JSON are written; m_Data carries no such
    /// mark, so tile data is persisted through GetSaveData and LoadSaveData.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class TerrainData : SLClassDataAddion<SL_TerrainData>
    {
        /// <summary>
        /// Resolved through World.Instance on every access, so it always refers to the world's
        /// current map.
        /// </summary>
        private Map map { get { return World.Instance.map; } }

        /// <summary>
        /// One stored tile: Top is the visible terrain, Under is what SetTerrain keeps beneath an
        /// overlaying def, and Stuff names the item def whose material tints the floor and adds
        /// element power.
        /// </summary>
        private class TerrainDataUnit
        {
            public string Stuff;
            public TerrainDef Top;
            public TerrainDef Under;
            /// <summary>
            /// Down is the default; GetSaveData writes only directions that differ from it.
            /// </summary>
            public g_emThingDir dir = g_emThingDir.Down;
        }

        /// <summary>
        /// Grid of tiles keyed by map key; a key with no entry has no terrain, and the getters
        /// return null for it.
        /// </summary>
        private GridManagerEx<TerrainDataUnit> m_Data;
        public TerrainData()
        {
            
        }

        /// <summary>
        /// Replaces any existing grid with a new empty one, so all stored tiles are dropped;
        /// LoadSaveData calls it before refilling.
        /// </summary>
        public void Init(int x, int y)
        {
            m_Data = new GridManagerEx<TerrainDataUnit>();
        }

        /// <summary>
        /// Adds value to the map effect for this element kind, or subtracts it when remove is true,
        /// so adding and then removing the same value cancels out.
        /// </summary>
        private void SetElement(int key, g_emElementKind kind, float value, bool remove = false)
        {
            if (kind == g_emElementKind.None)
            {
                return;
            }

            // Element kinds map onto consecutive effect kinds starting at ElLight, offset by one;
            // for example, a kind whose int value is 3 maps to ElLight + 2.
            var km = g_emMapEffectKind.ElLight + ((int)kind - 1);
            if (!remove)
            {
                map.Effect.AddEffect(key, km, value);
            }
            else
            {
                map.Effect.AddEffect(key, km, -value);
            }
        }

        /// <summary>
        /// Applies a whole element list the same way as SetElement; a null list does nothing.
        /// </summary>
        private void SetElements(int key, List<TerrainDef.TerrainElement> elements, bool remove = false)
        {
            if (elements == null)
            {
                return;
            }

            foreach (var ele in elements)
            {
                // Elements with no kind or zero power would add nothing, so they are skipped.
                if (ele.Kind == g_emElementKind.None || ele.Power == 0)
                {
                    continue;
                }

                var km = g_emMapEffectKind.ElLight + ((int)ele.Kind - 1);
                if (!remove)
                {
                    map.Effect.AddEffect(key, km, ele.Power);
                }
                else
                {
                    map.Effect.AddEffect(key, km, -ele.Power);
                }
            }
        }
        
        /// <summary>
        /// Redraws the floor tile for an existing entry using the top def's tile id and the stored
        /// direction; the colour is the top def's Color unless a stuff is set, in which case that
        /// material's floor colour is used.
        /// </summary>
        public void RefuseFloor(int key)
        {
            var unit = m_Data.GetGridData(key);
            if (unit == null)
                return;
            Color color = unit.Top.Color;
            if (!string.IsNullOrEmpty(unit.Stuff))
            {
                var def = ThingMgr.Instance.GetDef(g_emThingType.Item, unit.Stuff);
                color = def.Item.BeMaterial.ColorWhenBeFloor;
            }
            MapRender.Instance.SetTileData(g_emTileMapType.Floor,
                key, 0, unit.Top.TiledID, unit.dir, color);
        }

        /// <summary>
        /// Goes over every stored tile that has both a top and an under layer, and calls
        /// RemoveTerrain on it whenever World.RandomRate(0.7f) passes.
        /// </summary>
        public void RandomKillSchool()
        {
            var dds = m_Data.GetExistDataKeys();
            foreach (var k in dds)
            {
                var unit = m_Data.GetGridData(k);
                if (unit.Top != null && unit.Under != null)
                {
                    if(World.RandomRate(0.7f))
                        this.RemoveTerrain(k);
                }
            }
        }

        /// <summary>
        /// 移除地砖，直接拿的下层数据
        /// </summary>
        /// <param name="key"></param>
        public void RemoveTerrain(int key,bool draw = true)
        {
            // Sets the tile back to its under layer with drawing on by default; stuff and dir fall
            // back to null and Down, so the material is cleared. With no under layer, SetTerrain
            // logs an error and the tile is left unchanged.
            var unit = m_Data.GetGridData(key);
            if (unit == null)
                return;
            SetTerrain(key, unit.Under, draw);
        }

        /// <summary>
        /// Stores only the material name, creating the entry if needed; no map effects or rendering
        /// are updated here.
        /// </summary>
        public void SetTerrainStuff(int key,string stuff)
        {
            var unit = m_Data.GetGridData(key);
            if (unit == null)
                unit = new TerrainDataUnit();
            unit.Stuff = stuff;
            m_Data.SetGridData(key, unit);
        }
        public void RemoveTerrainStuff(int key)
        {
            var unit = m_Data.GetGridData(key);
            if (unit == null)
                return;
            // Clears only the name; element effects already applied for this stuff are not
            // adjusted here.
            unit.Stuff = null;
        }

        /// <summary>
        /// 改变地砖地图数据
        /// </summary>
        /// <param name="key"></param>
        /// <param name="defname"></param>
        /// <param name="draw">是否绘制地砖模型,地图数据加载的时候绘制</param>
        public void SetTerrain(int key, string defname, bool draw = false,string stuff = null, g_emThingDir dir = g_emThingDir.Down)
        {
            // Looks up the def by name; an unknown name reaches the null check in the overload
            // below, which logs and returns.
            SetTerrain(key, TerrainMgr.Instance.GetTerraniDef(defname), draw, stuff, dir);
        }

        /// <summary>
        /// Element contributions of the old top and old stuff are captured before anything changes,
        /// so they can be subtracted later.
        /// </summary>
        public void SetTerrain(int key, TerrainDef def, bool draw = false, string stuff = null, g_emThingDir dir = g_emThingDir.Down)
        {
            if (def == null)
            {
                KLog.Err($"SetTerrain null");
                return;
            }
            var unit = m_Data.GetGridData(key);
            if (unit == null)
                unit = new TerrainDataUnit();

            var oldTop = unit.Top;
            List<TerrainDef.TerrainElement> old_costle = this.GetElements(oldTop, unit.Stuff);

            // An overlaying def keeps an existing under layer; otherwise it saves the old top as
            // the under layer if that top has PathCost below 100, and uses Sand if there is no old
            // top or its cost is 100 or more. A non-overlaying def clears the under layer.
            if (def.OverLayer > 0)
            {
                if (unit.Under == null)
                {
                    if (oldTop != null && oldTop.PathCost < 100)
                    {
                        unit.Under = oldTop;
                    }
                    else
                    {
                        unit.Under = TerrainMgr.Sand;
                    }
                }
            }
            else
            {
                unit.Under = null;
            }

            //地表是水或者地表不是水了，都要重新绘制岸边
            if (draw)
            {
                // When the old top was a floor, the floor render is removed; a water def gets edge
                // tile id 0, and a floor over a water under layer gets edge tile -42 tinted with
                // the new stuff's floor colour. DrawTerrain is not called on this path.
                if (oldTop != null && oldTop.IsFloor > 0)
                {
                    MapRender.Instance.RemoveFloor(key);
                    var fix_id = 0;
                    if (def.IsWater)
                    {
                        fix_id = 0;
                        MapRender.Instance.SetTileData(g_emTileMapType.FloorEdge,
                            key, 0, fix_id);
                    }
                    else if (def.IsFloor > 0 && unit.Under != null && unit.Under.IsWater)
                    {
                        // Uses the new stuff argument, not the stored one, to pick the edge
                        // colour.
                        var def_stuff = ThingMgr.Instance.GetDef(g_emThingType.Item, stuff);
                        fix_id = -42;
                        MapRender.Instance.SetTileData(g_emTileMapType.FloorEdge,
                            key, 0, fix_id, g_emThingDir.Down, def_stuff.Item.BeMaterial.ColorWhenBeFloor);
                    }
                }
                else
                {
                    // Otherwise the new def is drawn, and a floor replacing water gets the same
                    // tinted -42 edge tile.
                    MapRender.Instance.DrawTerrain(key, def);
                    if (oldTop != null && oldTop.IsWater && def.IsFloor > 0)
                    {
                        var def_stuff = ThingMgr.Instance.GetDef(g_emThingType.Item, stuff);
                        var fix_id = -42;
                        MapRender.Instance.SetTileData(g_emTileMapType.FloorEdge,
                           key, 0, fix_id, g_emThingDir.Down, def_stuff.Item.BeMaterial.ColorWhenBeFloor);
                    }
                }
            }


            // Replacing one def with another applies only the differences: for example, an old
            // PathCost of 10 and a new one of 30 adds 20 to the node's walk cost. Beauty is
            // handled the same way, and LingAddion is removed for the old def and added for the
            // new one.
            if (oldTop != null && oldTop != def)
            {
                map.AddNodeWalkCost(key, -oldTop.PathCost + def.PathCost);
                map.AddBeauty(key, -oldTop.Beauty + def.Beauty);
                if (oldTop.AddionLing != 0)
                    map.Effect.AddEffect(key, g_emMapEffectKind.LingAddion, -oldTop.AddionLing, 0);
                if (def.AddionLing != 0)
                    map.Effect.AddEffect(key, g_emMapEffectKind.LingAddion, def.AddionLing, 0);

                //如果之前是地基，减掉之前元素
                if (old_costle != null && oldTop.IsFloor > 0)
                {
                    this.SetElements(key, old_costle, true);
                }

                List<TerrainDef.TerrainElement> p_costle = this.GetElements(def, stuff);
                this.SetElements(key, p_costle, false);
            }
            else if (oldTop != null && unit.Stuff != stuff)
            {
                this.SetElements(key, old_costle, true);
                this.SetElements(key, this.GetElements(def, stuff), false);
            }
            else if (oldTop == null)
            {
                // First placement on this key adds the full values; only def.Elements are applied
                // here, without the stuff's element power. If the def and the stuff are both
                // unchanged, no map values change.
                if (def.Elements != null)
                    SetElements(key, def.Elements);
                map.AddNodeWalkCost(key, def.PathCost);
                map.AddBeauty(key, def.Beauty);
                if (def.AddionLing != 0)
                    map.Effect.AddEffect(key, g_emMapEffectKind.LingAddion, def.AddionLing, 0);
            }
            // The entry is written back last, after the old values it held have been used above.
            unit.dir = dir;
            unit.Stuff = stuff;
            unit.Top = def;
            m_Data.SetGridData(key, unit);
        }

        /// <summary>
        /// 今日名字或者材质不同，要返回true
        /// </summary>
        /// <param name="key"></param>
        /// <param name="name"></param>
        /// <param name="stuff"></param>
        /// <returns></returns>
        public bool CheckTerrain(int key,string name,string stuff)
        {
            //如果没有底层地基，也返回true
            var underDef = GetTerrainUnder(key);
            // A tile without an under layer or without a top counts as different. A stored empty
            // stuff matches any given stuff, while a stored non-empty stuff must equal the
            // argument.
            if (underDef == null)
                return true;
            var def = GetTerrain(key);
            if (def == null)
                return true;
            if(def.Name != name)
                return true;
            TerrainDataUnit unit  = m_Data.GetGridData(key);
            if (!String.IsNullOrEmpty(unit.Stuff) && unit.Stuff!= stuff)
                return true;
            
            return false;
        }

        /// <summary>
        /// 返回下层的名字
        /// </summary>
        /// <param name="key"></param>
        /// <param name="down"></param>
        /// <returns></returns>
        public string GetTerrainName(int key,bool down = false)
        {
            var unit  = m_Data.GetGridData(key);
            if (unit == null)
                return null;
            if (down)
            {
                // With down set, an under layer that is missing, or that is the same def as the
                // top, yields null.
                if(unit.Under == null || unit.Under == unit.Top)
                    return null;
            }
            if (down)
                return unit.Under.DisplayName;
            // The top's name is prefixed with the material's NamePrefix when a stuff is set.
            string prefix = "";
            if (!string.IsNullOrEmpty(unit.Stuff))
            {
                var def = ThingMgr.Instance.GetDef(g_emThingType.Item, unit.Stuff);
                prefix = def.Item.BeMaterial.NamePrefix;
            }
            return prefix + unit.Top.DisplayName;
        }

        /// <summary>
        /// 返回最上层地表
        /// </summary>
        /// <returns></returns>
        public TerrainDef GetTerrain(int key)
        {
            var unit  = m_Data.GetGridData(key);
            if (unit == null)
                return null;
            return unit.Top;
        }

        /// <summary>
        /// Converts the coordinates with GridMgr.Inst.P2Key; with no entry, it returns null and
        /// stuff and dir keep their defaults of null and Down.
        /// </summary>
        public TerrainDef GetTerrain(int x, int y, out string stuff, out g_emThingDir dir)
        {
            stuff = null;
            dir = g_emThingDir.Down;
            int key = GridMgr.Inst.P2Key(x, y);
            var unit = m_Data.GetGridData(key);
            if (unit == null)
                return null;
            stuff = unit.Stuff;
            dir = unit.dir;
            return unit.Top;
        }

        public TerrainDef GetTerrainUnder(int key)
        {
            var unit  = m_Data.GetGridData(key);
            if (unit == null)
                return null;
            return unit.Under;
        }
        public TerrainDef GetTerrainUnder(int x, int y)
        {
            int key = GridMgr.Inst.P2Key(x, y);
            var unit = m_Data.GetGridData(key);
            if (unit == null)
                return null;
            return unit.Under;
        }
        /// <summary>
        /// 返回自己，或者返回下方
        /// </summary>
        /// <returns></returns>
        public TerrainDef GetTerrainUnder2Top(int x, int y)
        {
            return GetTerrainUnder2Top(GridMgr.Inst.P2Key(x, y));
        }
        /// <summary>
        /// Prefers the under layer, so for an overlaid tile this gives the terrain beneath it.
        /// </summary>
        public TerrainDef GetTerrainUnder2Top(int key)
        {
            var unit = m_Data.GetGridData(key);
            if (unit == null)
                return null;
            if (unit.Under != null)
                return unit.Under;
            return unit.Top;
        }

        /// <summary>
        /// 寻找地表或者地表的某些状态值
        /// </summary>
        public int FindTerrain(int key, Func<TerrainDef, int,bool> con, g_emPathEndMode endmode = g_emPathEndMode.OnPos,
            int disr = 0, int r = 0,int okey=0)
        {
            var gMgr = map.GDM;
            // disr is capped at 50, r of 0 becomes 50, and an okey of 0 means "search around key".
            if (disr >= 50)
                disr = 50;
            if(okey == 0) okey = key;
            // Callback indices below (2*disr+1)^2 are skipped; for disr 2 that is the first 25,
            // the count of cells in a 5x5 square.
            int start = (2*disr+1)*(2*disr+1);
            if (disr == 0) start = 0;
            if (r == 0)
                r = 50;
            //执行搜索
            int rs = -1;
            // The lambda returns false only on a match, after storing it in rs; non-matches return
            // true. The path check always starts from key, even when okey sets the search centre,
            // and endmode Start skips it.
            GridMgr.Inst.DoAroundKey(okey, disr+r, (int i, int node) =>
            {
                if (i < start)
                    return true;
                var tt  = GetTerrain(node);
                if (tt == null) return true;
                if (!con(tt, node)) return true;
                if (endmode!=g_emPathEndMode.Start && map.CheckPath(key, node, endmode) == 0)
                {
                    return true;
                }
                rs = node;
                return false;
            });
            // Returns -1 when no key matched.
            return rs;
        }

        /// <summary>
        /// 得到一个随机地块
        /// </summary>
        /// <param name="key"></param>
        /// <param name="con">可为null</param>
        /// <param name="walkable">是否检测可达性</param>
        /// <param name="disr">距离key最近格数</param>
        /// <param name="r">搜索半径,避免key周边无目标的情况，尽量大一点</param>
        /// <returns></returns>
        public int RandomTerrain(int key, Func<TerrainDef,int,bool> con, bool walkable = true, int disr = 0, int r = 0)
        {
            var gMgr = map.GDM;
            // Index range example: disr 1 and r 2 give start 9 and end min(baseAround50.Count,
            // 49); with r of 0, end stays the full count.
            if (disr > 50)
                disr = 50;
            int start = (2 * disr + 1) * (2 * disr + 1);
            int end = GridMgr.Inst.baseAround50.Count;
            if (r > 0)
            {
                end = Mathf.Min(end, (2 * (disr + r) + 1) * (2 * (disr + r) + 1));
            }

            // Makes a single random pick and returns 0 if that key is invalid, has no terrain,
            // fails con, or (with walkable set) has a path check result of 0 or less, so callers
            // must retry themselves.
            var index = World.RandomRange(start, end);
            int node = GridMgr.Inst.Base50ToKey(key, index);
            if (!gMgr.IsVaild(node))
                return 0;
            var tt = GetTerrain(node);
            if (tt == null)
                return 0;
            if (con != null)
            {
                if (!con(tt, node))
                {
                    return 0;
                }
            }

            if (walkable && map.CheckPath(key, node, g_emPathEndMode.OnPos) <= 0)
            {
                return 0;
            }
            return node;
        }

        /// <summary>
        /// Inverts the grid into lists of keys grouped by top name, under name, stuff and
        /// direction, together with the grid size.
        /// </summary>
        public override SL_TerrainData GetSaveData()
        {
            SL_TerrainData data = new SL_TerrainData();
            data.Size = GridMgr.Inst.Size;
            var datas = m_Data.GetExistDataKeys();
            foreach (var d in datas)
            {
                var unit = m_Data.GetGridData(d);
                if (unit.Top != null)
                {
                    List<int> arr = null;
                    if(!data.Top.TryGetValue(unit.Top.Name, out arr))
                    {
                        data.Top[unit.Top.Name] = new List<int>();
                    }
                    data.Top[unit.Top.Name].Add(d);
                }
                if (unit.Under != null)
                {
                    List<int> arr = null;
                    if (!data.Under.TryGetValue(unit.Under.Name, out arr))
                    {
                        data.Under[unit.Under.Name] = new List<int>();
                    }
                    data.Under[unit.Under.Name].Add(d);
                }
                if (!string.IsNullOrEmpty(unit.Stuff))
                {
                    List<int> arr = null;
                    if (!data.Stuff.TryGetValue(unit.Stuff, out arr))
                    {
                        data.Stuff[unit.Stuff] = new List<int>();
                    }
                    data.Stuff[unit.Stuff].Add(d);
                }
                // Down is left out because a freshly created unit already defaults to it on load.
                if (unit.dir!=g_emThingDir.Down)
                {
                    List<int> arr = null;
                    if (!data.Dir.TryGetValue(unit.dir, out arr))
                    {
                        data.Dir[unit.dir] = new List<int>();
                    }
                    data.Dir[unit.dir].Add(d);
                }
            }
            return data;
        }

        /// <summary>
        /// Grid setup, PreRun and Init come first, then tiles are rebuilt. The Top pass runs first
        /// because it creates new units, which would overwrite anything set earlier; the later
        /// passes fetch or create a unit and fill in one field. No map effects or rendering happen
        /// here.
        /// </summary>
        public override void LoadSaveData(SL_TerrainData data)
        {
            GridMgr.Inst.Init(data.Size);
            MainManager.Instance.PreRun();
            Init(data.Size, data.Size);
            foreach (var d in data.Top)
            {
                var def = TerrainMgr.Instance.GetTerraniDef(d.Key);
                foreach (var key in d.Value)
                {
                    m_Data.SetGridData(key, new TerrainDataUnit()
                    {
                        Top = def
                    });
                }
            }
            foreach (var d in data.Under)
            {
                var def = TerrainMgr.Instance.GetTerraniDef(d.Key);
                foreach (var key in d.Value)
                {
                    var unit = m_Data.GetGridData(key, new TerrainDataUnit());

                    unit.Under = def;
                    m_Data.SetGridData(key, unit);
                }
            }
            foreach (var d in data.Stuff)
            {
                var stuff = d.Key;
                foreach (var key in d.Value)
                {
                    var unit = m_Data.GetGridData(key, new TerrainDataUnit());
                    unit.Stuff = stuff;
                    m_Data.SetGridData(key, unit);
                }
            }
            foreach (var d in data.Dir)
            {
                var dir = d.Key;
                foreach (var key in d.Value)
                {
                    var unit = m_Data.GetGridData(key, new TerrainDataUnit());
                    unit.dir = dir;
                    m_Data.SetGridData(key, unit);
                }
            }

        }

        /// <summary>
        /// Returns a new list, so the def's own element list is never changed. With a stuff and no
        /// def elements, it adds one element of the stuff's kind at ElementPowerWhenBeMain;
        /// otherwise it adds that power to each element, e.g. powers 2 and 1 plus 3 become 5 and 4.
        /// </summary>
        private List<TerrainDef.TerrainElement> GetElements(TerrainDef def, string stuff)
        {
            if (def == null)
                return null;
            else
            {
                var old_costle = new List<TerrainDef.TerrainElement>();
                if (def.Elements != null)
                    old_costle.AddRange(def.Elements);
                if (!String.IsNullOrEmpty(stuff))
                {
                    var def_stuff = ThingMgr.Instance.GetDef(g_emThingType.Item, stuff);
                    if (old_costle.Count == 0)
                    {
                        old_costle.Add(new TerrainDef.TerrainElement()
                        {
                            Kind = def_stuff.ElementKind,
                            Power = def_stuff.Item.BeMaterial.ElementPowerWhenBeMain
                        });
                    }
                    else
                    {
                        for (int i = 0; i < old_costle.Count; i++)
                        {
                            var e = old_costle[i];
                            // Each element is replaced by a new instance rather than changed in
                            // place, so the def's shared element objects keep their values.
                            old_costle[i] = new TerrainDef.TerrainElement()
                            {
                                Kind = e.Kind,
                                Power = e.Power + def_stuff.Item.BeMaterial.ElementPowerWhenBeMain
                            };
                        }
                    }
                }
                return old_costle;
            }
        }

        /// <summary>
        /// After LoadSaveData, this applies each tile's full element, LingAddion, walk cost and
        /// beauty values, because loading only filled the grid; tiles without a top are skipped.
        /// The top's elements include its stuff, and the under layer's elements do not.
        /// </summary>
        public void AfterLoad()
        {
            var datas = m_Data.GetExistDataKeys();
            foreach (var d in datas)
            {
                var unit = m_Data.GetGridData(d);
                if(unit.Top != null)
                {
                    TerrainDef td = unit.Top;
                    int key = d;
                    SetElements(key, GetElements(td, unit.Stuff), false);
                    if (unit.Under != null)
                    {
                        SetElements(key, GetElements(unit.Under, null), false);
                    }
                    if (td.AddionLing != 0)
                        map.Effect.AddEffect(key, g_emMapEffectKind.LingAddion, td.AddionLing, 0);
                    map.AddNodeWalkCost(key, td.PathCost);
                    map.AddBeauty(key, td.Beauty);

                    //修复底层是水上层是地表时水纹的显示
                    if (unit.Under!=null && unit.Under.IsWater && unit.Top.IsFloor > 0)
                    {
                        var def_stuff = ThingMgr.Instance.GetDef(g_emThingType.Item, unit.Stuff);
                        var fix_id = -42;
                        MapRender.Instance.SetTileData(g_emTileMapType.FloorEdge,
                            key, 0, fix_id, g_emThingDir.Down, def_stuff.Item.BeMaterial.ColorWhenBeFloor);
                    }
                }
            }
        }

    }
}
