/*
 * Drives the view of a flying treasure. Init shows either an async-loaded 3D model or a tinted
 * sprite, SetTrailIndex attaches a trail prefab, and SetHeight scales the body and trails by
 * height. Each frame, Update draws HandLine as a 20-point Bézier curve from the owner's hand to
 * this object, bent according to the point given to SetTarget. Objects created here are destroyed,
 * not recycled, when the component is disabled.
 */
using ObnoVo;
using UnityEngine;
using ObnoVo.Fight;

public class FabaoHelper : MonoBehaviour
{
    public ItemView View;
    public LineRenderer HandLine;
    public FabaoBase fabao;

    /// <summary>
    /// Suffixes for element trail prefabs, indexed by the ones digit of a trail index of 10 or
    /// more. It has seven entries, so that digit must be 0 to 6.
    /// </summary>
    private static string[] ElementFlag=new string[]
        {
            "e",
            "e",
            "g",
            "b",
            "r",
            "y",
            "e"
        };
    

    /// <summary>
    /// The aim point from SetTarget, which Update uses only to bend the hand line.
    /// </summary>
    private Vector3 target;
    public TrailRenderer[] trails;

    /// <summary>
    /// Base trail lifetime from SetTrailLength, which SetHeight then multiplies.
    /// </summary>
    private float traillength;

    private GameObject trailobj;

    private Bezier myBezier = new Bezier();

    public bool IsJieCloud;
    private GameObject mod;
    /// <summary>
    /// Base body scale from SetScale. SetHeight reads it, so SetScale has to come first to take
    /// effect.
    /// </summary>
    private float scale = 1;
    // Use this for initialization
    void Start()
    {
        // Must equal the 20 points Update writes each frame.
        HandLine.positionCount = 20;
    }
    // Update is called once per frame
    void Update()
    {
        if(fabao == null||fabao.OwnerNpc == null||fabao.OwnerNpc.view == null)
        {
            HandLine.enabled = false;
        }
        else
        {
            // The line is hidden whenever the mode is not None, or while the target is another
            // treasure flagged IsJieCloud.
            if (fabao.Mode != g_emFaBaoMode.None || (fabao.Target != null && fabao.Target.FB_Type == g_emFaBaoTargetType.FaBao && (fabao.Target as FabaoBase).IsJieCloud))
            {
                HandLine.enabled = false;
            }
            else
            {
                HandLine.enabled = true;
                var p1 = fabao.OwnerNpc.view.HandPos;
                myBezier.p0 = p1;
                myBezier.p3 = transform.position;
                // Both directions are flattened to the XY plane, so the dot and cross products
                // below measure the target's angle against the hand-to-self line.
                var dir1 = (target - p1).normalized;
                dir1.z = 0;
                var dir2 = (transform.position - p1).normalized;
                dir2.z = 0;
                var d1 = Vector2.Distance(target, p1);
                var d2 = Vector2.Distance(transform.position, p1);
                var realD = 1f;
                var k = 1f;
                // k = sin(d2 / 7 - 0.5) makes the bend grow with distance. At d2 = 7, k is about
                // 0.48 and realD about 3.4. Below d2 = 3.5 the sine is negative, so k and realD
                // are clamped to 0 and both middle control points become the zero vector.
                k = Mathf.Sin(d2 / 7f - 0.5f);
                realD = k * d2;
                if (k < 0)
                {
                    realD = 0;
                    k = 0;
                }
                myBezier.p1 = new Vector3(Vector3.Dot(dir1, dir2) * realD, -Vector3.Cross(dir1, dir2).z * realD, 0);
                // The relative distance gap is clamped to ±5 before being scaled by k. For
                // example, d1 = 10 and d2 = 5 give 1 × k on both axes.
                myBezier.p2 = new Vector3(Mathf.Clamp((d1 - d2) / d2, -5, 5) * k, Mathf.Clamp((d1 - d2) / d2, -5, 5) * k, 0);

                for (int i = 1; i <= 20; i++)
                {
                    // Samples run at t = 0, 0.05 … 0.95, one for each HandLine point.
                    Vector3 pointAtTime = myBezier.GetPointAtTime((i - 1) / 20f);
                    HandLine.SetPosition(i - 1, pointAtTime);
                }
            }
        }
    }

    /// <summary>
    /// JieCloud treasures are left as they are. If an equip model path exists, the model loads
    /// asynchronously and hides the sprite. Otherwise the sprite comes from the definition of
    /// item.Fabao.Oitem, tinted by the item's color or its stuff material.
    /// </summary>
    public void Init(ItemThing item)
    {
        if (!IsJieCloud)
        {
            if (!string.IsNullOrEmpty(item.GetEquptMod()))
            {
                ResourceLoader.Inst.NewGameObjectAsync(item.GetEquptMod(), (obj) =>
                  {
                    var sr = GetComponent<SpriteRenderer>();
                    sr.enabled = false;

                    mod = obj;
                    obj.transform.SetParent(transform);
                    obj.transform.localPosition = Vector3.zero;
                    obj.transform.localEulerAngles = new Vector3(-90, 90, 90);
                
                    var mr = obj.GetComponentInChildren<Renderer>();
                    mr.gameObject.layer = 10;
                    // The texture is read before FlyObjMat is assigned, because that assignment
                    // replaces the model's own material. The texture and optional color are then
                    // written back through .material.
                    var tex = mr.sharedMaterial.mainTexture;
                    mr.material = RenderPool.Instance.FlyObjMat;
                    mr.material.mainTexture = tex;
                    var clr = item.GetEquptColor();
                    if (clr.HasValue)
                    {
                        mr.material.color = clr.Value;
                    }
                    mr.gameObject.layer = 27;
                    mr.transform.localScale = Vector3.one * 4;
                    // With MainSpr null, ItemView's SetLayer and SetSprVisable skip it, so the
                    // hidden sprite stays hidden.
                    View.MainSpr = null;
                    View.HaloSpr.enabled = false;

                }, "FB");
            }
                

            else
            {

                var sr = GetComponent<SpriteRenderer>();
                sr.enabled = true;
                var sd = ThingMgr.Instance.GetDef(g_emThingType.Item, item.Fabao.Oitem);
                sr.sprite = RenderPool.Instance.GetSprite(sd.GetTexPath());
                sr.color = item.def.Color;
                if (item.StuffDef != null)
                {
                    sr.color = item.StuffDef.Item.BeMaterial.ColorWhenBeMain;
                }
                View.HaloSpr.enabled = true;
            }
                

        }
        
    }

    public void SetTarget(Vector3 pos)
    {
        target = pos;
    }

    public void SetLineEnable(bool v)
    {
        HandLine.enabled = v;
    }

    public void SetHeight(float h)
    {
        // Height spans 0 to 10, and Mathf.Lerp clamps, so anything above 10 counts as 10. For
        // example, h = 5 gives scale × 0.7, trail width 0.35 and trail time × 1.15.
        transform.localScale = Vector3.one * scale * Mathf.Lerp(0.2f, 1.2f, h / 10);
        if (trails != null)
        {
            foreach (var trail in trails)
            {
                trail.widthMultiplier = Mathf.Lerp(0.2f, 0.5f, h / 10);
                trail.time = traillength * Mathf.Lerp(0.8f, 1.5f, h / 10);
            }
        }
       
    }

    public void SetScale(float s)
    {
        scale = s;
    }

    public void SetTrailLength(float v)
    {
        traillength = v;
        if(trails != null)
        {
            foreach (var trail in trails)
            {
                // This sets the unscaled lifetime, which a later SetHeight overwrites with a
                // height-scaled value.
                trail.time = traillength;
            }
        }
    }

    public void SetTrailIndex(int index)
    {
        // Below 10, the index picks a material from FabaoTrailMats for the normal trail prefab.
        if (index < 10)
        {
            trailobj = ResourceLoader.Inst.NewGameObject("Effect/dorrotix/Prefab/Fx_feijiantuowei_normal");
            trails = trailobj.GetComponentsInChildren<TrailRenderer>();
            foreach (var t in trails)
            {
                t.sharedMaterial = RenderPool.Instance.FabaoTrailMats[index];
            }
        }
        else
        {
            // From 10 up, the tens digit and ones digit build the prefab name. For example, 23
            // gives cate 2 and child 3, so the path ends in "02b".
            int cate = index / 10;
            int child = index - cate * 10;
            string path = "Effect/dorrotix/Prefab/Fx_feijiantuowei_0" + cate + ElementFlag[child];
            trailobj = ResourceLoader.Inst.NewGameObject(path);
            trails = trailobj.GetComponentsInChildren<TrailRenderer>();
        }
        trailobj.transform.SetParent(transform);
        trailobj.transform.localPosition = Vector3.zero;
        trailobj.transform.localRotation = Quaternion.identity;
        foreach (var t in trails)
        {
            // Clearing drops points recorded before the trail was attached here.
            t.Clear();
        }
    }

    /// <summary>
    /// Trail and model are destroyed, so a re-enabled helper has none until SetTrailIndex or Init
    /// runs again.
    /// </summary>
    private void OnDisable()
    {
        if (trailobj != null)
        {
            Destroy(trailobj);
            trailobj = null;
            trails = null;
        }
        if (mod != null)
        {
            Destroy(mod);
            mod = null;
        }
    }
}
