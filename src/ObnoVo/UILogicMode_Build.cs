/*
 * Implements the build placement mode: OnModeEnter works out which building definition and
 * material to place, or which existing building is being moved, then prepares its rotated
 * footprint, a preview and a head message. While the pointer moves, OnModeStep tints a tile or
 * sprite preview by the result of CheckThing, which adds an owned-count limit to CheckPutDown's
 * per-cell placement rules. A left click places one building after a short delay through
 * Apply2Thing. For non-Single build modes, a drag from OnDragBegin through OnDraging previews a
 * line or rectangle of cells, and OnDragEnd places a building on every cell that passes the check.
 * OnModeLeave hides the preview and clears the overlay tile layers.
 */
using FairyGUI;
using UnityEngine;
using ObnoVo.Fight;

namespace ObnoVo
{
    /// <summary>
    /// 游戏模式.建造
    /// </summary>
    public class UILogicMode_Build : UILogicModeBase
    {
        /// <summary>
        /// Current placement rotation, reset to Down on each entry; it selects the collider
        /// footprint in ChangeDir and is passed to every new building.
        /// </summary>
        private g_emThingDir dir = g_emThingDir.Down;
        private string buildname;
        /// <summary>
        /// 是否正在拖拽
        /// </summary>
        private bool isdraging = false;

        /// <summary>
        /// 起始点
        /// </summary>
        private int beginkey;

        /// <summary>
        /// Map of the current world, fetched on each entry; occupancy, terrain and element queries
        /// go through it.
        /// </summary>
        private Map map;

        /// <summary>
        /// 当前选择的建筑物
        /// </summary>
        private ThingDef def;

        /// <summary>
        /// Footprint of def for the current dir, relative to an anchor key: obstacle cells,
        /// workspace offsets, center and render offset. Rebuilt by ChangeDir.
        /// </summary>
        private CollierData coldata;
        /// <summary>
        /// Read from the definition: Single disables dragging, Line drags a straight run of cells,
        /// and any other mode drags a rectangle.
        /// </summary>
        private BuildingData.emBuildMode buildmode;

        /// <summary>
        /// Sprite preview for textured buildings; created once from a template, then reused and
        /// only toggled active between entries.
        /// </summary>
        private BuildingView preView;

        /// <summary>
        /// Set when the mode is entered to relocate an existing building (optionally with an item
        /// for the move). Placing once hands the new building over and returns to Select mode.
        /// </summary>
        private BuildingThing MoveBuilding;
        private ItemThing MoveBuildingItem;

        /// <summary>
        /// Name and material of the last plain (non-move) build, reused when the mode is entered
        /// without arguments.
        /// </summary>
        public string LastBuildName;

        /// <summary>
        /// Material of the building; defaults to wood when only a name is passed, and may supply
        /// the element kind and the tile colors.
        /// </summary>
        private ThingDef StuffDef;

        private ThingDef LastStuff;

        private int DragingLast;

        public UILogicMode_Build()
        {
            Mode = g_emUILogicMode.Build;
        }

        /// <summary>
        /// 进入建造模式
        /// </summary>
        public override void OnModeEnter(params object[] objs)
        {
            dir = g_emThingDir.Down;
            // With no arguments the last plain build is repeated; if nothing has been built yet
            // there is nothing to place, so control returns straight to Select mode.
            if (objs.Length==0)
            {
                buildname = LastBuildName;
                StuffDef = LastStuff;
                MoveBuilding = null;
                MoveBuildingItem = null;
                if (string.IsNullOrEmpty(buildname))
                {
                    UILogicMgr.Instance.ChangeMode(g_emUILogicMode.Select);
                    return;
                }
            }
            else
            {
                // Argument layout: [0] building name, [1] material def, [2] building being moved,
                // [3] item for that move; missing trailing entries fall back to wood and null.
                buildname = objs[0] as string;
                if (objs.Length>1)
                {
                    StuffDef = (ThingDef)objs[1];
                }
                else
                {
                    StuffDef = ThingMgr.WoodDef;
                }

                if (objs.Length>2)
                {
                    MoveBuilding = (BuildingThing)objs[2];
                }
                else
                {
                    MoveBuilding = null;
                }

                if (objs.Length > 3)
                {
                    MoveBuildingItem = (ItemThing)objs[3];
                }
                else
                {
                    MoveBuildingItem = null;
                }

                // Only plain builds are remembered, so entering without arguments never replays a
                // move.
                if (MoveBuilding==null && MoveBuildingItem==null && !string.IsNullOrEmpty(buildname))
                {
                    LastBuildName = buildname;
                    LastStuff = StuffDef;
                }

            }
            map = WorldMgr.Instance.curWorld.map;
           
            // The rest of the method reads def and def.Building, so buildname has to name a
            // building definition.
            def = ThingMgr.Instance.GetDef(g_emThingType.Building, buildname);
            
            buildmode = def.Building.BuildMode;
           
            // A fresh footprint per entry, filled by ChangeDir for the reset direction.
            coldata = new CollierData();
            
            ChangeDir();

            // Buildings without a texture are previewed as tiles in OnModeStep, so the sprite
            // preview is hidden; textured ones get the sprite preview.
            if (string.IsNullOrEmpty(def.TexPath))
            {
                if (preView != null)
                {
                    preView.gameObject.SetActive(false);
                }
            }
            else
            {
                if (preView==null)
                {
                    GameObject obj = ResourceLoader.Inst.NewGameObject("Building/BuildingTemplate");
                    preView = obj.GetComponent<BuildingView>();
                    preView.Building = null;
                }

                preView.gameObject.SetActive(true);
                preView.ChangeSpr(def.GetTexPath(), StuffDef,def.Name,true);
                preView.Spr.transform.localScale = Vector3.one * def.TexScale;
                // The UI sorting layer keeps the preview drawn above the map sprites.
                preView.Spr.sortingLayerName = "UI";
                preView.CloseElementArea();

                // The element ring appears only when fengshui is on and the definition has a
                // nonzero element value. Its kind comes from the definition, or from the material
                // when the definition has none, and it is drawn with a radius one larger than
                // Radius.
                if (def.Element!=null && def.Element.Value!=0 && World.Instance.Fengshui)
                {
                    var el = def.Element.Kind;
                    if (el==g_emElementKind.None && StuffDef!=null)
                    {
                        el = StuffDef.ElementKind;
                    }

                    if (el!=g_emElementKind.None)
                    {
                        preView.ShowElementArea(def.Element.Radius+1, el);
                    }
                }
            }

            // Room-forming buildings get a hint giving the room area limits of 4 and 400; other
            // buildings get a plain prompt to choose a site.
            if (def.Building.CanMakeRoom > 0)
            {
                Wnd_GameMain.Instance.BeginHeadMsg("房间最小面积为4，最大面积为400");
            }
            else
            {
                Wnd_GameMain.Instance.BeginHeadMsg("选择建造地点");
            }
        }

        /// <summary>
        /// Rebuilds the footprint from the collider grids for the current dir. It needs def and
        /// coldata to be set, as they are in OnModeEnter.
        /// </summary>
        public void ChangeDir()
        {
            coldata.Init(def.Collider.GetGridsData(dir), def.Collider.Offset);
        }

        /// <summary>
        /// 点中地图.
        /// </summary>
        public override void OnClickMap(Vector3 v,int key, int bnt)
        {
            // Clicks during a drag are ignored, and only button 0 places anything.
            if(this.isdraging)
            {
                return;
            }
            if (bnt != 0)
            {
                return;
            }
            if (CheckThing(key) > 0)
            {
                // Placement is deferred to a coroutine and happens only if the clicked cell passes
                // the quick check.
                GameWatch.Instance.StartMonoCoroutine(ClickDelay(key));
            }
        }

        public override void OnDestroy()
        {

        }

        /// <summary>
        /// Waits 0.05 seconds and drops the click if a drag has begun in the meantime, so a press
        /// that starts a drag does not also place at the press cell. The earlier check is not
        /// repeated after the wait.
        /// </summary>
        System.Collections.IEnumerator ClickDelay(int key)
        {
            yield return new WaitForSeconds(0.05f);
            if(isdraging)
            {
                yield break;
            }

            Apply2Thing(key);
        }
         

        /// <summary>
        /// Cell hovered in the previous OnModeStep. The preview is redrawn only when the hovered
        /// key changes, and Apply2Thing zeroes this to force a redraw.
        /// </summary>
        int lastkey;
        public override void OnModeStep(int key, float dt)
        {
            if (Stage.isTouchOnUI)
            {
                return;
            }

            if (key==lastkey)
            {
                return;
            }

            // Starts as placeable and is overwritten by whichever preview branch runs; it then
            // gates the fengshui display and the warning messages.
            int canplace = 1;
            // Tile preview branch, used for buildings with a tile id and for floors; floors take
            // their tile from their terrain definition instead.
            if (def!=null && def.TileID!=0 || def.Building.IsFloor>0)
            {
                Color tilecolor = def.Color;
                int tileindex = def.TileID;

                if (def.Building.IsFloor>0)
                {
                    tileindex = TerrainMgr.Instance.GetTerraniDef(def.Building.FloorDefName).TiledID;
                }

                // Material colors override def.Color: first the main color, then the floor or roof
                // color for those kinds. NoColour is applied last, so white wins over the others.
                if (StuffDef!=null && def.Building.BeMade.InheritStuffTileID!=0 || def.Building.IsFloor>0)
                {
                    if (StuffDef.Item.BeMaterial !=null)
                    {
                        tilecolor = StuffDef.Item.BeMaterial.ColorWhenBeMain;
                        if (def.Building.IsFloor > 0)
                        {
                            tilecolor = StuffDef.Item.BeMaterial.ColorWhenBeFloor;
                        }

                        if (def.Building.IsRoof > 0)
                        {
                            tilecolor = StuffDef.Item.BeMaterial.ColorWhenBeRoof;
                        }

                        if (def.Building.NoColour > 0)
                        {
                            tilecolor = Color.white;
                        }
                    }
                }

                // Roof tiles are drawn on the cell above the hovered one, and the previous key
                // gets the same shift so both keys refer to the same layer positions.
                int k1 = key;
                int k2 = lastkey;
                if (def.Building.IsRoof > 0)
                {
                    k1 = GridMgr.Inst.GetGrid(key, g_emGridDir.Up,false);
                    k2 = GridMgr.Inst.GetGrid(lastkey, g_emGridDir.Up,false);
                }

                MapRender.Instance.SetTileData(g_emTileMapType.BuildingUI, k1,k2, tileindex,dir);
                
                // Uses the quick check, so the tile turns red on any failing code (-1, -2 or -3).
                canplace = CheckThing(key);
                if (canplace>0)
                {
                    MapRender.Instance.SetTileColor(g_emTileMapType.BuildingUI, k1, k2,tilecolor);
                }
                else
                {
                    MapRender.Instance.SetTileColor(g_emTileMapType.BuildingUI, k1, k2, Color.red);
                }
            }

            // Sprite preview branch: the tile layer is cleared and the sprite follows the anchor
            // position plus the footprint's render offset.
            if (!string.IsNullOrEmpty(def.TexPath))
            {
                MapRender.Instance.GetTilemap(g_emTileMapType.BuildingUI).ClearMap();
            
                Vector2 offset = coldata.Center;
                if (preView != null)
                {
                    preView.transform.position = map.World.Key2Position(key) + coldata.RenderOffset;

                    var obs = new System.Collections.Generic.List<int[]>();
                    // Unlike the quick check, this variant also evaluates workspace cells and
                    // collects a result per cell: -1 and -2 for blocked footprint and workspace
                    // cells, 1 and 2 for clear ones.
                    canplace = CheckThing(key,ref obs);
                    if (canplace>0)
                    {
                        preView.Spr.color = Color.white;
                    }
                    else
                    {
                        preView.Spr.color = Color.red;
                    }

                    Color normalcolor = new Color(0, 1, 0, 0.8f);
                    Color noplacecolor = Color.red;
                    Color floorcolor = Color.yellow;
                    MapRender.Instance.CleanTileData(g_emTileMapType.BuildingShowUI);

                    // Footprint cells use overlay tile 2, translucent green or red when blocked.
                    // Workspace cells use tile 3, yellow when free or red when blocked.
                    foreach (var a in obs)
                    {
                        var c = normalcolor;
                        int index = 2;
                        if (a[1]==-1)
                        {
                            c = noplacecolor;
                        }
                        else if (a[1] == -2)
                        {
                            index = 3;
                            c = noplacecolor;
                        }
                        else if (a[1] == 2)
                        {
                            index = 3;
                            c = floorcolor;
                        }

                        MapRender.Instance.SetTileData(g_emTileMapType.BuildingShowUI, a[0], 0, index, g_emThingDir.Down,c);

                    }
                }
            }
            
            // Resets the head message on every redraw, before the fengshui text or a warning can
            // replace it.
            Wnd_GameMain.Instance.ChangeHeadMsg();
            // Fengshui is shown only for placeable buildings that are not flagged NoFengshui, and
            // only while fengshui is on.
            if (def.Building.NoFengshui <= 0 && canplace>0 && World.Instance.Fengshui)
            {
                UpdateFengshui(key);
            }
            
            // -2 means the owned-count limit is reached and the message shows MaxCount; -1 and -3
            // both show the unsuitable-site message.
            if (canplace<0)
            {
                if(canplace==-2)
                {
                    Wnd_GameMain.Instance.ChangeHeadMsg(string.Format("[color=#ff0000]已达到最大拥有个数:{0}[/color]", def.Building.MaxCount));
                }
                else
                {
                     Wnd_GameMain.Instance.ChangeHeadMsg("<font color=#FF0000>地点不适合</font>");
                }
                
            }

            lastkey = key;
        }

        /// <summary>
        /// Averages the map's element power for this building's element kind over the footprint
        /// cells, then shows the matching rank text. For example, powers 3 and 5 on two cells give
        /// 4, which GetBuildingFengshui turns into an index into FengshuiTxts.
        /// </summary>
        private void UpdateFengshui(int key)
        {
            float f = 1;
            float power = 0;
          
            var grids = coldata.GetObstacle(key);

            //需要加个自己
            if (grids.Count==0)
            {
                grids.Add(key);
            }

            // Same fallback as the preview ring: the definition's element kind, or the material's
            // when the definition has none.
            var el = def.ElementKind;
            if (el==g_emElementKind.None && StuffDef!=null)
            {
                el = StuffDef.ElementKind;    
            }

            for (var i=0;i< grids.Count;i++)
            {
                int k = grids[i];
                power += map.GetElementPower(k, el);
            }

            // The self-add above leaves at least one cell, so the count in the division is never
            // zero.
            f = power / grids.Count;

            var rank = GameDefine.GetBuildingFengshui(f);
            Wnd_GameMain.Instance.ChangeHeadMsg("风水:" + GameDefine.FengshuiTxts[rank]);
        }
         
       
        /// <summary>
        /// 离开该模式.
        /// </summary>
        public override void OnModeLeave()
        {
            // Undoes what entering and dragging showed; the preview is only deactivated, so the
            // next entry can reuse it.
            if (Wnd_TipMouse.Instance!=null)
            {
                Wnd_TipMouse.Instance.Hide();
            }

            if (preView!=null)
            {
                preView.gameObject.SetActive(false);
            }
            
            MapRender.Instance.CleanTileData(g_emTileMapType.BuildingUI);
            MapRender.Instance.CleanTileData(g_emTileMapType.SelectUI);
            MapRender.Instance.CleanTileData(g_emTileMapType.BuildingShowUI);
            
            // Closes the head message opened by BeginHeadMsg in OnModeEnter.
            Wnd_GameMain.Instance.EndHeadMsg();
        }

        /// <summary>
        /// 拖拽开始.
        /// </summary>
        public override void OnDragBegin(Vector3 pos, int key, int bnt)
        {
            // A drag needs button 0, a real cell, a non-Single build mode and a pointer that is
            // not over UI; otherwise the later drag events do nothing.
            if (bnt != 0)
            {
                return;
            }

            //没指定位置，不能拖拽
            if (key == 0)
            {
                return;
            }

            if (buildmode == BuildingData.emBuildMode.Single)
            {
                return;
            }

            if (Stage.isTouchOnUI)
            {
                return;
            }

            isdraging = true;
            // Drag anchor: OnDraging and OnDragEnd span the cells from here to the current key.
            this.beginkey = key;
        }

        /// <summary>
        /// Applies the per-cell placement rules to the footprint at key. It returns false if any
        /// footprint cell fails, while blocked workspace cells are only reported in ob. With
        /// justchek set, workspaces are skipped and the first blocked cell returns at once.
        /// </summary>
        private bool CheckPutDown(int key, ref System.Collections.Generic.List<int[]> ob, bool justchek = false)
        {
            System.Collections.Generic.List<int> occdata = coldata.GetObstacle(key);

            //没有障碍物表示在了地图外面
            if (occdata == null)
            {
                return false;
            }

            //如果没有障碍物，就至少要包自己
            if (def.Building.IsDoor > 0 || occdata.Count == 0)
            {
                occdata.Add(key);
            }

            var woip = new System.Collections.Generic.List<int>();
            // Workspace cells are added only in the detailed check; woip records which entries are
            // workspaces so that their failures do not fail placement.
            if (!justchek && coldata.Workspaces.Count>0)
            {
                for (var i = 0; i < coldata.Workspaces.Count; i++)
                {
                    var k = coldata.GetKey(key, coldata.Workspaces[i]);
                    if (occdata.Contains(k) == false)
                    {
                        occdata.Add(k);
                        woip.Add(k);
                    }
                }
            }
           
           
            bool ok = true;

            for (int i = 0; i < occdata.Count; i++)
            {
                int k = occdata[i];
             
                bool issingle = true;

                // Single-pass loop: each failing rule clears issingle and breaks out, and the
                // final break ends the pass when every rule holds.
                while (true)
                {
                    if (GridMgr.Inst.KeyVaild(k) == false)
                    {
                        issingle = false;
                        break;
                    }

                    if (World.Instance.map.IsInDark(k))
                    {
                        issingle = false;
                        break;
                    }

                    // Virtual buildings skip these occupancy rules and can share cells with other
                    // buildings.
                    if (def.Building.IsVirtualBuilding==0)
                    {

                        //该点是否有阻挡的建筑
                        var b = map.Things.GetThingAtGrid(k, g_emThingType.Building) as BuildingThing;
                        if (b != null)
                        {
                            // A door may go over a room-forming wall that is still waiting for
                            // materials; Apply2Thing removes that wall before placing the door.
                            if (def.Building.IsDoor>0 && b.def.Building.CanMakeRoom>0 && b.BuildingState == g_emBuildingState.WaitMats)
                            {
                                issingle = true;
                            }
                            else if (woip.Contains(k))
                            {
                                //工作点，本身不阻挡，或者没障碍物，那就是可以的
                                if (b.def.ColliderKind == g_emColliderKind.Slow || b.def.ColliderKind==g_emColliderKind.None || b.GetObstacleKeys()==null || b.GetObstacleKeys().Count == 0)
                                {
                                    issingle = true;
                                }
                                else
                                {
                                    issingle = false;
                                    break;
                                }
                            }
                            else
                            {
                                issingle = false;
                                break;
                            }
                        }


                        // Mine plants block non-virtual buildings.
                        var p = map.Things.GetThingAtGrid(k, g_emThingType.Plant);
                        if (p != null && p.def.Plant.Kind == g_emPlantKind.Mine)
                        {
                            issingle = false;
                            break;
                        }

                    }

                    //房顶
                    if (def.Building.IsRoof>0)
                    {
                        // A roof needs, under each cell, a room-forming building in at least the
                        // WaitUpkeep state, and the cell must not already carry a roof with the
                        // same def and material.
                        var b = map.Things.GetThingAtGrid(k, g_emThingType.Building);
                        if (b == null)
                        {
                            issingle = false;
                            break;
                        }
                        if(((BuildingThing)b).BuildingState<g_emBuildingState.WaitUpkeep)
                        {
                            issingle = false;
                            break;
                        }

                        if (b == null || b.def.Building != null && b.def.Building.CanMakeRoom == 0 || (b.RoofDef == def.Name && b.RoofStuff==StuffDef.Name))
                        {
                            issingle = false;
                            break;
                        }
                    }

                    // A floor is blocked by mine plants and by impassable room-forming buildings.
                    // The terrain check also rejects cells that CheckTerrain refuses for this
                    // floor and material.
                    if (def.Building.IsFloor > 0)
                    {
                        var p = map.Things.GetThingAtGrid(k, g_emThingType.Plant);
                        if (p != null && p.def.Plant.Kind == g_emPlantKind.Mine)
                        {
                            issingle = false;
                            break;
                        }

                        var b = map.Things.GetThingAtGrid(k, g_emThingType.Building);
                        if (b != null && b.def.ColliderKind== g_emColliderKind.NoPass && b.def.Building.CanMakeRoom > 0)
                        {
                            issingle = false;
                            break;
                        }
                        //同材质，也不能放置
                        if (map.Terrain.CheckTerrain(k, def.Name, StuffDef.Name)==false)
                        {
                            issingle = false;
                            break;
                        }
                    }

                    // Every cell needs terrain. Existing Floor terrain is accepted as is; any
                    // other terrain must afford TerrainAffordanceNeeded.
                    var ter =map.Terrain.GetTerrain(k);
                    if (ter==null || (ter.TerrainType!=g_emTerrainType.Floor && ter.CheckVaild(def.Building.TerrainAffordanceNeeded)==false))
                    {
                        issingle = false;
                        break;
                    }

                    break;
                }

                // Result codes in ob: a blocked footprint cell gives -1 and fails placement, a
                // blocked workspace cell gives -2 only. A clear footprint cell gives 1 and a clear
                // workspace cell gives 2.
                if (issingle == false)
                {
                    if (woip.Contains(k)==false)
                    {
                        if (ob != null)
                        {
                            ob.Add(new int[] { k, -1 });
                        }
                        ok = false;
                        if (justchek)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        if (ob != null)
                        {
                            ob.Add(new int[] { k, -2 });
                        }
                    }
                    
                }
                else
                {
                    if (ob!=null)
                    {
                        if (woip.Contains(k) == false)
                        {
                            ob.Add(new int[] { k, 1 });
                        }
                        else 
                        {
                            ob.Add(new int[] { k, 2 });
                        }
                    }
                   
                }

            }
            return ok;
        }

        /// <summary>
        /// Quick check used for clicks, hover tiles and drags. It returns -1 for a key outside the
        /// map, -2 when the owned count has reached MaxCount, -3 when a footprint cell is blocked,
        /// and 1 when placement is allowed.
        /// </summary>
        private int CheckThing(int key)
        {
            if (map.CheckKeyVaild(key) == false)
            {
                return -1;
            }
            if (World.Instance.Warehouse.GetBuildingCount(def.Name) >= def.Building.MaxCount)
            {
                return -2;
            }

            System.Collections.Generic.List<int[]> obs = null;
            if (CheckPutDown(key,ref obs,true)==false)
            {
                return -3;
            }

            return 1;
        }

        /// <summary>
        /// Detailed check for the sprite preview: the same -2 and -3 codes as the quick check, with
        /// per-cell results collected in obs.
        /// </summary>
        private int CheckThing(int key,ref System.Collections.Generic.List<int[]> obs)
        {
            if (World.Instance.Warehouse.GetBuildingCount(def.Name) >= def.Building.MaxCount)
            {
                return -2;
            }

            if (CheckPutDown(key,ref obs)==false)
            {
                return -3;
            }

            Wnd_GameMain.Instance.ChangeHeadMsg();
            
            return 1;
        }

        /// <summary>
        /// Places the current building at key. For virtual floors and roofs it first removes the
        /// first existing virtual building of the same kind in the cell; for a door it removes an
        /// unfinished wall. A move is completed by handing the new building to the moved one.
        /// </summary>
        private void Apply2Thing(int key, bool draging= false)
        {
            //移除虚体建筑
            if (def.Building.IsVirtualBuilding > 0)
            {
                var objs= map.Things.GetVirtualBuildings(key);
                if (objs!=null)
                {
                    foreach (var o in objs)
                    {
                        //地板
                        if (def.Building.IsFloor>0 && o.def.Building.IsFloor>0)
                        {
                            //如果用不同材质地板覆盖，直接移除老的
                            if (o.def !=def)
                            {
                                ThingMgr.Instance.RemoveThing(o,false,false);
                            }
                            else
                            {
                                ThingMgr.Instance.RemoveThing(o, false, false);

                                //相同材质叠加地板，保留上一次的方向
                                if (draging==false)
                                {
                                    // Re-laying the same floor on a click turns it to the
                                    // direction after the old floor's, wrapping from Left back to
                                    // Up; drag placement keeps dir unchanged.
                                    var d = o.Dir + 1;
                                    if (d>g_emThingDir.Left)
                                    {
                                        d = g_emThingDir.Up;
                                    }
                                    dir = d;
                                }
                                
                                // Forces OnModeStep to redraw at the same cell so the new rotation
                                // shows.
                                this.lastkey = 0;
                            }
                            
                            break;
                        }
                        //屋顶
                        else if (def.Building.IsRoof > 0 && o.def.Building.IsRoof > 0)
                        {
                            ThingMgr.Instance.RemoveThing(o, false, false);
                            break;
                        }
                     
                    }
                }
                
            }
            else
            {
                //删除覆盖门
                var door = map.Things.GetThingAtGrid(key, g_emThingType.Building) as BuildingThing;
                if (door!=null && def.Building.IsDoor>0 && door.def.Building.CanMakeRoom > 0 && door.BuildingState == g_emBuildingState.WaitMats)
                {
                    ThingMgr.Instance.RemoveThing(door, false, false);
                }
            }

            // New buildings use the current rotation and the player camp; the moved building, when
            // set, is passed along.
            var t = ThingMgr.Instance.AddBuildingThing(key, def.Name, map,StuffDef==null?null: StuffDef.Name,dir, g_emFightCamp.Player, MoveBuilding);
            // In a move the old building waits on the new one, and the item also gets a
            // MoveBuilding command with the new ID. Either way the mode returns to Select, so a
            // move places once.
            if (MoveBuildingItem!=null)
            {
                MoveBuilding.WaitMove(t, true);
                MoveBuildingItem.AddCommand("MoveBuilding", new object[] { t.ID});
                UILogicMgr.Instance.ChangeMode(g_emUILogicMode.Select);
            }
            else if (MoveBuilding!=null)
            {
                MoveBuilding.WaitMove(t);
                UILogicMgr.Instance.ChangeMode(g_emUILogicMode.Select);
            }
            
        }

        public override void OnDraging(Vector3 pos, int key, int bnt)
        {
            if (bnt != 0)
            {
                return;
            }

            if (this.isdraging == false)
            {
                return;
            }

            //表达非法
            if (key <= 0)
            {
                return;
            }

            if(buildmode==BuildingData.emBuildMode.Single)
            {
                return;
            }

            // Grid coordinates of the anchor and the current cell; Line mode walks a line between
            // them, other modes cover the rectangle.
            int[] begin = GridMgr.Inst.Key2P(this.beginkey);
            int[] end = GridMgr.Inst.Key2P(key);

            System.Collections.Generic.List<int> t1 = new System.Collections.Generic.List<int>();
            if (buildmode == BuildingData.emBuildMode.Line)
            {
                t1 = GridMgr.Inst.GetLinearGrid(begin[0], begin[1], end[0], end[1]);
            }
            else
            {
                t1 = GridMgr.Inst.GetRectGrid(begin[0], begin[1], end[0], end[1]);
            }
           
            // Shows the span size: for example, from (2,3) to (5,4) it reads 4x2.
            Wnd_TipMouse.Instance.Show(string.Format("{0}x{1}", Mathf.Abs(begin[0]-end[0])+1, Mathf.Abs(begin[1] - end[1])+1));


          


            // The drag preview is redrawn from scratch on each drag event.
            MapRender.Instance.CleanTileData(g_emTileMapType.BuildingUI);
            for (int i = 0; i < t1.Count; i++)
            {
                int tkey = t1[i];

                if (map.CheckKeyVaild(tkey) == false)
                {
                    continue;
                }

                // Cells that fail the quick check are left out of the preview instead of being
                // drawn red.
                if (CheckThing(tkey) <= 0)
                {
                    continue;
                }

                int k = tkey;
                // Same roof shift and material color rules as the hover preview in OnModeStep.
                if (def.Building.IsRoof > 0)
                {
                    k = GridMgr.Inst.GetGrid(tkey, g_emGridDir.Up,false);
                }
                Color tilecolor = def.Color;
                int tileindex = def.TileID;
                if (def.Building.IsFloor > 0)
                {
                    tileindex = TerrainMgr.Instance.GetTerraniDef(def.Building.FloorDefName).TiledID;
                }

                if ((def.Building.BeMade.InheritStuffTileID!=0 || def.Building.IsFloor > 0) && StuffDef != null && StuffDef.Item.BeMaterial != null)
                {
                    tilecolor = StuffDef.Item.BeMaterial.ColorWhenBeMain;
                    if (def.Building.IsFloor > 0)
                    {
                        tilecolor = StuffDef.Item.BeMaterial.ColorWhenBeFloor;
                    }

                    if (def.Building.IsRoof > 0)
                    {
                        tilecolor = StuffDef.Item.BeMaterial.ColorWhenBeRoof;
                    }

                    if (def.Building.NoColour > 0)
                    {
                        tilecolor = Color.white;
                    }
                }

                MapRender.Instance.SetTileData(g_emTileMapType.BuildingUI, k, 0, tileindex);


                MapRender.Instance.SetTileColor(g_emTileMapType.BuildingUI,k,0, tilecolor);
            }

            this.DragingLast = key;
        }

        /// <summary>
        /// The tooltip is hidden even when no drag was running.
        /// </summary>
        public override void OnDragEnd(Vector3 pos, int key, int bnt)
        {

            if (Wnd_TipMouse.Instance != null)
            {
                Wnd_TipMouse.Instance.Hide();
            }

            if (this.isdraging == false)
            {
                return;
            }

            this.isdraging = false;

            // The preview is cleared before the UI and key checks, so a drag released over UI or
            // off the map leaves nothing drawn and places nothing.
            MapRender.Instance.CleanTileData(g_emTileMapType.BuildingUI);

            if (Stage.isTouchOnUI)
            {
                return;
            }

            if (key <= 0)
            {
                return;
            }
            
            // Rebuilds the same cell set as OnDraging, from the anchor to the release cell.
            int[] begin = GridMgr.Inst.Key2P(this.beginkey);
            int[] end = GridMgr.Inst.Key2P(key);

            System.Collections.Generic.List<int> t1 = new System.Collections.Generic.List<int>();
            if (buildmode == BuildingData.emBuildMode.Line)
            {
                t1 = GridMgr.Inst.GetLinearGrid(begin[0], begin[1], end[0], end[1]);
            }
            else
            {
                t1 = GridMgr.Inst.GetRectGrid(begin[0], begin[1], end[0], end[1]);
            }

            for (int i = 0; i < t1.Count; i++)
            {
                int tkey = t1[i];

                if (map.CheckKeyVaild(tkey) == false)
                {
                    continue;
                }

                // Each cell is checked just before it is placed, after earlier cells in the loop
                // have been placed.
                if (CheckThing(tkey) <= 0)
                {
                    continue;
                }

                // Passing draging keeps same-material floors from rotating, so every cell in the
                // drag keeps the current dir.
                Apply2Thing(tkey,true);
            }
        }
    }
}
