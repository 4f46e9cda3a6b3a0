/*
 * Controls the map view through a static Instance, child cameras that stay off until OpenCameras,
 * jumps and DOTween moves to map keys or points, and an optional followed thing. Each LateUpdate,
 * once the world has started, it follows that thing and clamps the position to the map. It then
 * sets the listener depth and three mixer parameters from the orthographic size. OnPostRender
 * draws a screen-space selection rectangle from DrawRectBegin to the mouse.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using ObnoVo;

public class MapCamera: MonoBehaviour
{
    public static MapCamera Instance { get; private set; }

    /// <summary>
    /// Thing followed in LateUpdate while it is valid; null stops following.
    /// </summary>
    Thing lockthing;

    Camera[] cameras;
    public Material RectMat;
    /// <summary>
    /// Screen-pixel corner of the selection rectangle; null hides it.
    /// </summary>
    public Vector3? DrawRectBegin;
    public Camera MainCamera;
    public Transform Listener;
    public Color RectColor = Color.green;
    void Awake()
    {
        Instance = this;
        // Every child camera starts disabled.
        cameras = GetComponentsInChildren<Camera>();
        foreach(var c in cameras)
        {
            c.enabled = false;
        }
    }
    void OnDestroy()
    {
        Instance = null;
    }
    public void OpenCameras()
    {
        foreach (var c in cameras)
        {
            c.enabled = true;
        }
        if (World.Instance != null)
        {
            // Starts over a random grid from RandomBronGrid, keeping the current depth.
            Vector3 pos = World.Instance.Key2Position(World.Instance.map.RandomBronGrid());
            pos.z = transform.position.z;
            transform.position = pos;
        }
    }

    public void CloseCamaeras()
    {
        foreach (var c in cameras)
        {
            c.enabled = false;
        }
    }

    public void LookKey(int key)
    {
        var pos = WorldMgr.Instance.curWorld.Key2Position(key);
        LookPos(pos);
    }
    public void LookPos(Vector3 pos)
    {
        pos.z = transform.position.z;
        transform.position = pos;
        FixPos();
    }

    /// <summary>
    /// Moves to the key's position at depth -300. When size is above zero it zooms at the same
    /// time, because the size tween starts before the move is awaited. Zero durations are derived:
    /// distance / 40 for the move (80 units take 2 s) and size difference / 6 for the zoom (5 to 17
    /// takes 2 s). The coroutine ends when both tweens are done.
    /// </summary>
    public IEnumerator MoveCamera(int key, float size = 0, float moveD = 0, float sizeD = 0)
    {
        var tpos = WorldMgr.Instance.curWorld.Key2Position(key);
        tpos.z = -300;
        Tween SzieT = null;
        if (size > 0)
        {
            SzieT = MainCamera.DOOrthoSize(size, sizeD> 0?sizeD:Mathf.Abs(MainCamera.orthographicSize - size) / 6);
        }

        yield return transform.DOMove(tpos, moveD > 0 ? moveD: Vector3.Distance(transform.position, tpos)/40).WaitForCompletion();
        if (SzieT != null)
            yield return SzieT.WaitForCompletion();
    }

    /// <summary>
    /// Same as the key overload, but both tweens use linear easing; the target depth ends at -300.
    /// </summary>
    public IEnumerator MoveCamera(Vector3 tpos, float size = 0, float moveD = 0, float sizeD = 0)
    {
        tpos.z = transform.position.z;
        tpos.z = -300;
        Tween SzieT = null;
        if (size > 0)
        {
            SzieT = MainCamera.DOOrthoSize(size, sizeD > 0 ? sizeD : Mathf.Abs(MainCamera.orthographicSize - size) / 6).SetEase(Ease.Linear);
        }

        yield return transform.DOMove(tpos, moveD > 0 ? moveD : Vector3.Distance(transform.position, tpos) / 40).SetEase(Ease.Linear).WaitForCompletion();
        if (SzieT != null)
            yield return SzieT.WaitForCompletion();
    }
    /// <summary>
    /// Zoom only, with a duration of size difference / 6.
    /// </summary>
    public IEnumerator MoveCameraSize( float v)
    {
        yield return MainCamera.DOOrthoSize(v, Mathf.Abs(MainCamera.orthographicSize - v) / 6).WaitForCompletion();
    }
    public void LockAtThing(Thing t = null)
    {
        lockthing = t;
    }
    void Start()
    {
        
    }

    /// <summary>
    /// Viewport test with a 0.2 margin on each side, so a point at viewport x 1.1 still counts as
    /// on screen.
    /// </summary>
    public bool InScreen(Vector3 pos)
    {
        pos = MainCamera.WorldToViewportPoint(pos);
        if (pos.x < -0.2f || pos.x > 1.2f)
        {
            return false;
        }
        if(pos.y < -0.2f || pos.y > 1.2f)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Clamps the camera centre to the span from the tilemap origin to origin plus map.Size.
    /// Because ss equals the half extents, the test fires when the view reaches past an edge by
    /// half its width or more, and the new position puts the centre on that edge. Example: origin
    /// 0, Size 100, half width 10, camera at x 115 gives max.x 125 ≥ 110, so x becomes 100. Depth
    /// is forced to -300.
    /// </summary>
    void FixPos()
    {
        var t = transform.position;
        Vector3 min = MainCamera.ViewportToWorldPoint(new Vector3(0, 0));
        Vector3 max = MainCamera.ViewportToWorldPoint(new Vector3(1, 1));
        float xd = (max.x - min.x) / 2;
        float yd = (max.y - min.y) / 2;
        var map = WorldMgr.Instance.curWorld.map;
        Vector2 ss = new Vector2(xd, yd);
        if (max.x >= MapRender.Instance.Tilemaps.transform.position.x + map.Size+ ss.x)
        {
            t.x = MapRender.Instance.Tilemaps.transform.position.x + map.Size + ss.x - xd;
        }
        else if (min.x < MapRender.Instance.Tilemaps.transform.position.x - ss.x)
        {
            t.x = MapRender.Instance.Tilemaps.transform.position.x + xd- ss.x;
        }

        if (max.y >= MapRender.Instance.Tilemaps.transform.position.y + map.Size+ ss.y)
        {
            t.y = MapRender.Instance.Tilemaps.transform.position.y + map.Size + ss.y - yd;
        }
        else if (min.y < MapRender.Instance.Tilemaps.transform.position.y - ss.y)
        {
            t.y = MapRender.Instance.Tilemaps.transform.position.y + yd - ss.y;
        }
        t.z = -300f;
        transform.position = t;
    }

    private void LateUpdate()
    {
        // Skips everything until a world exists, has started and is current.
        if (World.Instance == null || !World.Instance.IsStart || WorldMgr.Instance == null || WorldMgr.Instance.curWorld == null)
        {
            return;
        }
        if (lockthing != null && lockthing.IsValid)
        {
            Vector3 tpos = lockthing.Pos;

            tpos.z = transform.position.z;
            Vector3 s = Vector3.one;

            // Eases toward the thing's position with a smooth time of five times deltaTime,
            // keeping the camera depth.
            transform.position = Vector3.SmoothDamp(transform.position, tpos, ref s, 5 * Time.deltaTime);
        }

        FixPos();

        // Maps orthographic size 6 to 20 onto 0 to 1; Lerp clamps t, so sizes outside that range
        // use the end values. Size 13 gives d 0.5 and a listener z of 245.
        float d = (MainCamera.orthographicSize - 6) / 14;
        float df = Mathf.Lerp(290, 200, d);
        Listener.localPosition = new Vector3(0,0,df);

        // Zooming out lowers UnderPitch from 1 to 0.3, moves Under2Volume from -25 to -50 and
        // moves UnderVolume from -10 to -5.
        GameWatch.Instance.AudioMixer.SetFloat("UnderPitch", Mathf.Lerp(1, 0.3f, d));
        GameWatch.Instance.AudioMixer.SetFloat("Under2Volume", Mathf.Lerp(-25, -50, d));
        GameWatch.Instance.AudioMixer.SetFloat("UnderVolume", Mathf.Lerp(-10, -5, d));
        

    }
    private void OnPostRender()
    {
        if (DrawRectBegin != null)
        {
            Vector3 p1 = DrawRectBegin.Value;
            Vector3 p2 = Input.mousePosition;

            // The matrix is pushed before the material check, so the early return pops it to keep
            // the stack balanced.
            GL.PushMatrix();
            if (!RectMat)
            {
                GL.PopMatrix();
                return;
            }

            RectMat.SetPass(0);
            // The pixel matrix makes vertex coordinates screen pixels, matching
            // Input.mousePosition.
            GL.LoadPixelMatrix();



            // Translucent fill in RectColor at alpha 0.2.
            GL.Begin(GL.QUADS);
            GL.Color(new Color(RectColor.r, RectColor.g, RectColor.b, 0.2f));
            GL.Vertex3(p1.x, p1.y, 0);
            GL.Vertex3(p2.x, p1.y, 0);
            GL.Vertex3(p2.x, p2.y, 0);
            GL.Vertex3(p1.x, p2.y, 0);
            GL.End();

            // Outline in full RectColor; vertices come in pairs, one pair per edge.
            GL.Begin(1);
            GL.Color(RectColor);
            GL.Vertex3(p1.x, p1.y, 0);
            GL.Vertex3(p2.x, p1.y, 0);

            GL.Vertex3(p2.x, p1.y, 0);
            GL.Vertex3(p2.x, p2.y, 0);

            GL.Vertex3(p2.x, p2.y, 0);
            GL.Vertex3(p1.x, p2.y, 0);

            GL.Vertex3(p1.x, p2.y, 0);
            GL.Vertex3(p1.x, p1.y, 0);

            GL.End();

            GL.PopMatrix();




        }



    }

    
}
