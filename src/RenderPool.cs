/*
 * A lazily created singleton that caches loaded sprites, textures and building materials by key.
 * It creates the map's command, selection and mouse icons, and holds global snow, leaf and wind
 * values. Building snow is pushed into every cached outdoor building material whenever it changes.
 * Roof, building and plant snow go through the save via Save, then Load and AfterLoad. Destroy
 * removes the icons, empties the caches and drops the instance, so the next Instance call builds a
 * fresh pool.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ObnoVo;
using ObnoVo.SaveLoad;

/// <summary>
/// 渲染资源池：精灵、贴图、材质的缓存，地图上的命令图标和选择图标，积雪、落叶、风等全局渲染参数（积雪随存档保存）
/// </summary>
public class RenderPool
{
    private static RenderPool m_Instance;
    public static RenderPool Instance
    {
        get
        {
            if (m_Instance == null)
                m_Instance = new RenderPool();
            return m_Instance;
        }
    }

    /// <summary>
    /// Pairs an icon path with the GameObject showing it, so RemoveCMDIcon can find an icon by its
    /// path.
    /// </summary>
    private class IconData
    {
        public string Icon;
        public GameObject Obj;
    }

    private Dictionary<string, Sprite> m_mapSprites = new Dictionary<string, Sprite>();
    private Dictionary<string, Texture2D> m_mapTextures = new Dictionary<string, Texture2D>();
    private Dictionary<string, Material> m_mapBuildingMats = new Dictionary<string, Material>();
    /// <summary>
    /// Command icons per grid key. A key stays in the map only while its list is non-empty.
    /// </summary>
    private Dictionary<int, List<IconData>> m_mapCMDIcons = new Dictionary<int, List<IconData>>();
    private List<GameObject> m_lisUIIcons = new List<GameObject>();
    private GameObject m_MouseIcon;
    /// <summary>
    /// Each new icon starts active or inactive by this flag, so icons made while hidden stay
    /// hidden.
    /// </summary>
    private bool m_bIconShow = true;

    /// <summary>
    /// The Add methods keep the snow amounts within 0..1.
    /// </summary>
    private float m_fPlantSnow;
    private float m_fBuildingSnow;
    private float m_fRoofSnow;
    private float m_fPlantLeaf;
    private bool m_bLeafFall;
    private float m_fPlantWind;

    private Material m_ShadowMat;
    private Material m_FlyObjMat;
    private Material[] m_arrFabaoTrailMats;
    private RenderTexture m_NpcViewTex;

    /// <summary>
    /// 角色预览相机的渲染目标
    /// </summary>
    public RenderTexture NpcViewTex
    {
        get
        {
            // Built once at 512 by 512 with a 16-bit depth buffer, then returned on every later
            // call.
            if (m_NpcViewTex == null)
                m_NpcViewTex = new RenderTexture(512, 512, 16);
            return m_NpcViewTex;
        }
    }

    public Material ShadowMat
    {
        get
        {
            if (m_ShadowMat == null)
                m_ShadowMat = LoadMat("Material/NpcShadow");
            return m_ShadowMat;
        }
    }

    public Material FlyObjMat
    {
        get
        {
            if (m_FlyObjMat == null)
                m_FlyObjMat = LoadMat("Material/FlyObj");
            return m_FlyObjMat;
        }
    }

    /// <summary>
    /// 飞剑拖尾的十种材质
    /// </summary>
    public Material[] FabaoTrailMats
    {
        get
        {
            if (m_arrFabaoTrailMats == null)
            {
                // Ten materials, FabaoTrail0 to FabaoTrail9; the array index matches the number in
                // the path.
                m_arrFabaoTrailMats = new Material[10];
                for (int i = 0; i < m_arrFabaoTrailMats.Length; i++)
                    m_arrFabaoTrailMats[i] = LoadMat("Material/FabaoTrail" + i);
            }
            return m_arrFabaoTrailMats;
        }
    }

    private Material LoadMat(string path)
    {
        Material m = Resources.Load<Material>(path);
        // Returns a copy, so changing its name or _Snow does not alter the loaded asset. A missing
        // resource falls back to a new material on the Sprites/Default shader.
        return m != null ? new Material(m) : new Material(Shader.Find("Sprites/Default"));
    }

    public Sprite GetSprite(string path)
    {
        if (string.IsNullOrEmpty(path))
            return null;
        Sprite s;
        // Failed loads are cached too: a path with no sprite stores null, and later calls return
        // that null without loading again.
        if (!m_mapSprites.TryGetValue(path, out s))
        {
            s = Resources.Load<Sprite>(path);
            m_mapSprites[path] = s;
        }
        return s;
    }

    public Texture2D GetTexture2D(string path)
    {
        if (string.IsNullOrEmpty(path))
            return null;
        Texture2D t;
        if (!m_mapTextures.TryGetValue(path, out t))
        {
            t = Resources.Load<Texture2D>(path);
            m_mapTextures[path] = t;
        }
        return t;
    }

    /// <summary>
    /// 下载网络图片，失败时回调 null
    /// </summary>
    public void GetWWWTexture(string url, Action<Texture2D> cb)
    {
        Texture2D t;
        // URLs share the texture cache with resource paths. A downloaded texture is served from
        // the cache afterwards, while a failed download is not cached and is fetched again next
        // time.
        if (m_mapTextures.TryGetValue(url, out t))
        {
            cb(t);
            return;
        }
        WWW w = new WWW(url);
        // A request that has already finished is handled at once. Otherwise WaitWWW yields the
        // request and then finishes the same way.
        if (w.isDone)
            OnWWWDone(url, w, cb);
        else
            KCoroutine.StartCoroutine(WaitWWW(url, w, cb));
    }

    private System.Collections.IEnumerable WaitWWW(string url, WWW w, Action<Texture2D> cb)
    {
        yield return w;
        OnWWWDone(url, w, cb);
    }

    private void OnWWWDone(string url, WWW w, Action<Texture2D> cb)
    {
        // On error the warning is logged and cb receives null, with nothing cached.
        if (!string.IsNullOrEmpty(w.error))
        {
            KLog.Warn("GetWWWTexture " + url + ": " + w.error);
            cb(null);
            return;
        }
        m_mapTextures[url] = w.texture;
        cb(w.texture);
    }

    /// <summary>
    /// 建筑材质：按贴图、建筑、材料、是否在室内缓存，带当前积雪
    /// </summary>
    public Material GetBuildingMat(string tex, string defname, string stuff, bool room)
    {
        // The key joins all four arguments. For example, tex "a", defname "Wall", stuff "Wood" and
        // room false give "a|Wall|Wood|False", so the same wall indoors gets a separate material.
        string key = string.Format("{0}|{1}|{2}|{3}", tex, defname, stuff, room);
        Material m;
        if (!m_mapBuildingMats.TryGetValue(key, out m))
        {
            m = LoadMat(room ? "Material/BuildingInRoom" : "Material/Building");
            m.name = key;
            Sprite s = GetSprite(tex);
            if (s != null)
                m.mainTexture = s.texture;
            // _InRoom marks indoor materials so ApplySnow skips them; indoor materials always keep
            // zero snow.
            m.SetFloat("_InRoom", room ? 1f : 0f);
            // A new outdoor material starts with the current building snow. Later changes reach it
            // through ApplySnow.
            m.SetFloat("_Snow", room ? 0f : m_fBuildingSnow);
            m_mapBuildingMats[key] = m;
        }
        return m;
    }

    public void AddPlantSnow(float v)
    {
        // Clamped: 0.8 plus 0.5 gives 1, and a negative v lowers the value but never below 0.
        m_fPlantSnow = Mathf.Clamp01(m_fPlantSnow + v);
    }

    public void AddBuildingSnow(float v)
    {
        m_fBuildingSnow = Mathf.Clamp01(m_fBuildingSnow + v);
        // Unlike plant and roof snow, building snow is written at once into the cached materials.
        ApplySnow();
    }

    public void AddRoofSnow(float v)
    {
        m_fRoofSnow = Mathf.Clamp01(m_fRoofSnow + v);
    }

    /// <summary>
    /// 落叶程度 v（0~1），fall 为真时正在落叶（秋），否则在长叶
    /// </summary>
    public void SetPlantLeaf(float v, bool fall)
    {
        m_fPlantLeaf = Mathf.Clamp01(v);
        m_bLeafFall = fall;
    }

    public void SetPlantWind(float v)
    {
        m_fPlantWind = v;
    }

    private void ApplySnow()
    {
        foreach (KeyValuePair<string, Material> kv in m_mapBuildingMats)
        {
            if (kv.Value.GetFloat("_InRoom") == 0f)
                kv.Value.SetFloat("_Snow", m_fBuildingSnow);
        }
    }

    #region 图标
    /// <summary>
    /// 在格子上显示命令图标，同一格的多个图标横向排开
    /// </summary>
    public void AddCMDIcon(int key, string icon, float scale)
    {
        List<IconData> list;
        if (!m_mapCMDIcons.TryGetValue(key, out list))
        {
            list = new List<IconData>();
            m_mapCMDIcons[key] = list;
        }
        // A scale of 0 or less falls back to 1.
        GameObject obj = NewIcon("CMDIcon", icon, GridMgr.Inst.Grid2Postion(key), scale > 0 ? scale : 1f);
        list.Add(new IconData() { Icon = icon, Obj = obj });
        LayoutIcons(key, list);
    }

    public void RemoveCMDIcon(int key, string icon)
    {
        List<IconData> list;
        if (!m_mapCMDIcons.TryGetValue(key, out list))
            return;
        // Only the first icon with this path is removed, so the same icon added twice on a cell
        // needs two calls.
        int index = list.FindIndex(d => d.Icon == icon);
        if (index < 0)
            return;
        UnityEngine.Object.Destroy(list[index].Obj);
        list.RemoveAt(index);
        if (list.Count == 0)
            m_mapCMDIcons.Remove(key);
        else
            LayoutIcons(key, list);
    }

    private void LayoutIcons(int key, List<IconData> list)
    {
        Vector3 pos = GridMgr.Inst.Grid2Postion(key);
        for (int i = 0; i < list.Count; i++)
            list[i].Obj.transform.position = pos + new Vector3((i - (list.Count - 1) * 0.5f) * 0.5f, 0.3f, 0);
    }

    /// <summary>
    /// 框选时格子上的临时图标
    /// </summary>
    public void AddUIIcon(int key, string icon)
    {
        // The key only places the icon. These icons are not stored by key and are removed together
        // by RemoveALLUIIcon.
        m_lisUIIcons.Add(NewIcon("UIIcon", icon, GridMgr.Inst.Grid2Postion(key), 1f));
    }

    public void RemoveALLUIIcon()
    {
        for (int i = 0; i < m_lisUIIcons.Count; i++)
            UnityEngine.Object.Destroy(m_lisUIIcons[i]);
        m_lisUIIcons.Clear();
    }

    /// <summary>
    /// 显示或隐藏所有地图图标
    /// </summary>
    public void SetIconShow(bool show)
    {
        // The mouse icon is not affected here.
        m_bIconShow = show;
        foreach (KeyValuePair<int, List<IconData>> kv in m_mapCMDIcons)
        {
            foreach (IconData d in kv.Value)
                d.Obj.SetActive(show);
        }
        foreach (GameObject obj in m_lisUIIcons)
            obj.SetActive(show);
    }

    /// <summary>
    /// 鼠标旁的操作图标，null 为不显示
    /// </summary>
    public void SetMouseIcon(string icon)
    {
        if (string.IsNullOrEmpty(icon))
        {
            if (m_MouseIcon != null)
                m_MouseIcon.SetActive(false);
            return;
        }
        // The mouse icon object is created once and reused; later calls only swap its sprite and
        // show it.
        if (m_MouseIcon == null)
            m_MouseIcon = NewIcon("MouseIcon", icon, Vector3.zero, 1f);
        m_MouseIcon.GetComponent<SpriteRenderer>().sprite = GetSprite(icon);
        m_MouseIcon.SetActive(true);
    }

    private GameObject NewIcon(string name, string icon, Vector3 pos, float scale)
    {
        GameObject obj = new GameObject(name);
        SpriteRenderer sr = obj.AddComponent<SpriteRenderer>();
        sr.sprite = GetSprite(icon);
        sr.sortingLayerName = "UI";
        obj.transform.position = pos;
        obj.transform.localScale = Vector3.one * scale;
        obj.SetActive(m_bIconShow);
        return obj;
    }
    #endregion

    #region 存档
    public void Save(SL_World world)
    {
        // Only the three snow values are saved; leaf and wind are not.
        world.Render = new SL_RENDER() { RoofSnow = m_fRoofSnow, BuildingSnow = m_fBuildingSnow, PlantSnow = m_fPlantSnow };
    }

    public void Load(SL_World world)
    {
        // A save without render data leaves the current snow values as they are.
        if (world.Render == null)
            return;
        m_fRoofSnow = world.Render.RoofSnow;
        m_fBuildingSnow = world.Render.BuildingSnow;
        m_fPlantSnow = world.Render.PlantSnow;
    }

    public void AfterLoad(SL_World world)
    {
        // Load only sets the numbers, so AfterLoad must follow it to push building snow into
        // materials that are already cached.
        ApplySnow();
    }
    #endregion

    /// <summary>
    /// 离开游戏场景：清掉图标和缓存
    /// </summary>
    public void Destroy()
    {
        RemoveALLUIIcon();
        foreach (KeyValuePair<int, List<IconData>> kv in m_mapCMDIcons)
        {
            foreach (IconData d in kv.Value)
                UnityEngine.Object.Destroy(d.Obj);
        }
        m_mapCMDIcons.Clear();
        if (m_MouseIcon != null)
            UnityEngine.Object.Destroy(m_MouseIcon);
        m_mapSprites.Clear();
        m_mapTextures.Clear();
        m_mapBuildingMats.Clear();
        // With the static reference cleared, the next Instance call creates a new, empty pool.
        m_Instance = null;
    }
}
