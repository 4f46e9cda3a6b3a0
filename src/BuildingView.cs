/*
 * Drives how one building looks on the map. A building is drawn either as its own sprite or, when
 * its def has a tile ID, as tiles painted into MapRender layers; `Enter` chooses the layer and the
 * base colour (`maincolor`). All later tinting reads those two values, so `OnInit` and then
 * `Enter` must run before the other methods. Colour changes come from build state, fire, fengshui
 * and being inside a room, and they usually go to both the sprite and the matching tiles. The
 * class also owns the construction animators, the element-area marker and a fog-of-war vision
 * unit, and `Leave` clears the tiles before destroying the view.
 */
using DG.Tweening;
using FoW;
using System.Collections.Generic;
using UnityEngine;
using ObnoVo;
public class BuildingView : ThingViewBase
{
    /// <summary>
    /// Base tint that colour changes fall back to; `Enter` and `ChangeState` replace it with
    /// stuff-specific colours for inherited tiles, floors and roofs.
    /// </summary>
    Color maincolor = Color.white;
    public SpriteRenderer Spr;
    public SpriteRenderer Door;
    public BuildingThing Building;
    public int ID;
    FogOfWarUnit fogUnit;

    /// <summary>
    /// Tile-map layer this building paints into; set in `Enter` and reused by every later tile
    /// colour or data call.
    /// </summary>
    g_emTileMapType layer;

    /// <summary>
    /// Last sprite name set through the two-argument `ChangeSpr`; `RefushSpr` rebuilds the material
    /// from it and does nothing while it is null or empty.
    /// </summary>
    string lasttexname = null;

    public ElementAreaShow ElementArea;

    /// <summary>
    /// One construction animator per occupied grid, created by `CreateBuildAni` and destroyed by
    /// `DestoruAni`.
    /// </summary>
    List<Animator> BuildAnis = new List<Animator>();

    /// <summary>
    /// True while fengshui colours are shown; `OnFire` does not repaint while it is set, and
    /// `CloseShowFengshui` only restores colours when it is set.
    /// </summary>
    bool bShowFengshui= false;
    Color oldcolor;

    /// <summary>
    /// Clears sprites, the cached texture name and the room dimming factor; `layer` and the real
    /// `maincolor` are only set later by `Enter`.
    /// </summary>
    protected override void OnInit(Thing t)
    {
        Building = t as BuildingThing;
        ID = t.ID;
        maincolor = Color.white;
        Spr.sprite = null;
        if (Door) Door.sprite = null;
        lasttexname = null;
        colorfix = 1;
    }

    protected override void OnUpdate(float dt)
    {
        if (Building == null) return;

        // While the building is under construction, every frame scrubs the build animators to the
        // current progress.
        if(Building.BuildingState == g_emBuildingState.Building)
        {
            UpdateBuildAnis(Building.BuildPercentage);
        }
    }

    public override void OnSelected(bool select)
    {
        // Only buildings moved from another thing (`MoveFrom` id) get a link line; the same line
        // id 995 is used to draw and clear it, so both calls must keep the same value.
        if(Building.MoveFrom > 0)
        {
            if(select)
            {
                Thing p = ThingMgr.Instance.FindThingByID(Building.MoveFrom);
                if (p != null && p.AtG)
                {
                    MapRender.Instance.LineView.SetLine(new List<Vector3>() { p.ViewPos, Building.ViewPos }, 995);
                }
            }
            else
            {
                MapRender.Instance.LineView.SetLine(995);
            }
        }
    }

    /// <summary>
    /// Plays the "Building" clip on layer 0 at normalized time `f`, so the animation acts as a
    /// progress bar; for example 0.5 holds the halfway pose.
    /// </summary>
    public void UpdateBuildAnis(float f)
    {
        foreach(var v in BuildAnis)
        {
            v.Play("Building",0,f);
        }
    }

    /// <summary>
    /// With an element source, the radius and kind come from the building and the marker is placed
    /// at the building's world position without a parent. Otherwise the `r`/`kind` arguments draw a
    /// 30%-alpha circle parented to this view. A building whose kind is None gets no marker.
    /// </summary>
    public void ShowElementArea(float r = 0, g_emElementKind kind = g_emElementKind.None)
    {
        if(Building!=null && Building.ElementSource != null) {
            r = Building.ElementSource.realR;
            kind = Building.ElementKind;
            if (kind == g_emElementKind.None) return;

            ElementArea = ResourceLoader.Inst.NewGameObject("ElementArea").GetComponent<ElementAreaShow>();
            ElementArea.transform.position = Building.Pos;
            ElementArea.Show(Building);
        }
        else
        {
            Color cc = GameDefine.GetElementColor(kind);
            cc.a = 0.3f;

            ElementArea = ResourceLoader.Inst.NewGameObject("ElementArea").GetComponent<ElementAreaShow>();
            ElementArea.transform.SetParent(this.transform);
            ElementArea.transform.localPosition = Vector3.zero;
            ElementArea.Show(r, cc);
        }
    }

    public void CloseElementArea()
    {
        if(ElementArea != null)
        {
            // The marker goes back to the ResourceLoader pool instead of being destroyed, matching
            // how it was created with `NewGameObject`.
            ResourceLoader.Inst.Recycle(ElementArea.gameObject);
            ElementArea = null;
        }
    }

    public void ShowFengshui()
    {
		if(!Building.IsPlayerThing)
			return;
		
		// Relies on enum order: only states at or after Working show fengshui.
		if (Building.BuildingState < g_emBuildingState.Working)
			return;
		if (Building.def.Building.NoFengshui > 0) return;

        this.bShowFengshui = true;
        // The palette is indexed by the fengshui enum's integer value, so the `FengshuiColors`
        // array needs one entry per value.
        Color c = GameDefine.FengshuiColors[(int)Building.FengShui];
        if(this.Spr!=null)
            this.Spr.color = c;
        // Tile-drawn buildings are tinted on their layer, and room-making walls are also tinted on
        // the top layer so both halves match.
        if (Building.def.TileID != 0)
        {
            MapRender.Instance.SetTileColor(layer, Building.Key, 0, c);
            if (Building.def.Building.CanMakeRoom > 0)
            {
                MapRender.Instance.SetTileColor(g_emTileMapType.PlantBuildingTop, Building.Key, 0, c);
            }
        }
        if (this.ViewHelper != null)
        {
            this.ViewHelper.ShowFengshui(); ;
        }
    }

    public void CloseShowFengshui()
    {
        if (!this.bShowFengshui)
            return;
        this.bShowFengshui = false;

        // Restores the plain `maincolor` on the sprite and tiles that `ShowFengshui` tinted.
        Color c = this.maincolor;
        if (this.Spr != null)
            this.Spr.color = c;
        if (Building.def.TileID != 0)
        {
            MapRender.Instance.SetTileColor(layer, Building.Key, 0, c);
            if (Building.def.Building.CanMakeRoom > 0)
            {
                MapRender.Instance.SetTileColor(g_emTileMapType.PlantBuildingTop, Building.Key, 0, c);
            }
        }
        if (this.ViewHelper != null)
        {
            this.ViewHelper.CloseShowFengshui();
        }
    }


    /// <summary>
    /// Picks the wood variant when either the given stuff or the building's own stuff is labelled
    /// Wood or WoodBlock and RenderPool has a sprite named `name + "_Wood"`; for example "table"
    /// becomes "table_Wood" only if that sprite exists, and otherwise `name` is returned unchanged.
    /// </summary>
    public string GetBaseSprPath(string name, ThingDef stuff = null)
    {
        if ((stuff!=null && (stuff.Item.Lable == g_emItemLable.Wood || stuff.Item.Lable == g_emItemLable.WoodBlock)) ||(Building!=null && Building.StuffDef!=null &&(Building.StuffDef.Item.Lable == g_emItemLable.Wood || Building.StuffDef.Item.Lable == g_emItemLable.WoodBlock)))
        {
            string texpath = name + "_Wood";
            Sprite spr = RenderPool.Instance.GetSprite(texpath);
            if (spr != null)
            {
                return texpath;
            }
        }
        return name;
    }

    public void SetPostion(Vector3 pos)
    {
        //按数据进行偏移
        pos.z = (int)(pos.y - Building.map.Size - 0.1);
        float rot = 0;
        switch(Building.Dir)
        {
            case g_emThingDir.Down:
                rot = 0;
                break;
            case g_emThingDir.Up:
                rot = 180;
                break;
            case g_emThingDir.Left:
                rot = 90;
                break;
            case g_emThingDir.Right:
                rot = -90;
                break;
        }

        // The def's render offset is rotated with the facing before it is applied; for example, an
        // offset of (0,1,0) facing Up becomes (0,-1,0).
        transform.position = pos +  Quaternion.Euler(0, 0, rot) * Building.ColliderData.RenderOffset;
    }

    public void RefushSpr()
    {
        // Driving a machine counts as being in a room for material selection.
        bool room = Building.AtRoom != null;
        if (Building.DriveMachine != null && Building.DriveMachine.Driving)
            room = true;
        if (!string.IsNullOrEmpty(lasttexname))
            Spr.sharedMaterial = RenderPool.Instance.GetBuildingMat(lasttexname, Building.def.Name, Building.StuffDef != null ? Building.StuffDef.Name : null, room);

		if(ViewHelper!=null)
			ViewHelper.RefushSpr();
    }

    /// <summary>
    /// Changes the sprite and material and records the final name in `lasttexname`, so `RefushSpr`
    /// can rebuild the material later.
    /// </summary>
    public void ChangeSpr(string name,bool fix = true)
    {
        if (fix)
        {
            name = GetBaseSprPath(name);
        }
        Spr.sprite = RenderPool.Instance.GetSprite(name);
        Spr.sharedMaterial= RenderPool.Instance.GetBuildingMat(name, Building.def.Name, Building.StuffDef != null ? Building.StuffDef.Name : string.Empty, Building.AtRoom != null);
        lasttexname = name;
    }

    /// <summary>
    /// Uses an explicit stuff, def name and room flag instead of the building's own values, and
    /// leaves `lasttexname` unchanged.
    /// </summary>
    public void ChangeSpr(string name,ThingDef stuff,string defname, bool fix = true,bool room = false)
    {
        if (fix)
        {
            name = GetBaseSprPath(name,stuff);
        }
        Spr.sprite = RenderPool.Instance.GetSprite(name);
        Spr.sharedMaterial = RenderPool.Instance.GetBuildingMat(name, defname, stuff != null ? stuff.Name : null, room);
    }

    public void OnShowRoof(bool v)
    {
        // Hiding the roof only hides the door overlay; the edge tile is left as it is.
        if(!v)
        {
            Door.gameObject.SetActive(false);
        }
        else
        {
            ThingDef roof = ThingMgr.Instance.GetDef(g_emThingType.Building, Building.RoofDef);
            if (Building.def.Building.IsDoor>0)
            {
                Door.gameObject.SetActive(true);
                if (!string.IsNullOrEmpty(Building.RoofStuff))
                {
                    // A roof whose def has SpringFlag uses a fixed door tint; otherwise the tint
                    // is the roof stuff's `ColorWhenBeRoof`.
                    Door.color = (roof != null && roof.Building.SpringFlag > 0) ? 
                            GameUlt.HtmlString2Color("#FF7563FF") : 
                                    ThingMgr.Instance.GetDef(g_emThingType.Item, Building.RoofStuff).Item.BeMaterial.ColorWhenBeRoof;
                }

                // A door facing Right uses one roof sprite and offset; every other facing uses the
                // second sprite and offset.
                if (Building.Dir == g_emThingDir.Right)
                {
                    Door.sprite = RenderPool.Instance.GetSprite("res/Sprs/building/building_wa1a");
                    Door.gameObject.transform.localPosition = new Vector3(-0.62f, 0.7f, -1.3f);
                }
                else
                {
                    Door.sprite = RenderPool.Instance.GetSprite("res/Sprs/building/building_wa1b");
                    Door.gameObject.transform.localPosition = new Vector3(0, 0.05f, -1.3f);
                }
            }

            // Edge tile -44 is chosen for a SpringFlag roof and -37 otherwise, the same choice
            // `Enter` and `ChangeState` make.
            MapRender.Instance.SetTileData(g_emTileMapType.PlantBuildingEdge, Building.Key, 0, roof != null && roof.Building.SpringFlag > 0 ? -44 : -37, g_emThingDir.Down);
        }
    }

    public void Rot(g_emThingDir dir)
    {
        switch(dir)
        {
            case g_emThingDir.Up:
            case g_emThingDir.Down:
                ChangeSpr(Building.def.TexPath);
                break;
            case g_emThingDir.Left:
            case g_emThingDir.Right:
                // The wood variant is resolved first and "_Right" is appended afterwards; `fix` is
                // false so `ChangeSpr` does not look for a wood variant again.
                ChangeSpr(GetBaseSprPath(Building.def.TexPath)+"_Right",false);
                break;
        }

        if(Building.def.Building.IsDoor > 0)
        {
            // A door facing Right is drawn on the "PlantHigh" sorting layer, and any other facing
            // on "Building".
            if(dir == g_emThingDir.Right)
            {
                Spr.sortingLayerName = "PlantHigh";
            }
            else
            {
                Spr.sortingLayerName = "Building";
            }
        }
    }

    /// <summary>
    /// Counts room-making buildings and plants above and below the door into `l`, and those to the
    /// left and right into `r`. The door turns Right when `l &gt; r`, otherwise Down, so ties go to
    /// Down. For example, walls above and below with none at the sides gives l=2, r=0, which is
    /// Right.
    /// </summary>
    void UpdateDoorRot()
    {
        int l = 0;
        int r = 0;
        int u = GridMgr.Inst.GetGrid(Building.Key, g_emGridDir.Up);
        int d = GridMgr.Inst.GetGrid(Building.Key, g_emGridDir.Down);
        int lt = GridMgr.Inst.GetGrid(Building.Key, g_emGridDir.Left);
        int rt = GridMgr.Inst.GetGrid(Building.Key, g_emGridDir.Right);
        Thing t = Building.map.Things.GetThingAtGrid(u,g_emThingType.Building);
        if(t!=null && t.def.Building.CanMakeRoom>0)
        {
            l += 1;
        }
        t = Building.map.Things.GetThingAtGrid(u, g_emThingType.Plant);
        if (t != null && t.def.Plant.CanMakeRoom > 0)
        {
            l += 1;
        }

        t = Building.map.Things.GetThingAtGrid(d, g_emThingType.Building);
        if (t != null && t.def.Building.CanMakeRoom > 0)
        {
            l += 1;
        }
        t = Building.map.Things.GetThingAtGrid(d, g_emThingType.Plant);
        if (t != null && t.def.Plant.CanMakeRoom > 0)
        {
            l += 1;
        }

        t = Building.map.Things.GetThingAtGrid(lt, g_emThingType.Building);
        if (t != null && t.def.Building.CanMakeRoom > 0)
        {
            r += 1;
        }
        t = Building.map.Things.GetThingAtGrid(lt, g_emThingType.Plant);
        if (t != null && t.def.Plant.CanMakeRoom > 0)
        {
            r += 1;
        }

        t = Building.map.Things.GetThingAtGrid(rt, g_emThingType.Building);
        if (t != null && t.def.Building.CanMakeRoom > 0)
        {
            r += 1;
        }
        t = Building.map.Things.GetThingAtGrid(rt, g_emThingType.Plant);
        if (t != null && t.def.Plant.CanMakeRoom > 0)
        {
            r += 1;
        }

        if (l > r)
        {
            Building.Rot(g_emThingDir.Right);
        }
        else
        {
            Building.Rot(g_emThingDir.Down);
        }
    }

    public void Enter()
    {
        if (!string.IsNullOrEmpty(Building.def.TexPath))
        {
            ChangeSpr(Building.def.TexPath);
            // Runs after `ChangeSpr` so the sprite matches the current facing.
            Rot(Building.Dir);
            if (Building.def.Color != Color.white)
                Spr.color = Building.def.Color * colorfix;

            if (Building.def.Building.IsDoor>0)
            {
                UpdateDoorRot();
            }
            Spr.transform.localScale = Vector3.one * Building.def.TexScale;
        }

        // Floor wins over roof when a def sets both, because the floor check runs last.
        layer = g_emTileMapType.PlantBuilding;
        if (Building.def.Building.IsRoof > 0)
        {
            layer = g_emTileMapType.PlantBuildingRoof;
        }
        if (Building.def.Building.IsFloor > 0)
        {
            layer = g_emTileMapType.Floor;
        }


        int id = Building.def.TileID;
        maincolor = Building.def.Color;
        // A def that inherits its tile from its stuff takes the stuff's main tile ID and main
        // colour, but only if the stuff defines a non-zero tile.
        if (id != 0 && Building.def.Building.BeMade.InheritStuffTileID != 0 && Building.StuffDef != null && Building.StuffDef.Item.BeMaterial.BuildingTileIDWhenBeMain!=0)
        {
            id = Building.StuffDef.Item.BeMaterial.BuildingTileIDWhenBeMain;
            maincolor = Building.StuffDef.Item.BeMaterial.ColorWhenBeMain;
        }
        if (id != 0)
        {
            // Tile-drawn buildings clear their sprite so they are not drawn twice.
            Spr.sprite = null;
            MapRender.Instance.SetTileData(layer, Building.Key, 0, id, g_emThingDir.Down);
            //顶层添加
            if (Building.def.Building.CanMakeRoom > 0)
            {
                MapRender.Instance.SetTileData(g_emTileMapType.PlantBuildingTop, Building.Key, 0, id, g_emThingDir.Down);

                ThingDef roof = ThingMgr.Instance.GetDef(g_emThingType.Building, Building.RoofDef);
                MapRender.Instance.SetTileData(g_emTileMapType.PlantBuildingEdge, Building.Key, 0, roof != null && roof.Building.SpringFlag > 0 ? -44 : -37, g_emThingDir.Down);
            }

            if (maincolor != Color.white)
            {
                MapRender.Instance.SetTileColor(layer, Building.Key, 0, maincolor * colorfix);
                if (Building.def.Building.CanMakeRoom > 0)
                {
                    MapRender.Instance.SetTileColor(g_emTileMapType.PlantBuildingTop, Building.Key, 0, maincolor * colorfix);
                }
            }
        }

        // Floors and roofs take their base colour from their stuff, so they need `StuffDef` set.
        // This happens after the tiles were tinted, so it only affects later tint calls.
        if(Building.def.Building.IsFloor > 0)
        {
            maincolor = Building.StuffDef.Item.BeMaterial.ColorWhenBeFloor;
        }

        if(Building.def.Building.IsRoof > 0)
        {
            maincolor = Building.StuffDef.Item.BeMaterial.ColorWhenBeRoof;
        }
    }

    public void Leave()
    {
        // Clears the tile data and colour that `Enter`/`ChangeState` wrote, using `LastRenderKey`.
        // Roof and floor buildings leave their main layer tiles alone.
        if (Building.def.TileID != 0)
        {
            if (Building.def.Building.CanMakeRoom > 0)
            {
                MapRender.Instance.SetTileData(g_emTileMapType.PlantBuildingTop, Building.Key,Building.LastRenderKey, 0, g_emThingDir.Down);
                MapRender.Instance.SetTileColor(g_emTileMapType.PlantBuildingTop, Building.Key, Building.LastRenderKey, Color.white);
                MapRender.Instance.SetTileData(g_emTileMapType.PlantBuildingEdge, Building.Key, 0,0, g_emThingDir.Down);
            }

            if ((Building.def.Building.IsRoof == 0 && Building.def.Building.IsFloor == 0))
            {
                MapRender.Instance.SetTileData(layer, Building.Key, Building.LastRenderKey, 0, g_emThingDir.Down);
                MapRender.Instance.SetTileColor(layer, Building.Key, Building.LastRenderKey, Color.white);
            }
        }

        // `Building` is nulled before the animators are torn down, so nothing after this point may
        // use it.
        Building = null;
        ResourceLoader.Destroy(this.gameObject, 0f);

        DestoruAni();
    }

    /// <summary>
    /// With a delay, each animator first plays "Finish" and is destroyed once `wait` has passed;
    /// with no delay it is destroyed at once. The list is then emptied so `CreateBuildAni` can
    /// build new ones.
    /// </summary>
    public void DestoruAni(float wait = 0)
    {
        foreach (var v in BuildAnis)
        {
            if(wait > 0)
            {
                v.Play("Finish");
            }
            ResourceLoader.Destroy(v.gameObject,wait);
        }
        BuildAnis.Clear();
    }

    public void TrunOnFogVision()
    {
        // A building with vision gets one fog unit, created from the "FogUnit" resource and kept
        // as a child. Later calls re-enable it and set `Drawed` back to 1 instead of creating
        // another. A radius of 0 destroys any unit that exists.
        if (Building.def.VisionRadius > 0)
        {
            //创建迷雾单位
            if (fogUnit == null)
            {
                fogUnit = (GameObject.Instantiate(Resources.Load("FogUnit")) as GameObject).GetComponent<FogOfWarUnit>();
                fogUnit.Once = true;
                fogUnit.radius = Building.def.VisionRadius;
                fogUnit.transform.SetParent(this.transform);
                fogUnit.transform.localPosition = Vector3.zero;
            }
            else
            {
                fogUnit.enabled = true;
                fogUnit.Drawed = 1;
            }
        }
        else
        {
            if (fogUnit != null)
            {
                GameObject.Destroy(fogUnit.gameObject);
                fogUnit = null;
            }
        }
    }

    public void TrunOffFogVision()
    {
        if (fogUnit != null)
        {
            // Removes the light the unit already drew before disabling it, and keeps the unit so
            // `TrunOnFogVision` can enable it again.
            FogOfWar.current.CleanLightSharp(fogUnit);
            fogUnit.enabled = false;
        }
    }

    protected override void OnPickUp()
    {
        TrunOffFogVision();
        if (Building.MoveFrom > 0 && Building.IsSelected)
        {
            MapRender.Instance.LineView.SetLine(995);
        }
    }

	public void OnDriveBegin()
	{
        if (Building.def.Building.Drive != null && !string.IsNullOrEmpty(Building.def.Building.Drive.DrivingTexPath))
        {
            ChangeSpr(Building.def.Building.Drive.DrivingTexPath);
        }

        // Called after the sprite swap because `RefushSpr` treats an active drive as being in a
        // room when it picks the material.
        RefushSpr();
	}
	
	public void OnDriveEnd()
	{
        if (Building.def.Building.Drive != null && !string.IsNullOrEmpty(Building.def.Building.Drive.DrivingTexPath))
        {
            ChangeSpr(Building.def.TexPath);
        }

        RefushSpr();
	}

    public void OnWorkFinished(bool b)
    {
        if(ViewHelper!=null)
        {
            ViewHelper.OnWorkFinished(b);
        }
    }

    /// <summary>
    /// The work texture is used only when the def has one, and `OnWorkEnd` changes back under the
    /// same condition.
    /// </summary>
    public void OnWorkBegin()
    {
        if(!string.IsNullOrEmpty(Building.def.Building.WorkTexPath))
        {
            ChangeSpr(Building.def.Building.WorkTexPath);
        }

        if (ViewHelper != null)
        {
            ViewHelper.OnWorkBegin();
        }
    }

    public void OnWorkEnd()
    {
        if (!string.IsNullOrEmpty(Building.def.Building.WorkTexPath))
        {
            ChangeSpr(Building.def.GetTexPath());
        }

        if (ViewHelper != null)
        {
            ViewHelper.OnWorkEnd();
        }
    }

    /// <summary>
    /// Room dimming factor: 0.8 inside a room and 1 otherwise. It multiplies `maincolor` wherever
    /// colours are applied.
    /// </summary>
    float colorfix = 1f;

    public void EnterRoom()
	{
        colorfix = 0.8f;
        Color c = maincolor * colorfix;
        // Multiplying also scales alpha, for example white (1,1,1,1) × 0.8 gives alpha 0.8, so
        // alpha is forced back to 1.
        c.a = 1;
        Spr.color = c;
    }
	
	public void LeaveRoom()
	{
        colorfix = 1f;
        Spr.color = maincolor * colorfix;
    }

    public void CreateBuildAni()
    {
        // The first call spawns one animator per obstacle grid, or on the building's own key when
        // it has none, placed 0.4 above the grid centre. Later calls replay "idle" on the existing
        // animators.
        if (BuildAnis.Count == 0)
        {
            List<int> obs = Building.ColliderData.GetObstacle(Building.Key);
            if (obs.Count == 0)
                obs.Add(Building.Key);
            foreach (var v in obs)
            {
                GameObject g = GameObject.Instantiate(Resources.Load("BuildAni")) as GameObject;
                Vector3 pos = World.Instance.Key2Position(v) + new Vector3(0, 0.4f, 0);
                // Same depth rule as `SetPostion`, but with +0.1 instead of -0.1.
                pos.z = (int)(pos.y - Building.map.Size + 0.1f);
                g.transform.position = pos;
                Animator ani = g.GetComponent<Animator>();
                BuildAnis.Add(ani);
            }
        }
        else
        {
            foreach (var v in BuildAnis)
            {
                v.Play("idle");
            }
        }
    }

    public void BuildFailed()
    {
        CreateBuildAni();
    }

    public void ResetColor()
    {
        if(this.Spr!=null)
            this.Spr.color = maincolor * colorfix;
        if (Building.def.TileID > 0)
        {
            Color col = maincolor * colorfix;
            MapRender.Instance.SetTileColor(layer, Building.Key, 0, col);
            
            if(Building.def.Building.CanMakeRoom > 0)
            {
                MapRender.Instance.SetTileColor(g_emTileMapType.PlantBuildingTop, Building.Key, 0, col);
            }
        }
    }

    public void OnFire()
    {
        if (bShowFengshui)
            return;
        if (this.Spr != null)
            this.Spr.color = Color.Lerp(GameDefine.FireColor, maincolor * colorfix, Building.Hp / Building.MaxHp);
        if (Building.def.TileID != 0)
        {
            Color col = Color.Lerp(GameDefine.FireColor, maincolor * colorfix, Building.Hp / Building.MaxHp);
            MapRender.Instance.SetTileColor(layer, Building.Key, 0, col);

            if (Building.def.Building.CanMakeRoom > 0)
            {
                MapRender.Instance.SetTileColor(g_emTileMapType.PlantBuildingTop, Building.Key, 0, col);
            }
        }

        if (this.ViewHelper != null)
        {
            this.ViewHelper.OnFire();
        }
    }

    public void ChangeState(g_emBuildingState state)
    {
        // Relies on enum order. From WaitMats onward, a building that produces nothing and has
        // ProduceKind 0 loses its HUD.
        if (state >= g_emBuildingState.WaitMats)
            if (Building.def.Building.Produces == null || Building.def.Building.Produces.Count == 0)
                if (Building.def.Building.ProduceKind == 0 && hud != null)
                {
                    Wnd_GameMain.Instance.RemoveHUD(hud);
                    hud = null;
                }

        Color col = maincolor;
        // Blueprint states are translucent: WaitMats uses alpha 0.4 and other states 0.2, until
        // Working or Finished restore full colour.
        if(state == g_emBuildingState.WaitMats)
        {
            col.a = 0.4f;
        }
        else
        {
            col.a = 0.2f;
        }

        if(state == g_emBuildingState.WaitingMats)
        {
            CreateBuildAni();
        }

        if ( state == g_emBuildingState.Working || state == g_emBuildingState.Finished)
        {
            // Finished construction plays the "Finish" clip and removes the animators after 0.5 s,
            // then turns on light and fog vision.
            DestoruAni(0.5f);
            col = maincolor;
            if(Building.def.Building.NoColour>0)
            {
                col = Color.white;
            }

            TrunOnLight();
            this.TrunOnFogVision();
        }

        // Sprite-drawn buildings only get tinted; tile-drawn buildings and floors go through the
        // tile path below.
        if (Spr.sprite != null)
            Spr.color = col* colorfix;
        else if (Building.def.TileID != 0 || Building.def.Building.IsFloor > 0)
        {
            int id = Building.def.TileID;
            if (Building.def.Building.IsFloor > 0)
            {
                // Floors take their tile ID from their terrain def instead of the building def.
                id = TerrainMgr.Instance.GetTerraniDef(Building.def.Building.FloorDefName).TiledID;
            }

            MapRender.Instance.SetTileColor(layer, Building.Key, 0, col);
            // A fully transparent colour removes the tiles, including the top and edge layers of
            // room-making walls, instead of tinting them.
            if(col.a == 0)
            {
                MapRender.Instance.SetTileData(layer, Building.Key, 0, 0, g_emThingDir.Down);
                if (Building.def.Building.CanMakeRoom>0)
                {
                    MapRender.Instance.SetTileData(g_emTileMapType.PlantBuildingTop, Building.Key, 0, 0, g_emThingDir.Down);
                    MapRender.Instance.SetTileData(g_emTileMapType.PlantBuildingEdge, Building.Key, 0, 0, g_emThingDir.Down);
                }
            }
            else
            {
                if (id != 0 && Building.def.Building.BeMade.InheritStuffTileID>0 && Building.StuffDef != null && Building.StuffDef.Item.BeMaterial.BuildingTileIDWhenBeMain != 0)
                {
                    id = Building.StuffDef.Item.BeMaterial.BuildingTileIDWhenBeMain;
                    // `maincolor` is replaced here, but `col` was already taken from the old
                    // value, so the new colour shows only on later tint calls.
                    maincolor = Building.StuffDef.Item.BeMaterial.ColorWhenBeMain;
                }
                MapRender.Instance.SetTileData(layer, Building.Key, 0, id, Building.Dir);
                if (Building.def.Building.CanMakeRoom > 0)
                {
                    MapRender.Instance.SetTileData(g_emTileMapType.PlantBuildingTop, Building.Key, 0, id, g_emThingDir.Down);
                    ThingDef roof = ThingMgr.Instance.GetDef(g_emThingType.Building, Building.RoofDef);
                    MapRender.Instance.SetTileData(g_emTileMapType.PlantBuildingEdge, Building.Key, 0, roof != null && roof.Building.SpringFlag > 0 ? -44 : -37, g_emThingDir.Down);
                }
            }

            if (Building.def.Building.CanMakeRoom > 0)
            {
                MapRender.Instance.SetTileColor(g_emTileMapType.PlantBuildingTop, Building.Key, 0, col);
            }
            
        }

        //通知附属的view
        if (ViewHelper != null)
        {
            ViewHelper.ChangeState(state);
        }
    }
}
