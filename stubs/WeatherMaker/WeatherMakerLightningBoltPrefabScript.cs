// Stand-in for Weather Maker's lightning bolt (DigitalRuby.WeatherMaker): holds its settings and the last strike;
// the bolt is not drawn headless.
using UnityEngine;

namespace DigitalRuby.WeatherMaker
{
    public class WeatherMakerLightningBoltPrefabScript : MonoBehaviour
    {
        // how jagged the bolt is, 0..1
        public float ChaosFactor = 0.2f;

        public void Trigger(Vector3? start, Vector3? end)
        {
        }
    }
}
