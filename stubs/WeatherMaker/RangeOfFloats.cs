// Stand-in for Weather Maker's RangeOfFloats (DigitalRuby.WeatherMaker).
namespace DigitalRuby.WeatherMaker
{
    public struct RangeOfFloats
    {
        public float Minimum;
        public float Maximum;
    }
}
