// Stand-in for Weather Maker's precipitation kinds (DigitalRuby.WeatherMaker).
namespace DigitalRuby.WeatherMaker
{
    public enum WeatherMakerPrecipitationType
    {
        None,
        Rain,
        Snow,
        Hail,
        SandMist,
    }
}
