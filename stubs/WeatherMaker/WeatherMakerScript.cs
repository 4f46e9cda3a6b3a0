// Stand-in for Weather Maker's main script (DigitalRuby.WeatherMaker): holds the precipitation the game sets and
// reads back; nothing is drawn.
using UnityEngine;

namespace DigitalRuby.WeatherMaker
{
    public class WeatherMakerScript : MonoBehaviour
    {
        public WeatherMakerPrecipitationType Precipitation = WeatherMakerPrecipitationType.None;
        // 0..1
        public float PrecipitationIntensity;
        public WeatherMakerThunderAndLightningScript LightningScript;

        void Awake()
        {
            if (LightningScript == null)
                LightningScript = gameObject.AddComponent<WeatherMakerThunderAndLightningScript>();
        }
    }
}
