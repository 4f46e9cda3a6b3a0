/*
 * Draws the game map and its effects from one scene-wide instance: two terrain brush layers, tile
 * maps, a ling overlay texture, fire and dust effects per grid cell, lightning strikes, and a
 * minimap. Awake publishes the instance, and Init must run after World.Instance.map exists,
 * because the shadow renderer and later texture code read it. Cells are drawn either as brush
 * strokes or as Floor tiles; mask and mesh rebuilds can be deferred and done once, as the
 * whole-map pass does. MiniMapRender keeps a colour per cell and is stepped each frame by Update
 * so that its texture uploads are throttled.
 */
using CreativeSpore.SuperTilemapEditor;
using DigitalRuby.WeatherMaker;
using Es.InkPainter.Sample;
using System.Collections.Generic;
using UnityEngine;
using ObnoVo;
public class MapRender : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared by both OnDestroy and Destroy, so it is null before Awake and after
    /// teardown.
    /// </summary>
    public static MapRender Instance { get; private set; }

    public GameObject MouseLight;
    public WeatherMakerScript WeatherMaker;
    public TilemapGroup Tilemaps;
    public TerrainBurshHelper Terrain1;
    public TerrainBurshHelper Terrain2;
    public LingShowHelper LingShow;
    public LingShowHelper FloorSnowShow;
    public ShadowRender Shadow;

    public GameObject ThingRoot;
    public Camera SkyCamera;
    public Light SunLight;
    public Color MorningColor;
    public Color NoonColor;
    public Color NightColor;
    public Color SkyColor
    {
        get { return SkyCamera.backgroundColor; }
        set { SkyCamera.backgroundColor = value; }
    }
    public LineView LineView;
    public FoW.FogOfWar Fog;
    public WeatherMakerLightningBoltPrefabScript LightningBoltScript;
    public Color NoonTargetColor;
    public Color NoonColorBak;
    public Renderer PainRender;
    public Es.InkPainter.InkCanvas PaintPanel;
    public MousePainterDORROTIX MousePainter;

    public MiniMapRender MiniMap;

    /// <summary>
    /// Live fire effects keyed by grid key, created, rescaled and removed only by OnSpreadChange.
    /// </summary>
    private Dictionary<int, GameObject> m_mapFire = new Dictionary<int, GameObject>();
    /// <summary>
    /// Dust objects keyed by grid key, so each cell holds at most one.
    /// </summary>
    private Dictionary<int, GameObject> m_mapDust = new Dictionary<int, GameObject>();

    public Texture2D lingrender;

    private void Awake()
    {
        Instance = this;
    }
    /// <summary>
    /// Reads World.Instance.map on every access rather than caching it.
    /// </summary>
    private Map map { get { return World.Instance.map; } }
    /// <summary>
    /// Every helper is given the same size, the number of cells per side. Biome textures fill slots
    /// 0–3 of each brush layer; a null or empty path leaves that slot as the helper had it.
    /// </summary>
    public void Init(BiomeDef biomedef, int size)
    {
        //大地图图形
        MiniMap = new MiniMapRender();
        NoonColorBak = NoonColor;
        NoonTargetColor = NoonColor;
        ThingRoot = new GameObject("_thingroot");

        WeatherMaker.Precipitation = WeatherMakerPrecipitationType.None;
        Terrain1.Init(size);
        Terrain2.Init(size);
        LingShow.Init(size, false, true);
        MiniMap.Init(size);
        FloorSnowShow.Init(size, true, false);
        if (biomedef.BurshLayer1 != null)
        {
            if (!string.IsNullOrEmpty(biomedef.BurshLayer1.Texture0))
            {
                Terrain1.SetTexture(0, Resources.Load<Texture2D>(biomedef.BurshLayer1.Texture0));
            }
            if (!string.IsNullOrEmpty(biomedef.BurshLayer1.Texture1))
            {
                Terrain1.SetTexture(1, Resources.Load<Texture2D>(biomedef.BurshLayer1.Texture1));
            }
            if (!string.IsNullOrEmpty(biomedef.BurshLayer1.Texture2))
            {
                Terrain1.SetTexture(2, Resources.Load<Texture2D>(biomedef.BurshLayer1.Texture2));
            }
            if (!string.IsNullOrEmpty(biomedef.BurshLayer1.Texture3))
            {
                Terrain1.SetTexture(3, Resources.Load<Texture2D>(biomedef.BurshLayer1.Texture3));
            }
        }
        if (biomedef.BurshLayer2 != null)
        {
            if (!string.IsNullOrEmpty(biomedef.BurshLayer2.Texture0))
            {
                Terrain2.SetTexture(0, Resources.Load<Texture2D>(biomedef.BurshLayer2.Texture0));
            }
            if (!string.IsNullOrEmpty(biomedef.BurshLayer2.Texture1))
            {
                Terrain2.SetTexture(1, Resources.Load<Texture2D>(biomedef.BurshLayer2.Texture1));
            }
            if (!string.IsNullOrEmpty(biomedef.BurshLayer2.Texture2))
            {
                Terrain2.SetTexture(2, Resources.Load<Texture2D>(biomedef.BurshLayer2.Texture2));
            }
            if (!string.IsNullOrEmpty(biomedef.BurshLayer2.Texture3))
            {
                Terrain2.SetTexture(3, Resources.Load<Texture2D>(biomedef.BurshLayer2.Texture3));
            }
        }

        Shadow = new ShadowRender(map);

        // Starts roof tiles with no snow.
        GetTilemap(g_emTileMapType.PlantBuildingRoof).Material.SetFloat("_SnowValue", 0);

        EventMgr.Instance.RegisterEvent(g_emEvent.SpreadChange, OnSpreadChange);
    }
    public void AddXianHe()
    {
        ResourceLoader.Inst.NewGameObjectAsync("Effect/System/Xianhe");
    }
    public void AddLong()
    {
        ResourceLoader.Inst.NewGameObjectAsync("Mod/Npc/Long/Long");
    }
    public void AddDust(int key)
    {
        if (m_mapDust.ContainsKey(key))
        {
            return;
        }

        // Random.Range with int bounds excludes the upper bound, so this picks Dust1 or Dust2,
        // with a random Z rotation and a scale from 0.7 to 1.3.
        GameObject obj = ResourceLoader.Inst.NewGameObject("Item/Dust" + UnityEngine.Random.Range(1, 3), GridMgr.Inst.Grid2Postion(key), Quaternion.Euler(0, 0, Random.Range(0f, 360f)));
        obj.transform.localScale = Vector3.one * UnityEngine.Random.Range(0.7f, 1.3f);
        m_mapDust[key] = obj;
    }
    public void RemoveDust(int key)
    {
        if (!m_mapDust.ContainsKey(key))
        {
            return;
        }

        // Returned to the ResourceLoader pool rather than destroyed.
        ResourceLoader.Inst.Recycle(m_mapDust[key]);
        m_mapDust.Remove(key);
    }
    /// <summary>
    /// Expects objs as kind, grid key and value. Any positive value creates or rescales the cell's
    /// fire effect, and zero or less removes it.
    /// </summary>
    void OnSpreadChange(Thing t, params object[] objs)
    {
        g_emSpreadKind kind = (g_emSpreadKind)objs[0];
        int key = (int)objs[1];
        int val = (int)objs[2];

        GameObject effect = null;
        m_mapFire.TryGetValue(key, out effect);
        if (val > 0)
        {
            if (effect == null)
            {
                effect = Instantiate(Resources.Load("Effect/System/fire")) as GameObject;
                effect.transform.position = GridMgr.Inst.Grid2Postion(key);
                m_mapFire[key] = effect;
            }
            // Scale runs from 0.5 at val 1 through 1.0 at val 2 to 1.5 at val 3. Mathf.Lerp clamps
            // its factor to 0–1, so values above 3 stay at 1.5.
            effect.transform.localScale = Vector3.one * Mathf.Lerp(0.5f, 1.5f, (val - 1f) / 2f);
        }
        else
        {
            if (effect != null)
            {
                // Fire effects come from Instantiate, so they are destroyed here rather than
                // recycled.
                ResourceLoader.Destroy(effect);
                m_mapFire.Remove(key);
            }
        }
    }
    public Tilemap GetTilemap(g_emTileMapType maptype)
    {
        // The enum value is used directly as an array index, so the order of Tilemaps must match
        // g_emTileMapType.
        return Tilemaps.Tilemaps[(int)maptype];
    }
    void OnDestroy()
    {
        MiniMap.Destroy();
        Instance = null;
    }

    /// <summary>
    /// Moves or sets a tile: a positive oldkey is erased first, then key gets id and dir, and an
    /// optional colour is applied afterwards.
    /// </summary>
    public void SetTileData(g_emTileMapType maptype, int key, int oldkey, int id, g_emThingDir dir = g_emThingDir.Down, Color? color = null)
    {
        if (GameMain.Instance.NoTilemap)
            return;
        if (maptype == g_emTileMapType.Floor)
        {
            // Floor changes are mirrored on TerrainDetail: any non-zero floor id sets detail tile
            // 1 there, and id 0 erases it.
            SetTileData(g_emTileMapType.TerrainDetail, key, oldkey, id != 0 ? 1 : 0);
        }
        Tilemap tilemap = GetTilemap(maptype);
        if (oldkey > 0)
        {
            SetTileData(tilemap, oldkey, 0, g_emThingDir.Down);
        }
        SetTileData(tilemap, key, id, dir);
        if (color != null)
        {
            SetTileColor(maptype, key, 0, color.Value);
        }
    }
    public void SetTileColor(g_emTileMapType maptype, int key, int oldkey, Color color)
    {
        if (GameMain.Instance.NoTilemap)
            return;
        // Converts oldkey before the check, but the result is only used when oldkey is positive.
        var ps = GridMgr.Inst.Key2P(oldkey);
        Tilemap tilemap = GetTilemap(maptype);
        if (oldkey > 0)
        {
            // The old cell's tint is reset to white.
            tilemap.SetTileColor(ps[0], ps[1], Color.white);
        }
        ps = GridMgr.Inst.Key2P(key);
        tilemap.SetTileColor(ps[0], ps[1], color);
        tilemap.SetTileData(ps[0], ps[1], tilemap.GetTileData(ps[0], ps[1]));

        tilemap.UpdateMesh();
    }

    /// <summary>
    /// Creates the ling texture on first use: one Alpha8 pixel per map cell, clamped at the edges,
    /// handed to LingShow and filled with clear. No Apply happens here; UpdateLingTex uploads it.
    /// </summary>
    public Texture2D GetLingTex()
    {
        if (lingrender == null)
        {
            lingrender = new Texture2D(World.Instance.map.Size, World.Instance.map.Size, TextureFormat.Alpha8, false);
            lingrender.wrapMode = TextureWrapMode.Clamp;
            LingShow.SetTex(lingrender);

            //光芒贴图清空
            for (int i = 0; i < World.Instance.map.Size; i++)
            {
                for (int j = 0; j < World.Instance.map.Size; j++)
                {
                    lingrender.SetPixel(i, j, Color.clear);
                }
            }
        }
        return lingrender;
    }
    /// <summary>
    /// Repeats the lazy creation from GetLingTex, then rewrites only the cells that GetAllLing
    /// returns. Cells not in that list keep their previous pixel.
    /// </summary>
    public void UpdateLingTex()
    {
        if (lingrender == null)
        {
            lingrender = new Texture2D(World.Instance.map.Size, World.Instance.map.Size, TextureFormat.Alpha8, false);
            lingrender.wrapMode = TextureWrapMode.Clamp;
            LingShow.SetTex(lingrender);

            //光芒贴图清空
            for (int i = 0; i < World.Instance.map.Size; i++)
            {
                for (int j = 0; j < World.Instance.map.Size; j++)
                {
                    lingrender.SetPixel(i, j, Color.clear);
                }
            }
        }
        var daos = World.Instance.map.Ling.GetAllLing();
        int tempx, tempy;
        foreach (var item in daos)
        {
            Color c = Color.clear;
            GridMgr.Inst.Key2P(item, out tempx, out tempy);
            if (map.IsInLight(item))
            {
                float v = map.GetLing(item);
                // Alpha scales ling against 300; for example, ling 150 gives 0.5, and 300 or more
                // saturates the Alpha8 channel. Cells that are not lit are written clear.
                c.a = v / 300f;
            }
            lingrender.SetPixel(tempx, tempy, c);
        }
        lingrender.Apply();
    }
    public void CleanTileData(g_emTileMapType type)
    {
        if (GameMain.Instance.NoTilemap)
            return;
        Tilemap tilemap = GetTilemap(type);
        tilemap.ClearMap();
        tilemap.UpdateMesh();
    }
    /// <summary>
    /// Id 0 erases the tile, a positive id sets that tile with flags from dir, and a negative id
    /// writes raw tile data. Invalid keys are ignored, and the mesh is rebuilt on every call.
    /// </summary>
    public static void SetTileData(Tilemap tilemap, int key, int id, g_emThingDir dir = g_emThingDir.Down)
    {
        if (GameMain.Instance.NoTilemap)
            return;
        if (!GridMgr.Inst.KeyVaild(key))
            return;

        var ps = GridMgr.Inst.Key2P(key);
        if (id == 0)
        {
            tilemap.Erase(ps[0], ps[1]);
        }
        else if (id > 0)
        {
            tilemap.SetTileData(ps[0], ps[1], id, 0, GameDefine.Dir2TileFlag(dir));
        }
        else
        {
            // The negated id goes into the upper 16 bits; for example, -3 becomes 3 << 16 =
            // 196608.
            tilemap.SetTileData(ps[0], ps[1], (uint)(-id << 16));//Floor
        }
        tilemap.UpdateMesh();
    }

    /// <summary>
    /// RenderLayer is read as two digits: the tens digit picks the brush helper and the units digit
    /// picks the texture layer. For example, 13 paints layer 3 on Terrain1 and 21 paints layer 1 on
    /// Terrain2. Otherwise a non-zero TiledID becomes a Floor tile. With update false, the terrain
    /// mask rebuild is left to the caller.
    /// </summary>
    public void DrawTerrain(int i, int j, TerrainDef t, bool update = false, string stuff = null, g_emThingDir dir = g_emThingDir.Down)
    {
        if (GameMain.Instance == null || GameMain.Instance.NoTilemap)
            return;
        if (t == null)
        {
            return;
        }
        bool needupdateterrain = false;
        bool needupdatefloor = false;
        if (t.RenderLayer > 0)
        {
            var l1 = t.RenderLayer / 10;
            var l2 = t.RenderLayer % 10;
            if (l1 == 1)
            {
                Terrain1.DrawBrush(i, j, l2, t.Color, false, false);
                // With NextBase set, a Terrain1 stroke also paints base layer 0 on Terrain2.
                if (t.NextBase > 0)
                {
                    Terrain2.DrawBrush(i, j, 0, t.Color, true, false);
                }
            }
            if (l1 == 2)
            {
                Terrain2.DrawBrush(i, j, l2, t.Color, false, true);
            }
            // Set for any positive RenderLayer, even one whose tens digit is neither 1 nor 2,
            // which draws nothing.
            needupdateterrain = true;
        }
        else if (t.TiledID != 0)
        {
            var key = GridMgr.Inst.P2Key(i, j);
            SetTileData(g_emTileMapType.Floor, key, 0, t.TiledID, dir);
            if (!string.IsNullOrEmpty(stuff))
            {
                // The floor is tinted with the ColorWhenBeFloor of the building material named by
                // stuff; without stuff it stays white.
                SetTileColor(g_emTileMapType.Floor, key, 0, ThingMgr.Instance.GetDef(g_emThingType.Item, stuff).Item.BeMaterial.ColorWhenBeFloor);
            }
            else
            {
                SetTileColor(g_emTileMapType.Floor, key, 0, Color.white);
            }
            needupdatefloor = true;
        }
        if (update)
        {
            if (needupdateterrain)
            {
                Terrain1.UpdateMask();
                Terrain2.UpdateMask();
            }
            if (needupdatefloor)
            {
                GetTilemap(g_emTileMapType.Floor).UpdateMesh();
            }
        }
    }
    /// <summary>
    /// Goes through the instance SetTileData with id 0, so the matching TerrainDetail tile is
    /// erased too.
    /// </summary>
    public void RemoveFloor(int key)
    {
        if (GameMain.Instance.NoTilemap)
            return;
        SetTileData(g_emTileMapType.Floor, key, 0, 0);
        GetTilemap(g_emTileMapType.Floor).UpdateMesh();
    }
    /// <summary>
    /// No stuff or dir is passed on, so floors drawn here get the default Down direction and a
    /// white tint.
    /// </summary>
    public void DrawTerrain(int key, TerrainDef t, bool update = false)
    {
        if (GameMain.Instance.NoTilemap)
            return;
        if (t == null)
        {
            return;
        }
        int ii, jj;
        GridMgr.Inst.Key2P(key, out ii, out jj);
        DrawTerrain(ii, jj, t, update);
    }
    /// <summary>
    /// For each cell, draws the top terrain with its material and direction, then the terrain
    /// underneath it when that is a different object, all without per-cell mask rebuilds. Masks,
    /// the floor mesh and the minimap are refreshed once at the end, and the elapsed milliseconds
    /// are logged.
    /// </summary>
    public void DrawTerrain(Map map, TerrainData data)
    {
        if (GameMain.Instance.NoTilemap)
            return;
        //大地图相关
        var now = System.Environment.TickCount;
        for (int i = 0; i < map.Size; i++)
        {
            for (int j = 0; j < map.Size; j++)
            {
                string stuff = null;
                g_emThingDir dir = g_emThingDir.Down;
                var t = data.GetTerrain(i, j, out stuff, out dir);
                DrawTerrain(i, j, t, false, stuff, dir);
                var t2 = data.GetTerrainUnder(i, j);
                // Casting to object makes this a reference comparison, bypassing any overloaded
                // ==.
                if ((object)t2 != (object)t && t2 != null)
                {
                    DrawTerrain(i, j, t2);
                }
            }
        }
        Terrain1.UpdateMask();
        Terrain2.UpdateMask();
        GetTilemap(g_emTileMapType.Floor).UpdateMesh();
        MiniMap.DrawTerrain();
        KLog.Dbg("DrawTerrainCost:{0}", System.Environment.TickCount - now);
    }
    /// <summary>
    /// The light's scale is r times 1.5; for example, r = 4 gives 6. Its thing is reset to null so
    /// the light is not tied to any thing.
    /// </summary>
    public LightHepler CreateLight(int r, Color color, float Value)
    {
        GameObject light1 = ResourceLoader.Inst.NewGameObject("Light");
        light1.transform.localScale = Vector3.one * r * 1.5f;
        LightHepler hepler = light1.GetComponent<LightHepler>();
        hepler.Color1 = color;
        hepler.thing = null;
        return hepler;
    }
    public void Strike(int key, float weight = 0.5f, float complex = 0.2f)
    {
        Vector3 pos = GridMgr.Inst.Grid2Postion(key);
        // The bolt starts 10–20 units above the target and up to 10 units to either side, since
        // the range of the left offset includes negative values.
        Vector3 start = pos + Vector3.up * UnityEngine.Random.Range(10f, 20f);
        start += Vector3.left * Random.Range(-10f, 10f);
        Strike(start, pos, weight, complex);
    }
    public void Strike(Vector3? _start, Vector3? _end, float weight = 0.5f, float complex = 0.2f, bool hit = true)
    {
        // ChaosFactor must be set before Trigger for it to shape this bolt.
        LightningBoltScript.ChaosFactor = complex;
        LightningBoltScript.Trigger(_start, _end);
        if (hit)
        {
            // With hit set, a BoltHit effect is requested from the pool at the end point; the
            // strike sound plays in every case.
            GameObject effect = EffectPool.Instance.GetEffect((int)g_emParticalEffectType.BoltHit, _end, 2f, false);
        }
        WeatherMaker.LightningScript.PlayStrikeSound(true, 0.5f);
    }

    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        // MiniMap is created in Init, so it can be null on frames before Init runs.
        if (MiniMap != null)
        {
            MiniMap.Update(Time.deltaTime);
        }
    }


    /// <summary>
    /// Releases the ling texture and clears Instance; the minimap is released separately in
    /// OnDestroy.
    /// </summary>
    public void Destroy()
    {
        Destroy(lingrender);
        Instance = null;
    }
}

public class MiniMapRender
{
    /// <summary>
    /// Values index Colors: Mine gets the dark brown entry, Wall white and Building cyan. None
    /// restores the terrain colour instead of using Colors.
    /// </summary>
    public enum MiniMapType
    {
        None,
        Mine,
        Wall,
        Building
    }

    /// <summary>
    /// Undertex holds the per-cell colours and is the texture Update uploads. RGB24 has no alpha
    /// channel, so clear pixels come out black.
    /// </summary>
    public Texture2D Undertex;
    public Texture2D tex;
    private int size;
    bool terrain;
    static Color[] Colors = new Color[]
    {
        Color.clear,
        GameUlt.HtmlString2Color("#322A17FF"),
        Color.white,
        Color.cyan
    };
    /// <summary>
    /// Countdown to the next upload: the first upload comes after 0.1 seconds, and later ones every
    /// second.
    /// </summary>
    float upadtedt = 0.1f;
    bool needupdate = true;
    /// <summary>
    /// Keys marked by SetPoint before the first DrawTerrain, which skips them so the first terrain
    /// pass does not paint over them.
    /// </summary>
    List<int> Seted = new List<int>();
    /// <summary>
    /// Only tex is cleared and applied; Undertex is filled later by DrawTerrain and SetPoint.
    /// </summary>
    public void Init(int size)
    {
        Undertex = new Texture2D(size, size, TextureFormat.RGB24,false);
        tex = new Texture2D(size, size, TextureFormat.RGB24, false);
        this.size = size;
        for (int i = 0; i < size; i++)
        {
            for (int j = 0; j < size; j++)
            {
                tex.SetPixel(i, j, Color.clear);
            }
        }
        tex.Apply();
    }
    /// <summary>
    /// Colours each cell from GetTerrainUnder2Top, leaving cells with no terrain unchanged. Setting
    /// terrain stops SetPoint from recording further keys. The upload is left to Update.
    /// </summary>
    public void DrawTerrain()
    {
        for (int i = 0; i < size; i++)
        {
            for (int j = 0; j < size; j++)
            {
                if (Seted.Count > 0 && Seted.Contains(GridMgr.Inst.P2Key(i, j)))
                {
                    continue;
                }
                var t = World.Instance.map.Terrain.GetTerrainUnder2Top(i, j);
                if (t != null)
                {
                    Undertex.SetPixel(i, j, t.MiniColor);
                }
            }
        }
        terrain = true;
    }
    public void OpenFog(int key)
    {

    }
    /// <summary>
    /// Marks one cell with a palette colour, or with None restores its terrain colour, then
    /// requests an upload.
    /// </summary>
    public void SetPoint(int key, MiniMapType t)
    {
        var ps = GridMgr.Inst.Key2P(key);
        if (t == MiniMapType.None)
        {
            var terrain = World.Instance.map.Terrain.GetTerrainUnder2Top(ps[0], ps[1]);
            if (terrain != null)
            {
                Undertex.SetPixel(ps[0], ps[1], terrain.MiniColor);
            }
        }
        else
        {
            Undertex.SetPixel(ps[0], ps[1], Colors[(int)t]);
            if (!this.terrain)
            {
                Seted.Add(key);
            }
        }
        NeedUpdate();
    }
    public void NeedUpdate()
    {
        needupdate = true;
    }
    /// <summary>
    /// Counts down and, when the countdown reaches zero or less, resets it to one second and
    /// uploads Undertex if an update was requested. For example, with 0.016-second frames the first
    /// upload happens on the seventh frame.
    /// </summary>
    public void Update(float dt)
    {
        if (upadtedt > 0)
        {
            upadtedt -= dt;
            if (upadtedt <= 0)
            {
                upadtedt = 1;
                if (needupdate)
                {
                    Undertex.Apply();
                }
            }
        }
    }
    /// <summary>
    /// Fields are set to null after destruction, so calling Destroy again does nothing.
    /// </summary>
    public void Destroy()
    {
        if (Undertex != null)
        {
            Object.Destroy(Undertex); Undertex = null;
        }
        if (tex != null)
        {
            Object.Destroy(tex); tex = null;
        }
    }
}
