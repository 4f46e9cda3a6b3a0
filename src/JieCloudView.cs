/*
 * Controls a cloud effect made of an outer ring, a lightning bolt and two particle systems. The
 * bolt stays hidden from enable until Begin, SetP scales the ring, and Kill lets the white mist
 * run out on its own.
 */
using UnityEngine;

public class JieCloudView : MonoBehaviour
{
    //外圈
    public GameObject cloud;
    //闪电
    public GameObject bolt;
    //白气
    public ParticleSystem ps;

    public ParticleSystem ecolor;
    // Use this for initialization
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {

    }

    private void OnEnable()
    {
        bolt.SetActive(false);
    }

    public void Kill()
    {
        // Detaching first keeps the mist alive when this object goes away, and turning off looping
        // lets it finish.
        ps.transform.SetParent(null);
        var main = ps.main;
        main.loop = false;
    }

    public void SetColor(Color c)
    {
        var m = ecolor.main;
        var color = m.startColor;
        // Only the upper color of startColor is replaced.
        color.colorMax = c;
        m.startColor = color;
    }
    public void SetP(float p)
    {
        cloud.transform.localScale = Vector3.one * p;
    }

    public void Begin()
    {
        SetP(1);
        bolt.SetActive(true);
    }
}
