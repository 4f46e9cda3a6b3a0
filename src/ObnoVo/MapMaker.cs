/*
 * Builds a map's terrain, ores, plants and animals in stages inside a Unity coroutine. Make drives
 * everything: it paints a working grid of TerrainMakeData cells with fill, seed-and-expand,
 * outline and smoothing passes. Those passes keep the spawn area and the edge strips free of
 * rivers, rock and ore. It then writes each cell to map.Terrain, adding the thing named by each
 * mine-helper cell, and after ling flow updates runs MakePlant and MakeAnimals, which read the
 * same working grid. Ore and rock keys are gathered into a static dictionary shared by all
 * instances that MakeSpecials and MakeLingStone read, so both must run after that gathering stage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using ObnoVo;
using UnityEngine;
using ObnoVo.Fight;

namespace ObnoVo
{
    /// <summary>
    /// Instance fields hold the working grids and the terrain defs looked up at the start of Make,
    /// so the private helpers only work after Make has set them.
    /// </summary>
    public class MapMaker
    {
        /// <summary>
        /// Grid size passed to Make; random cell picks in RandomFill, RandomLine and
        /// BornSpaceRandomFill draw coordinates from it, while full-grid scans use
        /// GridMgr.Inst.GridCount instead.
        /// </summary>
        private int Width;
        private int Height;
        /// <summary>
        /// Biome looked up by name in Make; its Animals, Specials and Plants lists drive the later
        /// placement stages.
        /// </summary>
        private BiomeDef Biomedef;
        /// <summary>
        /// Working terrain per cell key; every pass reads and writes TerrainMakeData.terrain here,
        /// and nothing reaches map.Terrain until the apply stage near the end of Make.
        /// </summary>
        private GridManagerEx<TerrainMakeData> MGDM;
        /// <summary>
        /// Planned plant per cell key, filled by random placement and PutPlant and turned into
        /// PlantThings by the final pass of MakePlant; cells without a plan give null.
        /// </summary>
        private GridManagerEx<TerrainPlantData> MGDM_Plant;
        /// <summary>
        /// Terrain defs fetched by name in Make; the passes compare cells to them by reference.
        /// </summary>
        private TerrainDef soildef;
        private TerrainDef depthwater;
        private TerrainDef ddepthwater;
        private TerrainDef shallowwater;
        private TerrainDef mud;
        private TerrainDef fertilesoil;
        private TerrainDef lingsoil;
        private TerrainDef wetland;
        private TerrainDef stoneland;
        /// <summary>
        /// Mine helpers stand in the working grid as terrain defs: Mine names the thing added at
        /// apply time and Ground is the real terrain laid beneath it.
        /// </summary>
        private TerrainMineHelper RockBrown_stone;
        private TerrainMineHelper RockGray_stone;
        private TerrainMineHelper RockMarble_stone;
        private TerrainMineHelper RockLing;
        private TerrainMineHelper minebase_iron;
        private TerrainMineHelper minebase_coppern;
        private TerrainMineHelper minebase_silver;
        private TerrainMineHelper plantbase_grass;
        /// <summary>
        /// Brown, gray and marble rock helpers, indexed so passes can pick one or loop over them;
        /// index 0 is brown.
        /// </summary>
        private TerrainMineHelper[] stones = new TerrainMineHelper[3];
        /// <summary>
        /// Cell keys along the random walks made by MakeMineDir; RandomLineFromMineDir draws from
        /// it, so it must be filled first.
        /// </summary>
        private List<int> m_lisMineDir = new List<int>();
        /// <summary>
        /// Keys captured by SaveBornSpace; after the first stage of Make it holds the spawn area
        /// widened by one outline ring, and MakeAnimals keeps animals out of it.
        /// </summary>
        private List<int> m_bornSpace = new List<int>();

        /// <summary>
        /// Static, so shared by all instances: maps a terrain or mine name to the keys recorded
        /// during the gathering stage of Make, for MakeSpecials and MakeLingStone to look up.
        /// </summary>
        private static Dictionary<string, List<int>> m_mapTempTerrainMap = new Dictionary<string, List<int>>();
        /// <summary>
        /// Only cells whose terrain or mine name appears here are recorded into the static map.
        /// </summary>
        private static List<string> saveTerrain = new List<string>() { "RockBrown", "IronOre", "CopperOre", "SilverOre", "RockGray", "RockMarble" };

        public MapMaker()
        {
            // The map is static, so keys left by an earlier generation are cleared before this one
            // starts.
            m_mapTempTerrainMap.Clear();
        }

        /// <summary>
        /// Random walk from x 0 at a random row until x reaches Width. Each step moves left when a
        /// roll is under 10 out of 100 and right otherwise. y drifts toward the middle: when the
        /// start row is greater than Height / 2 the step is RandomRange(-fy, fx), e.g.
        /// RandomRange(-3, 2) with the defaults, else RandomRange(-fx, fy). Keys that KeyVaild
        /// rejects are dropped, so the list has gaps where the walk leaves the grid.
        /// </summary>
        private void MakeMineDir(int fx = 2, int fy = 3)
        {
            int x = 0;
            int y = World.RandomRange(0, Height);
            int startY = y;
            int endX = Width;
            World.RandomRange(0, Height);
            while (x < endX)
            {
                if (World.RandomRange(0, 100) < 10)
                    x--;
                else
                    x++;

                if (startY > Height / 2)
                    y += World.RandomRange(-fy, fx);
                else
                    y += World.RandomRange(-fx, fy);

                int key = GridMgr.Inst.P2Key(x, y, false);
                if (GridMgr.Inst.KeyVaild(key))
                    m_lisMineDir.Add(key);
            }
        }

        public void Destroy()
        {
            // Empties the static key map so the next generation starts without these keys.
            m_mapTempTerrainMap.Clear();
        }

        /// <summary>
        /// Replaces m_bornSpace with every key from 1 upward whose working terrain is def, and,
        /// when fill is not null, repaints those cells with fill. Key 0 is not scanned.
        /// </summary>
        private void SaveBornSpace(TerrainDef def, TerrainDef fill)
        {
            m_bornSpace.Clear();
            for (int key = 1; key < GridMgr.Inst.GridCount; key++)
            {
                TerrainMakeData data = MGDM.GetGridData(key, null);
                if (data.terrain == def)
                {
                    m_bornSpace.Add(key);
                    if (fill != null)
                        data.terrain = fill;
                }
            }
        }

        /// <summary>
        /// Stage order matters: terrain passes, key gathering, specials and ling stones, applying
        /// terrain, ling flow, plants, animals. Each stage does its work inside a WaitUntil
        /// predicate that returns true, so the work runs when Unity checks the predicate and the
        /// coroutine yields between stages after updating the tip.
        /// </summary>
        public System.Collections.IEnumerator Make(string biomename, int w, int h, World world, Map map)
        {
            GameWatch.Instance.CoroutineTip = "混沌初开，乾坤始奠";
            Biomedef = BiomenMgr.Instance.GetBiomenDef(biomename);
            Width = w;
            Height = h;
            // Integer division happens before rounding, so Width 128 gives 2, Width 100 gives 1
            // and Width 50 gives 0, which Max lifts to 1. Many seed counts, lengths and spread
            // levels below scale with it.
            int SizeScale = Mathf.Max(1, Mathf.RoundToInt(Width / 64));
            // Links map and world both ways before map.Init uses the biome.
            map.World = world;
            world.map = map;
            map.Init(Biomedef);
            // Fresh working grids for each call; Fill below gives every key a TerrainMakeData
            // before any pass reads it.
            MGDM = new GridManagerEx<TerrainMakeData>();
            MGDM_Plant = new GridManagerEx<TerrainPlantData>();
            soildef = TerrainMgr.Instance.GetTerraniDef("Soil");
            depthwater = TerrainMgr.Instance.GetTerraniDef("DepthWater");
            ddepthwater = TerrainMgr.Instance.GetTerraniDef("DepthDepthWater");
            shallowwater = TerrainMgr.Instance.GetTerraniDef("ShallowWater");
            mud = TerrainMgr.Instance.GetTerraniDef("Mud");
            fertilesoil = TerrainMgr.Instance.GetTerraniDef("FertileSoil");
            lingsoil = TerrainMgr.Instance.GetTerraniDef("LingSoil");
            wetland = TerrainMgr.Instance.GetTerraniDef("WetLand");
            stoneland = TerrainMgr.Instance.GetTerraniDef("StoneLand");
            // Rock and ore helpers lay stone land as ground; the ling helper lays ling soil.
            RockBrown_stone = new TerrainMineHelper() { Mine = "RockBrown", Ground = stoneland };
            RockGray_stone = new TerrainMineHelper() { Mine = "RockGray", Ground = stoneland };
            RockMarble_stone = new TerrainMineHelper() { Mine = "RockMarble", Ground = stoneland };
            RockLing = new TerrainMineHelper() { Mine = "LingStne", Ground = lingsoil };
            stones[0] = RockBrown_stone;
            stones[1] = RockGray_stone;
            stones[2] = RockMarble_stone;
            minebase_iron = new TerrainMineHelper() { Mine = "IronOre", Ground = stoneland };
            minebase_coppern = new TerrainMineHelper() { Mine = "CopperOre", Ground = stoneland };
            minebase_silver = new TerrainMineHelper() { Mine = "SilverOre", Ground = stoneland };
            // Three walks give RandomLineFromMineDir the paths it follows for ore and rock veins.
            MakeMineDir(2, 3);
            MakeMineDir(2, 3);
            MakeMineDir(2, 3);

            // Edge strips that CheckConNoBorn keeps free of deep water, ores and rock.
            List<int> bornLine = new List<int>();

            GameWatch.Instance.CoroutineTip = "生成云雾";
            yield return new WaitUntil(() =>
            {
                // Spawn area: one fertile seed is grown by two outline passes and smoothed, and
                // that blob becomes map.BornSpace. One more ring is added, then the enlarged blob
                // is saved to m_bornSpace and turned back to soil, so the spawn area ends as plain
                // soil with a recorded margin.
                Fill(soildef);
                int bornCenter = BornSpaceRandomFill(fertilesoil);
                OutLine(fertilesoil, fertilesoil, 2, 100, 0, null);
                OutLine(fertilesoil, fertilesoil, 5, 20, 0, null);
                Optimize(fertilesoil, 2, 4, 1, null);
                SaveBornSpace(fertilesoil, null);
                map.BornSpace.AddRange(m_bornSpace);
                OutLine(fertilesoil, fertilesoil, 2, 100, 0, null);
                // With soil as fill, every saved cell, spawn area included, returns to soil.
                SaveBornSpace(fertilesoil, soildef);
                foreach (int key in m_bornSpace)
                {
                    if (!map.BornSpace.Contains(key))
                        MGDM.GetGridData(key, null).terrain = soildef;
                }
                // The seed cell's key, as returned by BornSpaceRandomFill.
                map.BornCenter = bornCenter;

                // For each of the four edges, picks a start between 30% and 60% of
                // GridMgr.Inst.Size and records a run of cells along that edge: sides 0 and 1 run
                // along y at x 0 and Size - 1, sides 2 and 3 along x at y 0 and Size - 1. The loop
                // bound is drawn again on every pass, so the run length varies.
                for (int side = 0; side < 4; side++)
                {
                    int start = World.RandomRange((int)(GridMgr.Inst.Size * 0.3f), (int)(GridMgr.Inst.Size * 0.6f));
                    for (int i = 0; i < World.RandomRange(5, 15); i++)
                    {
                        if (side == 0)
                            bornLine.Add(GridMgr.Inst.P2Key(0, start + i, false));
                        if (side == 1)
                            bornLine.Add(GridMgr.Inst.P2Key(GridMgr.Inst.Size - 1, start + i, false));
                        if (side == 2)
                            bornLine.Add(GridMgr.Inst.P2Key(start + i, 0, false));
                        if (side == 3)
                            bornLine.Add(GridMgr.Inst.P2Key(start + i, GridMgr.Inst.Size - 1, false));
                    }
                }
                return true;
            });

            // On a test map the grid stays all soil from the first stage, and both TestMap checks
            // skip every later stage except applying terrain.
            if (!GameMain.Instance.TestMap)
            {
                GameWatch.Instance.CoroutineTip = "生成山川";
                yield return new WaitUntil(() =>
                {
                    // Scatters fertile patches: 20 seeds and 4 expansion passes at 30%, with no
                    // cell condition.
                    RandomAndExpand(fertilesoil, 20, 4, 30, 5, 3, null, null);
                    return true;
                });

                // Accepts only plain, fertile or ling soil, so water, rock and ore already placed
                // are not overwritten.
                Func<TerrainMakeData, bool> CheckCon = (TerrainMakeData data) =>
                    data.terrain == soildef || data.terrain == fertilesoil || data.terrain == lingsoil;

                // Like CheckCon without ling soil, and also rejects the spawn area and the edge
                // strips; it reads data.key, which Fill set.
                Func<TerrainMakeData, bool> CheckConNoBorn = (TerrainMakeData data) =>
                    (data.terrain == soildef || data.terrain == fertilesoil)
                    && !map.BornSpace.Contains(data.key)
                    && !bornLine.Contains(data.key);

                GameWatch.Instance.CoroutineTip = "生成河流";
                yield return new WaitUntil(() =>
                {
                    // Rivers and lakes: deep-deep water seeds grow, get a deep-water ring, then
                    // shallow water and a mud bank. With SizeScale 2 that is 1 seed and 3
                    // expansion passes at 25%, deep water outlined at 22% and shallow at 74% over
                    // four cells. Shallow water and mud use CheckCon, so they may reach the spawn
                    // area and edge strips, while deeper water may not.
                    RandomAndExpand(ddepthwater, SizeScale - 1, 2 * SizeScale - 1, 13 + 6 * SizeScale, 5, 3, CheckConNoBorn, null);
                    OutLine(ddepthwater, depthwater, 1, 100, 0, CheckConNoBorn);
                    OutLine(depthwater, depthwater, 1, 10 + 6 * SizeScale, 0, CheckConNoBorn);
                    OutLine(depthwater, shallowwater, 4, 50 + 12 * SizeScale, 0, CheckCon);
                    Optimize(shallowwater, 2, 6, 1, CheckCon);
                    RandomAndExpand(shallowwater, 3, 3, 20, 5, 3, CheckConNoBorn, null);
                    OutLine(shallowwater, mud, 4, 90, 0, CheckCon);
                    return true;
                });

                GameWatch.Instance.CoroutineTip = "整理山脉";
                yield return new WaitUntil(() =>
                {
                    // Ore veins along the mine walks: iron a random number of times from SizeScale
                    // upward, copper and silver 1 + SizeScale times each, then gray or marble
                    // lines; each call also widens its def with an outline.
                    for (int i = 0; i < World.RandomRange(SizeScale, SizeScale + 2); i++)
                        RandomLineFromMineDir(World.RandomRange(0, SizeScale), World.RandomRange(5 + SizeScale, 10 + SizeScale), minebase_iron, CheckConNoBorn);
                    for (int i = 0; i < 1 + SizeScale; i++)
                        RandomLineFromMineDir(World.RandomRange(0, 1), World.RandomRange(3 + SizeScale, 5 + SizeScale), minebase_coppern, CheckConNoBorn);
                    for (int i = 0; i < 1 + SizeScale; i++)
                        RandomLineFromMineDir(World.RandomRange(0, 1), World.RandomRange(3 + SizeScale, 5 + SizeScale), minebase_silver, CheckConNoBorn);
                    for (int i = 0; i < World.RandomRange(1, 3); i++)
                        RandomLineFromMineDir(World.RandomRange(0, 1), World.RandomRange(8, 16), stones[World.RandomRange(1, 3)], CheckConNoBorn);
                    for (int i = 1; i < World.RandomRange(1, 3); i++)
                        RandomAndExpand(stones[i], World.RandomRange(0, 3), 3, 15 + 3 * SizeScale, 0, 3, CheckConNoBorn, null);
                    return true;
                });

                GameWatch.Instance.CoroutineTip = "埋下矿石";
                yield return new WaitUntil(() =>
                {
                    // Ore and rock blobs: iron, copper and silver seeds grow, brown rock spreads
                    // more widely, and every ore and rock type is then wrapped in brown rock by
                    // outline passes before the brown rock is smoothed.
                    RandomAndExpand(minebase_iron, World.RandomRange(0, SizeScale + 1), World.RandomRange(1, SizeScale + 1), 13 + SizeScale * World.RandomRange(1, 4), 0, 3, CheckConNoBorn, null);
                    RandomAndExpand(minebase_coppern, World.RandomRange(0, SizeScale + 1), World.RandomRange(1, SizeScale + 1), 13 + SizeScale * World.RandomRange(1, 4), 0, 3, CheckConNoBorn, null);
                    RandomAndExpand(minebase_silver, World.RandomRange(0, SizeScale + 1), World.RandomRange(1, SizeScale + 1), 13 + SizeScale * World.RandomRange(1, 4), 0, 3, CheckConNoBorn, null);
                    RandomAndExpand(RockBrown_stone, World.RandomRange(2, SizeScale + 1), SizeScale + 1, 13 + SizeScale * 4, 0, 3, CheckConNoBorn, null);
                    for (int i = 1; i < 3; i++)
                        OutLine(stones[i], RockBrown_stone, 1, 50 + 12 * SizeScale, 0, CheckConNoBorn);
                    OutLine(minebase_iron, RockBrown_stone, 1, 50 + 12 * SizeScale, 0, CheckConNoBorn);
                    OutLine(minebase_coppern, RockBrown_stone, 1, 50 + 12 * SizeScale, 0, CheckConNoBorn);
                    OutLine(minebase_silver, RockBrown_stone, 1, 50 + 12 * SizeScale, 0, CheckConNoBorn);
                    OutLine(minebase_iron, RockBrown_stone, World.RandomRange(1, 2), 8 + 8 * SizeScale, 0, CheckConNoBorn);
                    OutLine(minebase_coppern, RockBrown_stone, World.RandomRange(1, 2), 8 + 8 * SizeScale, 0, CheckConNoBorn);
                    OutLine(minebase_silver, RockBrown_stone, World.RandomRange(1, 2), 8 + 8 * SizeScale, 0, CheckConNoBorn);
                    for (int i = 0; i < 3; i++)
                        OutLine(stones[i], RockBrown_stone, World.RandomRange(1, SizeScale), 8 + 8 * SizeScale, 0, CheckConNoBorn);
                    Optimize(RockBrown_stone, 2, 9, 1, CheckConNoBorn);
                    return true;
                });

                // Filter for the stone-land rims below; it rejects iron, copper, silver, brown and
                // gray helper cells, so the rims form around that rock without replacing it.
                Func<TerrainMakeData, bool> CheckCon2 = (TerrainMakeData data) =>
                    !(data.terrain == minebase_iron
                      || data.terrain == minebase_coppern
                      || data.terrain == minebase_silver
                      || data.terrain == RockBrown_stone
                      || data.terrain == RockGray_stone
                      || data.terrain == RockMarble_stone && !map.BornSpace.Contains(data.key) && !bornLine.Contains(data.key));

                GameWatch.Instance.CoroutineTip = "生成星辰日月";
                yield return new WaitUntil(() =>
                {
                    // Each rock and ore type gets a 30% stone-land rim; stone land then spreads a
                    // little over soil and is smoothed.
                    OutLine(RockBrown_stone, stoneland, 1, 30, 0, CheckCon2);
                    OutLine(minebase_iron, stoneland, 1, 30, 0, CheckCon2);
                    OutLine(minebase_silver, stoneland, 1, 30, 0, CheckCon2);
                    OutLine(minebase_coppern, stoneland, 1, 30, 0, CheckCon2);
                    OutLine(RockBrown_stone, stoneland, 1, 30, 0, CheckCon2);
                    OutLine(stoneland, stoneland, 1, 5, 0, CheckCon);
                    Optimize(stoneland, 2, 9, 1, CheckCon);
                    return true;
                });

                GameWatch.Instance.CoroutineTip = "生成大地土壤";
                yield return new WaitUntil(() =>
                {
                    // Soil variety: ling soil patches ringed by wetland, then extra mud, fertile
                    // and wetland patches over soil types. The last two passes touch only plain
                    // soil, wetting soil near fertile ground at 2% and smoothing wetland into
                    // soil.
                    RandomAndExpand(lingsoil, SizeScale, 6, 33, 5, 3, CheckCon, null);
                    // The wetland ring accepts any cell that is not ling soil, water and rock
                    // included.
                    OutLine(lingsoil, wetland, 1, 100, 0, (TerrainMakeData data) => data.terrain != lingsoil);
                    OutLine(wetland, wetland, 1, 90, 0, (TerrainMakeData data) => data.terrain != lingsoil);
                    OutLine(wetland, wetland, 1, 5, 0, CheckCon);
                    Optimize(wetland, 2, 9, 1, CheckCon);
                    OutLine(mud, mud, 1, 10, 0, CheckCon);
                    Optimize(mud, 2, 9, 1, CheckCon);
                    RandomAndExpand(mud, 5, 3, 20, 5, 3, CheckCon, null);
                    RandomAndExpand(fertilesoil, 5, 3, 20, 5, 3, CheckCon, null);
                    RandomAndExpand(wetland, 5, 3, 20, 5, 3, CheckCon, null);
                    OutLine(fertilesoil, wetland, 2, 2, 0, (TerrainMakeData data) => data.terrain == soildef);
                    Optimize(wetland, 2, 9, 1, (TerrainMakeData data) => data.terrain == soildef);
                    return true;
                });

                GameWatch.Instance.CoroutineTip = "埋下灵脉";
                yield return new WaitUntil(() =>
                {
                    // Records keys by name for MakeSpecials and MakeLingStone: mine-helper cells
                    // under their Mine name, other cells under their terrain Name, and only names
                    // in saveTerrain.
                    foreach (int key in MGDM.GetExistDataKeys())
                    {
                        TerrainMakeData data = MGDM.GetGridData(key, null);
                        string terrainName = data.terrain.Name;
                        TerrainMineHelper mine = data.terrain as TerrainMineHelper;
                        if (mine != null)
                            terrainName = mine.Mine;
                        if (!saveTerrain.Contains(terrainName))
                            continue;

                        List<int> keys;
                        if (!m_mapTempTerrainMap.TryGetValue(terrainName, out keys))
                        {
                            keys = new List<int>();
                            m_mapTempTerrainMap[terrainName] = keys;
                        }
                        keys.Add(key);
                    }
                    return true;
                });

                GameWatch.Instance.CoroutineTip = "喝杯水";
                // MakeSpecials runs directly rather than inside WaitUntil; it must follow the
                // recording stage, which it reads, and come before applying terrain, since it
                // edits only the working grid.
                MakeSpecials(map);
                yield return new WaitUntil(() =>
                {
                    // SizeScale is passed as the number of ling sources.
                    MakeLingStone(SizeScale, map);
                    return true;
                });
            }

            GameWatch.Instance.CoroutineTip = "偷埋宝藏";
            yield return new WaitUntil(() =>
            {
                // Writes the working grid to the map. Non-abstract terrain is set as is; abstract
                // terrain is cast to TerrainMineHelper, its Mine thing is added at the key, and
                // its Ground, if any, is laid beneath.
                foreach (int key in MGDM.GetExistDataKeys())
                {
                    TerrainMakeData data = MGDM.GetGridData(key, null);
                    if (!data.terrain.Abstract)
                    {
                        map.Terrain.SetTerrain(key, data.terrain, false, null, g_emThingDir.Down);
                    }
                    else
                    {
                        TerrainMineHelper mine = (TerrainMineHelper)data.terrain;
                        ThingMgr.Instance.AddPlantThing(key, mine.Mine, map);
                        if (mine.Ground != null)
                            map.Terrain.SetTerrain(key, mine.Ground, false, null, g_emThingDir.Down);
                    }
                }
                return true;
            });

            if (!GameMain.Instance.TestMap)
            {
                GameWatch.Instance.CoroutineTip = "推演灵气流动";
                yield return new WaitUntil(() =>
                {
                    // Runs map.Size / 2 ling updates so ling has spread before MakePlant reads
                    // GetLing and GetAllLing.
                    for (int i = 0; i < map.Size / 2; i++)
                        map.Ling.UpdateAll(true, 2f);
                    return true;
                });

                yield return MakePlant(map);

                // NoMonster ends generation after plants, skipping the second ling pass and the
                // animals.
                if (GameMain.Instance.NoMonster)
                    yield break;

                GameWatch.Instance.CoroutineTip = "推演星辰变化";
                yield return new WaitUntil(() =>
                {
                    // A further map.Size / 4 updates, with argument 5 instead of 2, before animals
                    // are placed.
                    for (int i = 0; i < map.Size / 4; i++)
                        map.Ling.UpdateAll(true, 5f);
                    return true;
                });

                GameWatch.Instance.CoroutineTip = "可爱的动物";
                yield return MakeAnimals(map, SizeScale);
            }
        }

        /// <summary>
        /// Places each biome animal Count * SizeScale times, testing cells in the working grid,
        /// where ore cells still hold abstract mine helpers. A pick fails on terrain outside
        /// animal.Terrains (or, with no list, non-ground terrain), on abstract terrain, or inside
        /// m_bornSpace, and the slot is retried. After 50 failures in a row the slot is used
        /// anyway, but the spawn below still needs PathCost under 100, no mine helper and a key
        /// outside m_bornSpace.
        /// </summary>
        private System.Collections.IEnumerator MakeAnimals(Map map, float SizeScale)
        {
            if (Biomedef.Animals == null)
                yield break;

            foreach (BiomeAnimalData animal in Biomedef.Animals)
            {
                int failCount = 0;
                for (int n = 0; n < animal.Count * SizeScale; n++)
                {
                    int key = World.RandomRange(1, GridMgr.Inst.GridCount);
                    TerrainMakeData data = MGDM.GetGridData(key, null);
                    bool unfit = (animal.Terrains != null && !animal.Terrains.Contains(data.terrain.Name))
                        || (animal.Terrains == null && data.terrain.TerrainType != g_emTerrainType.Ground)
                        || data.terrain.Abstract
                        || m_bornSpace.Contains(key);
                    if (unfit)
                    {
                        failCount++;
                        if (failCount < 50)
                        {
                            n--;
                            continue;
                        }
                    }
                    failCount = 0;

                    if (data.terrain.PathCost < 100 && !(data.terrain is TerrainMineHelper) && !m_bornSpace.Contains(key))
                        ThingMgr.Instance.AddNpc(animal.AnimalName, key, map, g_emFightCamp.None);

                    // Clusters run whether or not the centre animal spawned: within ClusterRadius,
                    // a number of extra animals drawn again each pass, about 0.5 to 1.1 times
                    // ClusterCount, each on a random nearby cell that passes the same tests.
                    // Misfits are skipped without retry.
                    if (animal.ClusterRadius > 0)
                    {
                        List<int> around = GridMgr.Inst.GetAroundGrid(key, animal.ClusterRadius, false);
                        for (int i = 0; i < World.RandomRange(0.5f, 1.1f) * animal.ClusterCount; i++)
                        {
                            int clusterKey = around[World.RandomRange(0, around.Count)];
                            TerrainMakeData clusterData = MGDM.GetGridData(clusterKey, null);
                            bool clusterUnfit = (animal.Terrains != null && !animal.Terrains.Contains(clusterData.terrain.Name))
                                || (animal.Terrains == null && clusterData.terrain.TerrainType != g_emTerrainType.Ground)
                                || clusterData.terrain.Abstract
                                || m_bornSpace.Contains(clusterKey);
                            if (clusterUnfit)
                                continue;
                            if (clusterData.terrain.PathCost >= 100 || clusterData.terrain is TerrainMineHelper)
                                continue;
                            ThingMgr.Instance.AddNpc(animal.AnimalName, clusterKey, map, g_emFightCamp.None);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Picks count cells from the recorded ore keys and adds a ling source of 197 at each; a
        /// draw naming a source with no recorded cells simply draws again. A count of 4 becomes 7
        /// picks. With count 2 to 6, a candidate with sqrDistance under 4096, i.e. 64 squared, from
        /// an earlier pick is rejected; with 0 or 1 only the same cell is rejected. After 100
        /// rejections in a row the spacing test is skipped and the next candidate is taken.
        /// </summary>
        private void MakeLingStone(int count, Map map)
        {
            int remaining = count;
            if (remaining == 4)
                remaining = 7;

            float[] minSqrDistance = new float[] { 0f, 0f, 4096f, 4096f, 4096f, 4096f, 4096f };
            string[] sources = new string[] { "IronOre", "CopperOre", "SilverOre", "DepthWater", "DepthDepthWater" };
            List<int> chosen = new List<int>();
            int retries = 0;
            while (remaining > 0)
            {
                string source = sources[World.RandomRange(0, sources.Length)];
                List<int> keys;
                if (m_mapTempTerrainMap.TryGetValue(source, out keys))
                {
                    int candidate = keys[World.RandomRange(0, keys.Count)];
                    if (retries < 100)
                    {
                        bool tooClose = false;
                        foreach (int existing in chosen)
                        {
                            if (existing == candidate || GridMgr.Inst.sqrDistance(existing, candidate) < minSqrDistance[count])
                            {
                                tooClose = true;
                                break;
                            }
                        }
                        if (tooClose)
                        {
                            retries++;
                            continue;
                        }
                    }
                    chosen.Add(candidate);
                    remaining--;
                    retries = 0;
                }
            }

            foreach (int key in chosen)
                map.Ling.AddLingSource(new List<int>() { key }, 197f);
        }

        /// <summary>
        /// Applies the biome's specials to recorded cells, swapping the helper in the working grid
        /// for a new one whose Mine is special.Name and whose Ground is kept. Replace picks Param
        /// random keys from the Source list, possibly the same key twice; RandomReplace tests each
        /// key at rate Param / 1000, e.g. Param 25 gives 2.5%. Sources with no recorded cells are
        /// skipped, and the recorded lists stay unchanged, so MakeLingStone may still pick replaced
        /// cells. Any other type fails the assert.
        /// </summary>
        private void MakeSpecials(Map map)
        {
            if (Biomedef.Specials == null)
                return;

            for (int i = 0; i < Biomedef.Specials.Count; i++)
            {
                BiomeSpecialData special = Biomedef.Specials[i];
                if (special.Type == g_emBiomePlaceType.Replace)
                {
                    List<int> keys;
                    if (!m_mapTempTerrainMap.TryGetValue(special.Source, out keys))
                        continue;
                    for (int n = 0; n < special.Param; n++)
                    {
                        TerrainMakeData data = MGDM.GetGridData(keys[World.RandomRange(0, keys.Count)], null);
                        data.terrain = new TerrainMineHelper() { Mine = special.Name, Ground = ((TerrainMineHelper)data.terrain).Ground };
                    }
                }
                else if (special.Type == g_emBiomePlaceType.RandomReplace)
                {
                    float rate = special.Param / 1000f;
                    List<int> keys;
                    if (!m_mapTempTerrainMap.TryGetValue(special.Source, out keys))
                        continue;
                    for (int n = 0; n < keys.Count; n++)
                    {
                        TerrainMakeData data = MGDM.GetGridData(keys[n], null);
                        if (World.RandomRate(rate))
                            data.terrain = new TerrainMineHelper() { Mine = special.Name, Ground = ((TerrainMineHelper)data.terrain).Ground };
                    }
                }
                else
                {
                    GException.G_Assert(false, null);
                }
            }
        }

        /// <summary>
        /// For each biome plant, plans placements into MGDM_Plant; a final pass then turns every
        /// plan into a PlantThing. Random type rolls each cell from key 1 up; Cluster type calls
        /// PutPlant twice, half of Param at random cells and half at ling cells; Replace asserts,
        /// and other types are ignored.
        /// </summary>
        private System.Collections.IEnumerator MakePlant(Map map)
        {
            if (Biomedef.Plants == null)
                yield break;

            for (int i = 0; i < Biomedef.Plants.Count; i++)
            {
                BiomePlantData data = Biomedef.Plants[i];
                if (data.Type == g_emBiomePlaceType.Random)
                {
                    ThingDef plant = ThingMgr.Instance.GetDef(g_emThingType.Plant, data.PlantName);
                    GameWatch.Instance.CoroutineTip = "放点" + plant.ThingName;
                    yield return new WaitUntil(() =>
                    {
                        // A cell qualifies if its terrain allows the sow kind, its Fertility
                        // exceeds FertilityMin and its tags match. The chance is Param × (1 +
                        // Fertility + ling / 100) out of 1000, with ling ignored when LoveLing is
                        // 0: Param 5, Fertility 1, ling 100 gives 15, about 1.5%. A later plant
                        // overwrites an earlier plan at the same key.
                        for (int key = 1; key < GridMgr.Inst.GridCount; key++)
                        {
                            TerrainMakeData cell = MGDM.GetGridData(key, null);
                            if (!cell.terrain.CheckVaild(plant.Plant.SowPlaceKind)
                                || cell.terrain.Fertility <= plant.Plant.FertilityMin
                                || !cell.terrain.TagData.CheckTagString(plant.Plant.SowPlaceTag))
                                continue;

                            float ling = map.Ling.GetLing(key);
                            if (data.LoveLing == 0)
                                ling = 0f;
                            float roll = World.RandomRange(0f, 1000f);
                            if (roll <= data.Param * (1f + cell.terrain.Fertility + ling * 0.01f))
                            {
                                // Growth is a random value from 10 × Fertility to 100, capped by
                                // 100 + ling / 5, which is never below 100 while ling is not
                                // negative.
                                MGDM_Plant.SetGridData(key, new TerrainPlantData()
                                {
                                    name = data.PlantName,
                                    growpogress = Mathf.Min(100f + ling / 5f, World.RandomRange(10f * cell.terrain.Fertility, 100f))
                                });
                            }
                        }
                        return true;
                    });
                }
                else if (data.Type == g_emBiomePlaceType.Cluster)
                {
                    ThingDef plant = ThingMgr.Instance.GetDef(g_emThingType.Plant, data.PlantName);
                    GameWatch.Instance.CoroutineTip = "播种" + plant.ThingName;
                    yield return new WaitUntil(() =>
                    {
                        PutPlant(data.PlantName, (int)(data.Param / 2f), map, false);
                        return true;
                    });
                    GameWatch.Instance.CoroutineTip = plant.ThingName + "成长";
                    yield return new WaitUntil(() =>
                    {
                        PutPlant(data.PlantName, (int)(data.Param / 2f), map, true);
                        return true;
                    });
                }
                else if (data.Type == g_emBiomePlaceType.Replace)
                {
                    GException.G_Assert(false, null);
                }
            }

            GameWatch.Instance.CoroutineTip = "推演万物生长";
            yield return new WaitUntil(() =>
            {
                // Walks keys downward to 1. High plants in map.BornSpace are dropped unless the
                // roll is 0 or 1. Each thing is created at key 0 and moved to its cell by
                // SetPostion once its state is set.
                for (int key = GridMgr.Inst.GridCount - 1; key > 0; key--)
                {
                    TerrainPlantData plantData = MGDM_Plant.GetGridData(key, null);
                    if (plantData == null)
                        continue;

                    ThingDef def = ThingMgr.Instance.GetDef(g_emThingType.Plant, plantData.name);
                    if (def.Plant.Kind == g_emPlantKind.HighPlant && map.BornSpace.Contains(key) && World.RandomRange(0, 100) > 1)
                        continue;

                    PlantThing thing = ThingMgr.Instance.AddPlantThing(0, plantData.name, map);
                    // Glowing variants need a glow texture: high plants glow at 5%, low plants on
                    // ling soil at 30%, and both then get 100 ling.
                    if (!string.IsNullOrEmpty(thing.def.Plant.GlowTexPath))
                    {
                        if (thing.def.Plant.Kind == g_emPlantKind.HighPlant && World.RandomRate(0.05f))
                        {
                            thing.GlowPlant = true;
                            thing.AddLing(100f);
                        }
                        if (thing.def.Plant.Kind == g_emPlantKind.LowPlant && MGDM.GetGridData(key, null).terrain == lingsoil && World.RandomRate(0.3f))
                        {
                            thing.GlowPlant = true;
                            thing.AddLing(100f);
                        }
                    }
                    // Progress starts from the plan, and high plants are fully grown 90% of the
                    // time; a fully grown plant gets harvest progress 50 to 100. A harvestable
                    // plant is made fully ripe when a roll from its planned growth to 200 exceeds
                    // 100, about 62% for growth 40.
                    thing.GrowProgress = plantData.growpogress;
                    if (thing.def.Plant.Kind == g_emPlantKind.HighPlant && World.RandomRate(0.9f))
                        thing.GrowProgress = 100f;
                    if (thing.GrowProgress == 100f)
                        thing.HarvestProgress = World.RandomRange(50f, 100f);
                    if (thing.def.Harvest.HarvestItems != null && thing.def.Harvest.HarvestItems.Count > 0 && World.RandomRange(plantData.growpogress, 200f) > 100f)
                    {
                        thing.GrowProgress = 100f;
                        thing.HarvestProgress = 100f;
                    }
                    thing.SetPostion(key, false, true);
                    thing.UpdateSize(false);
                }
                return true;
            });
        }

        /// <summary>
        /// Creates the plan entry on first use, otherwise overwrites name and growth, so the last
        /// plant set on a cell wins.
        /// </summary>
        private void SetPlant(int key, string plant, float growpogress)
        {
            TerrainPlantData data = MGDM_Plant.GetGridData(key, null);
            if (data == null)
            {
                data = new TerrainPlantData();
                MGDM_Plant.SetGridData(key, data);
            }
            data.name = plant;
            data.growpogress = growpogress;
        }

        /// <summary>
        /// Places ClusterCount centres on random keys, or on keys from map.Ling.GetAllLing when
        /// nearLing. A centre must pass the same sow tests as random placement; a miss retries the
        /// slot until 50 misses pile up, after which each further miss uses up its slot until a hit
        /// resets the count. Growth is min(100, random from HarvestValueMin × 50 + 10 × Fertility
        /// to 100), e.g. 35 to 100 for HarvestValueMin 0.5 and Fertility 1. Cluster members need
        /// only Fertility above 0 and reuse the centre's fertility for growth.
        /// </summary>
        private void PutPlant(string name, int ClusterCount, Map map, bool nearLing = false)
        {
            int failCount = 0;
            ThingDef def = ThingMgr.Instance.GetDef(g_emThingType.Plant, name);
            List<int> lingKeys = map.Ling.GetAllLing();
            for (int n = 0; n < ClusterCount; n++)
            {
                int key;
                if (nearLing)
                    key = lingKeys[World.RandomRange(0, lingKeys.Count)];
                else
                    key = World.RandomRange(1, GridMgr.Inst.GridCount);

                TerrainMakeData data = MGDM.GetGridData(key, null);
                if (!data.terrain.CheckVaild(def.Plant.SowPlaceKind)
                    || data.terrain.Fertility <= def.Plant.FertilityMin
                    || !data.terrain.TagData.CheckTagString(def.Plant.SowPlaceTag))
                {
                    failCount++;
                    if (failCount < 50)
                        n--;
                    continue;
                }

                failCount = 0;
                SetPlant(key, def.Name, Mathf.Min(100f, World.RandomRange(def.Harvest.HarvestValueMin * 50f + 10f * data.terrain.Fertility, 100f)));
                if (def.Plant.WildClusterRadius > 0)
                {
                    List<int> around = GridMgr.Inst.GetAroundGrid(key, def.Plant.WildClusterRadius, false);
                    for (int i = 0; i < World.RandomRange(def.Plant.WildClusterSizeRangemin, def.Plant.WildClusterSizeRangemax); i++)
                    {
                        int clusterKey = around[World.RandomRange(0, around.Count)];
                        TerrainMakeData clusterData = MGDM.GetGridData(clusterKey, null);
                        if (!clusterData.terrain.CheckVaild(def.Plant.SowPlaceKind)
                            || clusterData.terrain.Fertility <= 0f
                            || !clusterData.terrain.TagData.CheckTagString(def.Plant.SowPlaceTag))
                            continue;
                        SetPlant(clusterKey, def.Name, Mathf.Min(100f, World.RandomRange(def.Harvest.HarvestValueMin * 50f + 10f * data.terrain.Fertility, 100f)));
                    }
                }
            }
        }

        public void ApplyData()
        {
        }

        /// <summary>
        /// Draws a vein of size cells by walking consecutive entries of m_lisMineDir from a random
        /// index, jumping to a new random index at the end of the list, and painting a random
        /// neighbour of each entry with def when con allows. Every def cell in the grid then gets a
        /// 4% outline of width w. Needs a non-empty m_lisMineDir.
        /// </summary>
        private void RandomLineFromMineDir(int w, int size, TerrainDef def, Func<TerrainMakeData, bool> con = null)
        {
            int index = World.RandomRange(0, m_lisMineDir.Count);
            for (int n = 0; n < size; n++)
            {
                if (index >= m_lisMineDir.Count)
                    index = World.RandomRange(0, m_lisMineDir.Count);
                int key = m_lisMineDir[index];
                index++;
                List<int> neighbors = GridMgr.Inst.GetNeighbor(key);
                key = neighbors[World.RandomRange(0, neighbors.Count)];
                TerrainMakeData data = MGDM.GetGridData(key, null);
                if (con == null || con(data))
                    data.terrain = def;
            }
            OutLine(def, def, w, 4, 0, con);
        }

        /// <summary>
        /// Draws a jittered line from a random cell: each step takes the cell GetGrid gives in the
        /// current direction, drawn from RandomRange(1, 8), offsets it by a small random amount on
        /// each axis and moves there. An invalid key picks a new direction; a cell con rejects is
        /// skipped without moving. The collected cells are painted, then every def cell gets a 60%
        /// outline of width w and smoothing at 3 to 9 neighbours.
        /// </summary>
        private void RandomLine(int w, int size, TerrainDef def, Func<TerrainMakeData, bool> con = null)
        {
            List<int> line = new List<int>();
            int x = World.RandomRange(0, Width);
            int y = World.RandomRange(0, Height);
            line.Add(GridMgr.Inst.P2Key(x, y, false));
            int dir = World.RandomRange(1, 8);
            for (int n = 0; n < size; n++)
            {
                int key = GridMgr.Inst.GetGrid(x, y, (g_emGridDir)dir);
                int[] pos = GridMgr.Inst.Key2P(key);
                pos[0] += World.RandomRange(-1, 1);
                pos[1] += World.RandomRange(-1, 1);
                key = GridMgr.Inst.P2Key(pos[0], pos[1], false);
                if (!MGDM.IsVaild(key))
                {
                    dir = World.RandomRange(1, 8);
                    continue;
                }
                TerrainMakeData data = MGDM.GetGridData(key, null);
                if (data != null && con != null && !con(data))
                    continue;
                line.Add(key);
                GridMgr.Inst.Key2P(key, out x, out y);
            }

            foreach (int key in line)
                MGDM.GetGridData(key, null).terrain = def;

            OutLine(def, def, w, 60, 0, con);
            Optimize(def, 3, 9, 1, con);
        }

        /// <summary>
        /// Gives every key from 0 a new cell record holding its key, discarding earlier data;
        /// CheckConNoBorn and GetCount(data, ...) read that stored key.
        /// </summary>
        private void Fill(TerrainDef def)
        {
            for (int key = 0; key < GridMgr.Inst.GridCount; key++)
                MGDM.SetGridData(key, new TerrainMakeData() { terrain = def, key = key });
        }

        /// <summary>
        /// Paints count random cells by coordinates when con allows; repeated picks and rejections
        /// mean fewer than count cells may change.
        /// </summary>
        private void RandomFill(TerrainDef v, int count, Func<TerrainMakeData, bool> con = null)
        {
            for (int n = 0; n < count; n++)
            {
                int x = World.RandomRange(0, Width);
                int y = World.RandomRange(0, Height);
                TerrainMakeData data = MGDM.GetGridData(x, y, null);
                if (con == null || con(data))
                    data.terrain = v;
            }
        }

        /// <summary>
        /// Seeds one cell in a band at 40–70% of Width and 60–70% of Height and returns its key.
        /// Division comes first, so Width 128 gives x from 48 to 84.
        /// </summary>
        private int BornSpaceRandomFill(TerrainDef v)
        {
            int x = World.RandomRange(Width / 10 * 4, Width / 10 * 7);
            int y = World.RandomRange(Height / 10 * 6, Height / 10 * 7);
            MGDM.GetGridData(x, y, null).terrain = v;
            return GridMgr.Inst.P2Key(x, y, false);
        }

        /// <summary>
        /// Seeds at least one def cell with RandomFill, then runs expandcount growth passes: each
        /// def cell, with chance about expandLv in 100, paints every neighbour econ accepts, and
        /// econ defaults to con. Passes alternate between ascending and descending key order;
        /// within a pass, cells painted ahead of the scan can grow again, so alternating keeps
        /// growth from leaning one way. optimisedLv and optimisedcount go to Optimize as the
        /// minimum and maximum neighbour counts.
        /// </summary>
        public void RandomAndExpand(TerrainDef def, int randomcount, int expandcount = 3, int expandLv = 30, int optimisedLv = 5, int optimisedcount = 3, Func<TerrainMakeData, bool> con = null, Func<TerrainMakeData, bool> econ = null)
        {
            if (econ == null)
                econ = con;
            randomcount = Mathf.Max(1, randomcount);
            RandomFill(def, randomcount, con);

            bool forward = true;
            for (int n = 0; n < expandcount; n++)
            {
                if (forward)
                {
                    for (int key = 0; key < GridMgr.Inst.GridCount; key++)
                    {
                        TerrainMakeData data = MGDM.GetGridData(key, null);
                        if (data.terrain != def || World.RandomRange(0, 100) > expandLv)
                            continue;
                        foreach (int neighbor in GridMgr.Inst.GetNeighbor(key))
                        {
                            TerrainMakeData neighborData = MGDM.GetGridData(neighbor, null);
                            if (econ == null || econ(neighborData))
                                neighborData.terrain = def;
                        }
                    }
                }
                else
                {
                    for (int key = GridMgr.Inst.GridCount - 1; key >= 0; key--)
                    {
                        TerrainMakeData data = MGDM.GetGridData(key, null);
                        if (data.terrain != def || World.RandomRange(0, 100) > expandLv)
                            continue;
                        foreach (int neighbor in GridMgr.Inst.GetNeighbor(key))
                        {
                            TerrainMakeData neighborData = MGDM.GetGridData(neighbor, null);
                            if (econ == null || econ(neighborData))
                                neighborData.terrain = def;
                        }
                    }
                }
                forward = !forward;
            }

            if (optimisedLv > 0)
                Optimize(def, optimisedLv, optimisedcount, 1, econ);
        }

        /// <summary>
        /// In each of maxcount rounds, collects every cell that passes con and has between
        /// optimisedmin and optimisedmax def cells in GetAroundGrid radius 1, then paints them all.
        /// Collecting first keeps cells painted in a round from changing the counts within that
        /// round. For example, Optimize(fertilesoil, 2, 4) fills cells with 2 to 4 fertile cells
        /// around them.
        /// </summary>
        private void Optimize(TerrainDef def, int optimisedmin = 3, int optimisedmax = 9, int maxcount = 1, Func<TerrainMakeData, bool> con = null)
        {
            for (int n = 0; n < maxcount; n++)
            {
                List<int> hits = new List<int>();
                for (int key = 0; key < GridMgr.Inst.GridCount; key++)
                {
                    TerrainMakeData data = MGDM.GetGridData(key, null);
                    int count = GetCount(key, 1, def, null);
                    if (count >= optimisedmin && count <= optimisedmax && (con == null || con(data)))
                        hits.Add(key);
                }
                foreach (int key in hits)
                    MGDM.GetGridData(key, null).terrain = def;
            }
        }

        /// <summary>
        /// Paints line around every def cell: each cell DoAroundKey visits within w is painted with
        /// chance lv in 100 when con allows. def cells are listed before any painting, so with line
        /// equal to def a call widens by w only once; key 0 is not listed. maxcount drops per
        /// painted cell and the callback returns false when it reaches 0; every call here passes 0,
        /// which goes negative and sets no limit.
        /// </summary>
        private void OutLine(TerrainDef def, TerrainDef line, int w = 1, int lv = 100, int maxcount = 0, Func<TerrainMakeData, bool> con = null)
        {
            List<int> found = new List<int>();
            for (int key = GridMgr.Inst.GridCount - 1; key > 0; key--)
            {
                if (MGDM.GetGridData(key, null).terrain == def)
                    found.Add(key);
            }

            foreach (int key in found)
            {
                GridMgr.Inst.DoAroundKey(key, w, (int index, int node) =>
                {
                    if (World.RandomRange(0, 100) > lv)
                        return true;
                    TerrainMakeData data = MGDM.GetGridData(node, null);
                    if (con == null || con(data))
                    {
                        data.terrain = line;
                        maxcount--;
                        if (maxcount == 0)
                            return false;
                    }
                    return true;
                });
            }
        }

        private int GetCount(TerrainMakeData data, int r, TerrainDef def = null, Func<TerrainMakeData, bool> con = null)
        {
            return GetCount(data.key, r, def, con);
        }

        /// <summary>
        /// Counts cells from GetAroundGrid(key, r) that match def and con, where a null def or con
        /// matches any cell.
        /// </summary>
        private int GetCount(int key, int r, TerrainDef def = null, Func<TerrainMakeData, bool> con = null)
        {
            int count = 0;
            foreach (int around in GridMgr.Inst.GetAroundGrid(key, r, false))
            {
                TerrainMakeData data = MGDM.GetGridData(around, null);
                if ((def == null || data.terrain == def) && (con == null || con(data)))
                    count++;
            }
            return count;
        }

        /// <summary>
        /// Working record for one cell: its key and the terrain chosen so far, which may be a
        /// TerrainMineHelper.
        /// </summary>
        public class TerrainMakeData
        {
            public int key;
            public TerrainDef terrain;
        }

        /// <summary>
        /// Plant plan for one cell: name and growth are set during planning and read by the final
        /// pass of MakePlant.
        /// </summary>
        public class TerrainPlantData
        {
            public int key;
            public string name;
            public float growpogress;
            public float harvestpogress;
        }
    }
}
