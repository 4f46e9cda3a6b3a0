/*
 * Debug tooling: builds a GM menu tree in Roots, shares that list with Wnd_GM, and gives its
 * leaves actions that spawn items, buildings or an NPC, or that trigger a story or unlock a place.
 * GameStart seeds a new test map, OnGUI prints readings for the grid under the mouse, and ShowMenu
 * draws Roots as IMGUI buttons. Menu actions keep the last spawned objects and the last place and
 * story in fields, and the story leaf reuses the place that the place leaf found.
 */
using DarkTonic.MasterAudio;
using System;
using System.Collections.Generic;
using UnityEngine;
using ObnoVo.Fight;

namespace ObnoVo
{
    public class TestManager : IManagerModule
    {
        private string[] BeginItems = new string[] { "Item_RoughWoodBlock", "Item_IronBlock:20", "Item_Water:40", "Item_Cake:40", "Item_GrayRock:20", "Item_Healroot:10" };
        private string[] TestBuilding = new string[] { };
        private string[] TestPlant = new string[] { };
        /// <summary>
        /// Handed to Wnd_GM by reference in Init, so that window sees every later change to this
        /// list.
        /// </summary>
        public List<GM_MenuData> Roots = new List<GM_MenuData>();

        public TestManager()
        {
        }

        private ItemThing item;
        private PlantThing grass;
        private AreaBase area;
        private BuildingThing building;
        private Npc npc;
        private Npc npc2;
        private Npc npc3;
        private Npc npc4;

        private Thing atktarget;

        private GM_MenuData CurMenuData;
        private int CurMenuDataIndex;
        private bool showdebug = false;

        private Vector2 Scroll;

        /// <summary>
        /// Clicking the open menu again closes it; otherwise the clicked menu becomes the open one.
        /// obj must be a boxed int, which ShowMenu supplies as the button index.
        /// </summary>
        void ShowChild(GM_MenuData md, object obj)
        {
            if (CurMenuData == md)
            {
                CurMenuData = null;
                CurMenuDataIndex = 0;
                return;
            }

            CurMenuData = md;
            CurMenuDataIndex = (int)obj;
        }


        public override void Init()
        {
            // InitMenu adds the building, NPC, story and place menus first; the item menu is
            // inserted at index 0 afterwards, so it is drawn first.
            InitMenu();

            // The window gets the same List instance, so the insert below also shows there.
            Wnd_GM.Instance.Roots = this.Roots;

            GM_MenuData buy = new GM_MenuData("刷道具", null);
            foreach (var item in ThingMgr.Instance.m_mapThingDefs[2])
            {
                // Definitions whose key ends in "Base" are left out of the menu.
                if (item.Key.EndsWith("Base"))
                {
                    continue;
                }
                // The key travels as the child's param. The action looks the definition up again
                // and drops one full MaxStack stack on a random RandomBronGrid cell.
                buy.AddChild(ThingMgr.Instance.GetDef(g_emThingType.Item, item.Key).ThingName, (md) =>
                {
                    ThingDef define = ThingMgr.Instance.GetDef(g_emThingType.Item, (string)md.param);
                    WorldMgr.Instance.curWorld.map.DropItems(define.Name, null, define.MaxStack, WorldMgr.Instance.curWorld.map.RandomBronGrid(), true, true, 0f, -1f, false);
                }, item.Key);
            }
            this.Roots.Insert(0, buy);
        }

        NpcBodyData.NpcDamage d1;
        NpcBodyData.NpcDamage d2;

        private string lastplace;

        private string laststory;

        public void GameStart()
        {
            WorldMgr mgr = WorldMgr.Instance;
            // Runs only for a new game on a test map, so loaded saves keep their contents.
            if (GameMain.Instance.LoadGame == false && GameMain.Instance.TestMap && GameMain.Instance.LoadGame == false)
            {
                foreach (var item in TestBuilding)
                {
                    BuildingThing b = ThingMgr.Instance.AddBuildingThing(mgr.curWorld.map.RandomBronGrid(), item, mgr.curWorld.map, null, g_emThingDir.Down, g_emFightCamp.None, null);
                    // Each building is placed on a random grid and finished at once with
                    // BuildFinish(false).
                    b.BuildFinish(false);
                }

                foreach (var item in TestPlant)
                {
                    PlantThing plant = ThingMgr.Instance.AddPlantThing(mgr.curWorld.map.RandomBronGrid(), item, mgr.curWorld.map);
                    // Plants are set fully grown with harvest progress at 99, then redrawn so the
                    // map shows the new state.
                    plant.GrowProgress = 100f;
                    plant.HarvestProgress = 99f;
                    plant.Draw();
                }

                if (GameMain.Instance.TestItem)
                {
                    // Reads the same definition table as the item menu, and drops one full stack
                    // of each definition whose name doesn't end in "Base".
                    Dictionary<string, ThingDef> itemdef = ThingMgr.Instance.m_mapThingDefs[2];

                    foreach (var item in itemdef)
                    {
                        ThingDef def = item.Value;
                        if (def.Name.EndsWith("Base"))
                        {
                            continue;
                        }
                        ThingDef define = ThingMgr.Instance.GetDef(g_emThingType.Item, def.Name);

                        WorldMgr.Instance.curWorld.map.DropItems(def.Name, null, define.MaxStack, WorldMgr.Instance.curWorld.map.RandomBronGrid(), true, true, 0f, -1f, false);
                    }
                }
            }
        }

        public override void Destroy()
        {

        }

        private void ShowMenu()
        {
            float menux = 200;
            float menuy = 0;

            // Root buttons are 80 by 20 at x 200 and 25 pixels apart, so the root at index 2 sits
            // at y 50.
            for (int i = 0; i < this.Roots.Count; i++)
            {
                GM_MenuData md = this.Roots[i];


                if (GUI.Button(new Rect(menux, menuy + i * 25, 80, 20), md.name))
                {
                    if (md.Action != null)
                    {
                        md.Action(md);
                    }
                    else
                    {
                        // A root without an action opens or closes its child list.
                        ShowChild(md, i);
                    }
                }
            }

            if (this.CurMenuData != null && this.CurMenuData.Childs != null)
            {
                // The child list is laid out with GUILayout inside a scroll view, and Scroll keeps
                // its position between frames.
                this.Scroll = GUILayout.BeginScrollView(this.Scroll);
                for (int i = 0; i < this.CurMenuData.Childs.Count; i++)
                {
                    GM_MenuData md = this.CurMenuData.Childs[i];

                    if (GUILayout.Button(md.name))
                    {
                        if (md.Action != null)
                        {
                            md.Action(md);
                        }
                        else
                        {
                            // A child without an action replaces the open menu instead of nesting
                            // under it.
                            ShowChild(md, i);
                        }
                    }
                }
                GUILayout.EndScrollView();
            }
        }

        public void OnGUI()
        {
            if (GameMain.Instance.ShowDebug)
            {
                // The grid key under the mouse; the detailed rows below are drawn only when the
                // map reports this key as valid.
                int key = UI_WorldLayer.Instance.MouseGridKey;
                Map map = WorldMgr.Instance.curWorld.map;

                GUILayout.BeginArea(new Rect(200, 0, 500, 500));
                GUILayout.Label(string.Concat(new object[]
                {
                    "Days:",
                    WorldMgr.Instance.curWorld.DayCount,
                    " Hour:",
                    WorldMgr.Instance.curWorld.DayHour,
                    "Frame:",
                    WorldMgr.Instance.curWorld.FrameCount
                }), new GUILayoutOption[0]);

                if (map.KeyVaild(key))
                {
                    GUILayout.Label(GameMain.Instance.GetFPS().ToString() + " LockScore:" + SchoolMgr.Instance.UnLockScore + " Food:" + World.Instance.Warehouse.FoodCount, new GUILayoutOption[0]);
                    // W/FW and Cost/FCost show CheckGridWalkAble and GetNodeWalkCost with their
                    // second argument false and then true.
                    GUILayout.Label(
                    string.Concat(new object[]
                    {
                        key.ToString(),
                        " W:",
                        map.CheckGridWalkAble(key, false),
                        " FW:",
                        map.CheckGridWalkAble(key, true),
                        " Cost:",
                        map.GetNodeWalkCost(key, false),
                        " FCost:",
                        map.GetNodeWalkCost(key, true),
                        " Lock:",
                        map.Effect.GetEffect(key, g_emMapEffectKind.MoveLock, 0, false)
                    }), new GUILayoutOption[0]);
                    GUILayout.Label(string.Concat(new object[]
                    {
                        "PathFlag:",
                        map.pathTouchFog.GetFlagNodeKey(key),
                        map.CheckDatakeyWalkAbleFog(key),
                        ",",
                        map.pathTouch.GetFlagNodeKey(key),
                        map.CheckDatakeyWalkAble(key)
                    }), new GUILayoutOption[0]);
                    GUILayout.Label(GridMgr.Inst.Key2P(key)[0] + "," + GridMgr.Inst.Key2P(key)[1], new GUILayoutOption[0]);
                    GUILayout.Label(string.Format("季节:{0} 温度:{1:N2} 光照:{2}%", map.World.Weather.GetSeason().ToString(), map.GetTemperature(key), map.GetLight(key)), new GUILayoutOption[0]);
                    GUILayout.Label(string.Format("美观:{0:N2} 平美:{1:N2} 雪:{2} HOT:{3}", map.GetBaseBeauty(key), map.GetBeauty(key, true), map.Snow.GetSnow(key), map.IsHotPoint(key)), new GUILayoutOption[0]);
                    GUILayout.Label(MapRender.Instance.Fog.GetFogValue(UI_WorldLayer.Instance.MousePostion).ToString(), new GUILayoutOption[0]);
                    string s = string.Empty;
                    float[] kinds = map.GetElementProportion(key);
                    // Walks every element kind from None to Chaos inclusive and indexes the
                    // proportion array by the enum value, so the array needs an entry for each
                    // kind; a proportion of 0.25 prints as 25.00%.
                    for (g_emElementKind kind = g_emElementKind.None; kind <= g_emElementKind.Chaos; kind++)
                    {
                        float power = map.GetElementPower(key, kind);
                        s += string.Format("{0}:{1:N2}% {2:N2}%|", kind, kinds[(int)kind] * 100, power * 100);
                    }
                    GUILayout.Label(string.Format("地表:{3}\n肥沃:{0} 灵气:{1} LA:{4}\n五行:{2}", new object[] { map.GetFertility(key), map.GetLing(key), s, map.Terrain.GetTerrain(key).Name, map.Effect.GetEffect(key, g_emMapEffectKind.LingAddion, 0, false) }), new GUILayoutOption[0]);
                    // Room details are shown only when the grid lies in an area of kind Room.
                    AreaRoom room = AreaMgr.Instance.CheckArea(key, "Room") as AreaRoom;
                    if (room != null)
                    {
                        GUILayout.Label(string.Format("房间: ID:{0} 大小:{1} 墙:{2} 门:{3} 美观:{4} 室温:{5}", new object[] { room.ID, room.m_lisGrids.Count, room.m_lisWalls.Count, room.IsConnected, room.BeautyValue, room.Temperature }), new GUILayoutOption[0]);
                    }
                    GUILayout.Label(World.Instance.Warehouse.GetGroundDEBUG(), new GUILayoutOption[0]);
                }
                GUILayout.EndArea();
            }
        }

        public override void Step(float dt)
        {
            base.Step(dt);
        }

        private void InitMenu()
        {
            GM_MenuData build = new GM_MenuData("建筑", null);
            foreach (var item in ThingMgr.Instance.m_mapThingDefs[4])
            {
                if (item.Key.EndsWith("Base"))
                {
                    continue;
                }
                build.AddChild(ThingMgr.Instance.GetDef(g_emThingType.Building, item.Key).ThingName, (md) =>
                {
                    Map map = WorldMgr.Instance.curWorld.map;
                    // Places the building on a random grid, passing ThingMgr.WoodDef.Name as the
                    // fourth argument, and finishes it at once; the last building made is kept in
                    // building.
                    building = ThingMgr.Instance.AddBuildingThing(map.RandomBronGrid(), (string)md.param, map, ThingMgr.WoodDef.Name, g_emThingDir.Down, g_emFightCamp.None, null);
                    building.BuildFinish(false);
                }, item.Key);
            }
            this.Roots.Add(build);

            this.Roots.Add(new GM_MenuData("NPC", null).AddChild("弟子", (md) =>
            {
                Map map = WorldMgr.Instance.curWorld.map;
                // Makes a random "Human" NPC in the Player camp at a random grid and keeps it in
                // npc.
                npc = NpcRandomMechine.RandomNpc("Human");
                NpcMgr.Instance.AddNpc(npc, map.RandomBronGrid(), map, g_emFightCamp.Player);
            }));

            this.Roots.Add(new GM_MenuData("奇遇", null).AddChild("小故事", (md) =>
            {
                laststory = MapStoryMgr.Instance.RandomStory(g_emExploreKind.Story);
                // Triggered with a random disciple and with lastplace, which stays null until the
                // place menu has unlocked a place.
                MapStoryMgr.Instance.TriggerStorySelection(laststory, WorldMgr.Instance.curWorld.map.Things.RandomNpc((Npc n) => n.IsDisciple), lastplace);
            }));

            this.Roots.Add(new GM_MenuData("地点", null).AddChild("发现地点", (md) =>
            {
                // Picks a random place, passing argument 2, and unlocks it; the place name is kept
                // for the story menu.
                lastplace = PlacesMgr.Instance.RandomPlaceUnOrLock(2);
                PlacesMgr.Instance.UnLockPlace(lastplace, 0, true);
            }));
        }
    }
}
