/*
 * Draws numbered lines with LineRenderers, each index cloned on demand from a template. Callers
 * either set points directly through the SetLine overloads or register a target with LinkTarget.
 * Once a target is registered, Update redraws that index every frame from a start point to the
 * target. The start point comes from View when it is assigned, otherwise from a per-index entry
 * set by SetLineBegin. Clearing an index with SetLine(int) drops both its target and its start
 * entry, which stops the per-frame redraw.
 */
using UnityEngine;
using System.Collections.Generic;
using ObnoVo;

public class LineView : MonoBehaviour
{
    public GameObject TempLine;
    public NpcView View;

    /// <summary>
    /// Renderers by line index, filled on demand by GetLine; the code here never removes entries.
    /// </summary>
    public Dictionary<int, LineRenderer> lines = new Dictionary<int, LineRenderer>();

    /// <summary>
    /// A link end: a fixed Pos, or, when Pos is Vector3.zero, the thing with ThingID. A target
    /// exactly at the world origin therefore counts as a thing link.
    /// </summary>
    class LinkData
    {
        bool changed;
        public Vector3 Pos;
        public int ThingID;
    }

    /// <summary>
    /// Per-index targets set by LinkTarget and redrawn in Update.
    /// </summary>
    Dictionary<int, LinkData> links = new Dictionary<int, LinkData>();

    /// <summary>
    /// Per-index start points, read only when View is null.
    /// </summary>
    Dictionary<int, LinkData> lineBegin = new Dictionary<int, LinkData>();

    void Start()
    {
    }

    void Update()
    {
        // Each frame rebuilds every linked line as a start point plus one target point, so moving
        // things are followed without further calls.
        foreach (var p in links)
        {
            // A non-zero Pos means a fixed target; zero means the target thing is looked up.
            if (p.Value.Pos != Vector3.zero)
            {
                if (View != null)
                {
                    List<Vector3> l = new List<Vector3>() { p.Value.Pos };
                    SetLine(l, p.Key, View.Pos);
                }
                else
                {
                    // Start priority is a thing ID above zero, then the stored Pos; with no entry
                    // the line is just the target point.
                    LinkData data = null;
                    if (lineBegin.TryGetValue(p.Key, out data))
                    {
                        if (data.ThingID > 0)
                        {
                            var t = ThingMgr.Instance.FindThingByID(data.ThingID);
                            // If the start thing is not found, the line keeps the points from its
                            // last update.
                            if (t != null)
                            {
                                List<Vector3> l = new List<Vector3>() { p.Value.Pos };
                                SetLine(l, p.Key, t.Pos);
                            }
                        }
                        else
                        {
                            List<Vector3> l = new List<Vector3>() { p.Value.Pos };
                            SetLine(l, p.Key, data.Pos);
                        }
                    }
                    else
                    {
                        // With View null and no beginpos, SetLine adds no start point, so
                        // positionCount becomes 1.
                        List<Vector3> l = new List<Vector3>();
                        l.Add(p.Value.Pos);
                        SetLine(l, p.Key, null);
                    }
                }
            }
            else
            {
                // Thing targets use ViewPos as the end, while thing starts use Pos. If the target
                // thing is not found, the line is left unchanged this frame.
                var t = ThingMgr.Instance.FindThingByID(p.Value.ThingID);
                if (t != null)
                {
                    if (View != null)
                    {
                        List<Vector3> l = new List<Vector3>() { t.ViewPos };
                        SetLine(l, p.Key, View.Pos);
                    }
                    else
                    {
                        LinkData data = null;
                        if (lineBegin.TryGetValue(p.Key, out data))
                        {
                            if (data.ThingID > 0)
                            {
                                var t2 = ThingMgr.Instance.FindThingByID(data.ThingID);
                                if (t2 != null)
                                {
                                    List<Vector3> l = new List<Vector3>() { t.ViewPos };
                                    SetLine(l, p.Key, t2.Pos);
                                }
                            }
                            else
                            {
                                List<Vector3> l = new List<Vector3>() { t.ViewPos };
                                SetLine(l, p.Key, data.Pos);
                            }
                        }
                        else
                        {
                            List<Vector3> l = new List<Vector3>();
                            l.Add(t.ViewPos);
                            SetLine(l, p.Key, null);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sets or replaces the start for an index. A null thing stores ID 0 and a missing pos stores
    /// Vector3.zero, so when both are given the thing wins in Update.
    /// </summary>
    public void SetLineBegin(int id, Thing t = null, Vector3? pos = null)
    {
        if (!lineBegin.ContainsKey(id))
        {
            lineBegin.Add(id, new LinkData() { ThingID = t == null ? 0 : t.ID, Pos = pos.HasValue ? pos.Value : Vector3.zero });
        }
        else
        {
            lineBegin[id].ThingID = t == null ? 0 : t.ID;
            lineBegin[id].Pos = pos.HasValue ? pos.Value : Vector3.zero;
        }
    }

    public void ClearLineBegin(int id)
    {
        lineBegin.Remove(id);
    }

    /// <summary>
    /// Returns the renderer for an index; the first use clones TempLine under the template's parent
    /// and activates the clone.
    /// </summary>
    LineRenderer GetLine(int index)
    {
        LineRenderer line = null;
        if (!lines.TryGetValue(index, out line))
        {
            var go = GameObject.Instantiate(TempLine);
            line = go.GetComponent<LineRenderer>();
            line.transform.SetParent(TempLine.transform.parent);
            lines[index] = line;
            line.gameObject.SetActive(true);
        }

        return line;
    }

    /// <summary>
    /// Uses one color for both ends, creating the line if the index is new.
    /// </summary>
    public void SetColor(Color color, int index = 0)
    {
        var line = GetLine(index);
        line.startColor = color;
        line.endColor = color;
    }

    public void SetWidth(float sw, float ew, int index = 0)
    {
        var line = GetLine(index);
        line.startWidth = sw;
        line.endWidth = ew;
    }

    /// <summary>
    /// Empties the line and forgets its target and start, so Update no longer redraws it; the
    /// renderer itself stays cached.
    /// </summary>
    public void SetLine(int index = 0)
    {
        var line = GetLine(index);
        if (line == null)
        {
            return;
        }
        line.positionCount = 0;
        links.Remove(index);
        lineBegin.Remove(index);
    }

    /// <summary>
    /// Fixed-point target; ThingID is reset to 0 so an earlier thing link is dropped. A pos of
    /// Vector3.zero would be read as a thing link with ID 0.
    /// </summary>
    public void LinkTarget(Vector3 pos, int index = 0)
    {
        LinkData l = null;
        if (!links.TryGetValue(index, out l))
        {
            l = new LinkData();
            links[index] = l;
        }

        l.Pos = pos;
        l.ThingID = 0;
    }

    /// <summary>
    /// Pos is zeroed so Update takes the thing path and follows t each frame.
    /// </summary>
    public void LinkTarget(Thing t, int index = 0)
    {
        LinkData l = null;
        if (!links.TryGetValue(index, out l))
        {
            l = new LinkData();
            links[index] = l;
        }

        l.Pos = Vector3.zero;
        l.ThingID = t.ID;
    }

    /// <summary>
    /// Writes the points, prepending a start point when beginpos is given or View is set, with
    /// beginpos taking precedence. Every listed point takes the start's z, or 0 without a start.
    /// Example: two points and beginpos (1,2,5) give positionCount 3, index 0 at (1,2,5) and both
    /// points at z 5. A null list empties the line.
    /// </summary>
    public void SetLine(List<Vector3> poss, int index = 0, Vector3? beginpos = null)
    {
        var line = GetLine(index);
        if (poss == null)
        {
            line.positionCount = 0;
        }
        else
        {
            float zd = 0;
            int add = 0;
            if (beginpos != null || View != null)
            {
                add = 1;
                line.positionCount = poss.Count + 1;
                Vector3 t = Vector3.zero;

                if (beginpos != null)
                {
                    t = beginpos.Value;
                }
                else if (View != null)
                {
                    // The z of View's position is flattened to 0, so the start and every later
                    // point lie in that plane.
                    t = View.Pos;
                    t.z = 0f;
                }
                line.SetPosition(0, t);
                zd = t.z;
            }
            else
            {
                line.positionCount = poss.Count;
            }
            for (int i = 0; i < poss.Count; i++)
            {
                Vector3 p = poss[i];
                p.z = zd;
                line.SetPosition(i + add, p);
            }
        }
    }

    /// <summary>
    /// Same layout as the Vector3 overload, but the points are map keys converted by
    /// World.Instance.Key2Position, and their z is kept as returned.
    /// </summary>
    public void SetLine(List<int> poss, int index = 0, Vector3? beginpos = null)
    {
        var line = GetLine(index);
        if (line == null)
        {
            return;
        }
        if (poss == null)
        {
            line.positionCount = 0;
        }
        else
        {
            int add = 0;
            if (beginpos != null || View != null)
            {
                line.positionCount = poss.Count + 1;
                Vector3 t = Vector3.zero;

                if (beginpos != null)
                {
                    t = beginpos.Value;
                }
                else if (View != null)
                {
                    t = View.Pos;
                    t.z = 0f;
                }
                line.SetPosition(0, t);
                add = 1;
            }
            else
            {
                line.positionCount = poss.Count;
            }
            for (int i = 0; i < poss.Count; i++)
            {
                line.SetPosition(i + add, World.Instance.Key2Position(poss[i]));
            }
        }
    }
}
