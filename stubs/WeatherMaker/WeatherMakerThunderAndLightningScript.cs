// Stand-in for Weather Maker's thunder and lightning script (DigitalRuby.WeatherMaker): holds its settings;
// its flashes and thunder are neither drawn nor heard headless.
using UnityEngine;

namespace DigitalRuby.WeatherMaker
{
    public class WeatherMakerThunderAndLightningScript : MonoBehaviour
    {
        public bool EnableLightning;
        // seconds between two strikes
        public RangeOfFloats LightningIntervalTimeRange;

        public void PlayStrikeSound(bool intense, float volume)
        {
        }
    }
}
