/*
 * Drifts an object upward with a slowly wandering heading and rising speed. Each time it is
 * enabled, it resets its speed and asks ResourceLoader to recycle it with an argument of 30.
 */
using UnityEngine;
using ObnoVo;

public class Kongming : MonoBehaviour
{
    public float v;

    private Vector3 dir;
    private Vector3 tdir;

    private float changet;

    // Use this for initialization
    void Start()
    {

    }
    private void OnEnable()
    {
        v = 0;
        changet = 0;
        ResourceLoader.Inst.Recycle(gameObject, 30);
    }


    // Update is called once per frame
    void Update()
    {
        changet -= Time.deltaTime;
        if (changet <= 0)
        {
            // Once a second a new heading within 30° of straight up is picked. dir turns toward it
            // at 1 unit per second, starting from zero.
            tdir = Quaternion.Euler(0, 0, Random.Range(-30f, 30f)) * Vector3.up;
            changet = 1;

        }
        dir = Vector3.MoveTowards(dir, tdir, Time.deltaTime);
        transform.Translate(dir * v * Time.deltaTime);
        // Speed starts at 0 and grows by 0.2 per second, so it reaches 2 after 10 seconds.
        v += 0.2f * Time.deltaTime;
    }
}
