/*
 * Moves a trail along a Bézier curve from a start point to an end point over a given time. On
 * arrival it fires the optional callback with the final position. It then waits out the trail's
 * lifetime and destroys its own GameObject.
 */
using UnityEngine;
using System;
using ObnoVo;

public class FlyLineRender : MonoBehaviour {
    public TrailRenderer line;
    private float MaxT;
    private float T;
    private Bezier myBezier = new Bezier();
    private bool runing;
    private float finish;
    private Action<Vector3> CallBack;

	// Use this for initialization
	void Start () {
	    
	}

   public void Begin(Vector3 form,Vector3 to,float t,Action<Vector3> cb = null)
    {

        transform.position = form;
        myBezier.p0 = form;
        myBezier.p3 = to;
        // The two middle control points are fixed values, not derived from the endpoints.
        myBezier.p1 = new Vector3(3, 3, 0);
        myBezier.p2 = new Vector3(-3, 3, 0);
        MaxT = t;
        runing = true;
        line.Clear();
        CallBack = cb;
        line.enabled = true;

    }
	
	// Update is called once per frame
	void Update () {
        if (!runing)
            return;
        // After arrival, only the fade-out countdown runs until the object is destroyed.
        if (finish>0)
        {
            finish -= Time.deltaTime;
            if(finish<=0)
                GameObject.Destroy(gameObject);
            return;
        }
        T += Time.deltaTime;
        // Progress is capped at 1, so sampling stops at the curve's end even when T overshoots
        // MaxT.
        Vector3 sample = myBezier.GetPointAtTime(Mathf.Min(1, T / MaxT));
        transform.position = sample;
        if (T >= MaxT)
        {
            if (CallBack != null)
            {
                CallBack(transform.position);
            }
            // Waiting line.time seconds lets the trail fade out before the object disappears.
            finish = line.time;
        }
 

    }
}
