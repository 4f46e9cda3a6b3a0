/*
 * A 2D light sprite that can pulse between two colors. While the world runs, it fades according to
 * the sunlight at its grid cell and copies its color onto the Globle sprite.
 */
using Light2D;
using UnityEngine;
using ObnoVo;


public class LightHepler : LightSprite
{

    public float Flash = 0f;

    private float flashvalue = 0;

    public Color Color1 = Color.white;
    public Color Color2 = Color.white;

    public Thing thing;
    public SpriteRenderer Globle;
    // Update is called once per frame
    void Update()
    {
        // Does nothing outside play mode.
        if (!Application.isPlaying)
            return;
        if (Flash > 0)
        {
            // Color.Lerp clamps, so a negative cosine holds Color1 for half of each cycle.
            Color = Color.Lerp(Color1, Color2, Mathf.Cos(Time.realtimeSinceStartup*Flash));
        }

        if (World.Instance != null && MainManager.Instance != null && MainManager.Instance.Runing)
        {
            var light = World.Instance.map.GetSunLight(World.Instance.Position2GridKey(transform.position));
            // While the world runs, this replaces any flash color with Color1 faded by sunlight. A
            // light of 0 gives alpha 1, and 45 or more gives 0.
            Color = Color1;
            Color.a = Mathf.Lerp(1, 0, light / 45);
            if (Globle != null)
            {
                // Inside a room Globle is hidden instead of tinted.
                if (thing != null && thing.AtRoom != null)
                {
                    Globle.enabled = false;
                }
                else
                {
                    Globle.enabled = true;
                    Globle.color = Color;
                }
                  
            }
        }
    }

    private void OnDisable()
    {
        // Zero alpha keeps the light invisible while the component is disabled.
        Color.a = 0;
        if (Globle != null)
        {
            Globle.enabled = false;
        }
    }
}
