/*
 * Holds the current World in a singleton manager. Create builds a new world, and Save and Load
 * move it, together with the thing, area, command, fog and render-pool data, through SL_World.
 * AfterLoad and then AfterLoad2 finish a load in stages. Step and Render forward to curWorld, so
 * Create or Load must have set it first.
 */
using DarkTonic.MasterAudio;
using FoW;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
    public class WorldMgr : IManagerModule
    {
        public World curWorld;

        /// <summary>
        /// Set to false in AfterLoad2, once the last load stage has run.
        /// </summary>
        public bool IsLoading;

        public static WorldMgr Instance
        {
            get;
            private set;
        }

        public override void Init()
        {
            // Instance is set in Init and set back to null in Destroy; its setter is private, so
            // only these two places change it.
            Instance = this;
        }

        public override void Save(SL_GAME gamedata)
        {
            SL_World world = new SL_World();
            gamedata.World = world;

            // World.Instance itself goes into the save data, next to each manager's own save data.
            world.world = World.Instance;
            world.thing = ThingMgr.Instance.GetSaveData();
            world.areas = AreaMgr.Instance.GetSaveData();
            world.cmds = CommandMgr.Instance.GetSaveData();
            world.fog = FogOfWar.current.Drawer.GetSaveData();
            RenderPool.Instance.Save(world);
        }

        private void SaveFog()
        {
        }

        public System.Collections.IEnumerator Create()
        {
            GameWatch.Instance.TipTitle = "生成世界";
            curWorld = new World();
            curWorld.GameMode = GameWatch.Instance.Mode;
            curWorld.NewBee = GameWatch.Instance.NewbeeMode;
            curWorld.SaveID = GlobleDataMgr.Instance.GetSaveID();
            curWorld.UserID = GlobleDataMgr.Instance.GetUserKey();
            curWorld.RealMode = GameWatch.Instance.RealMode;
            MapRender.Instance.GetTilemap(g_emTileMapType.PlantBuildingTop).SortMapY = GameMain.Instance.MapSize;
            MapRender.Instance.GetTilemap(g_emTileMapType.PlantBuildingRoof).SortMapY = GameMain.Instance.MapSize;
            PlacesMgr.Instance.MakeRandomPlaces();
            // Random places are generated before the map is made, and the coroutine waits here for
            // MakeMap to finish.
            yield return curWorld.MakeMap(GameMain.Instance.MapSize);
            GameWatch.Instance.CoroutineTip = "开天辟地";
            // The predicate draws the map and returns true on its first check, so the draw runs
            // once.
            yield return new WaitUntil(() =>
            {
                curWorld.map.Draw();
                return true;
            });
            // With QuickBuild set, 11 is passed as the second Start argument instead of 7.
            curWorld.Start(8, GameMain.Instance.QuickBuild ? 11 : 7);

            GameWatch.Instance.CoroutineTip = string.Empty;
        }

        public override System.Collections.IEnumerator Load(SL_GAME gamedata)
        {
            try
            {
                SL_World world = gamedata.World;
                // Areas, then things, then commands are loaded before the World is rebuilt from
                // world.world; after that the map is pointed back at the new World.
                AreaMgr.Instance.LoadSaveData(world.areas);
                ThingMgr.Instance.LoadSaveData(world.thing);
                CommandMgr.Instance.LoadSaveData(world.cmds);
                curWorld = new World(world.world);
                curWorld.map.World = curWorld;
                MapRender.Instance.GetTilemap(g_emTileMapType.PlantBuildingTop).SortMapY = curWorld.map.Size;
                MapRender.Instance.GetTilemap(g_emTileMapType.PlantBuildingRoof).SortMapY = curWorld.map.Size;
                curWorld.map.Draw();
                FogOfWar.current.Drawer.Load(gamedata.World.fog);
                RenderPool.Instance.Load(world);
            }
            catch (System.Exception ex)
            {
                // Any failure is logged and reported through GameWatch.Error as LoadFail, and the
                // coroutine ends without running the remaining steps.
                KLog.Err(ex.ToString());
                GameWatch.Instance.Error = g_emGameError.LoadFail;
                yield break;
            }
            yield break;
        }

        public override void AfterLoad(SL_GAME data)
        {
            // Calls LoadSaveData on the fog drawer here, after Load has already passed the same
            // fog data to Drawer.Load.
            FogOfWar.current.Drawer.LoadSaveData(data.World.fog);
            curWorld.LoadStart();
            ThingMgr.Instance.AfterLoad();
            AreaMgr.Instance.AfterLoad();
            CommandMgr.Instance.AfterLoad();
            RenderPool.Instance.AfterLoad(data.World);

        }

        public override void AfterLoad2(SL_GAME data)
        {
            CommandMgr.Instance.AfterLoad2();
            IsLoading = false;
        }

        public override void Step(float dt)
        {
            curWorld.Step(dt);
        }

        public override void Destroy()
        {
            if (curWorld != null)
            {
                curWorld.Destroy();
            }
            Instance = null;
        }

        public void Render(float dt)
        {
            curWorld.Render(dt);
        }
    }
}
