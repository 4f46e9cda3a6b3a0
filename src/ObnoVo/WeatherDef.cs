/*
 * Describes weather types loaded from XML under a Weathers root, whose List element holds Weather
 * items. Each definition may name a Parent. The numeric fields start at MinValue when the XML does
 * not set them, while _Base carries concrete values such as a duration of 1 to 1 and a temperature
 * range of -1000 to 1000.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ObnoVo
{
    [XmlRoot("Weathers")]
    public class WeatherDefs
    {
        [XmlArray("List")]
        [XmlArrayItem("Weather")]
        public List<WeatherDef> Weathers = new List<WeatherDef>();
    };

    public class WeatherDef
    {
        public class WeatherEffect
        {
            [XmlAttribute]
            public g_emMapProperty Name;
            [XmlAttribute]
            public float Value;
        }

        /// <summary>
        /// Marked XmlIgnore, so it is never read from files; only _Base sets it to true in code.
        /// </summary>
        [XmlIgnore]
        public bool _Init;

        [XmlAttribute]
        public string Parent;
        [XmlAttribute]
        public string Name;
        public string DisplayName;
        public string Icon;
        public string Kind;
        public string ClassName;
        public string Modifier;
        [XmlElement("SunColor")]
        public string SunColorTxt;
        public g_emWeatherKind ShowKind;
        [XmlArrayItem("li")]
        public List<g_emSeason> Season;
        [XmlArrayItem("li")]
        public List<WeatherEffect> MapEffect;
        /// <summary>
        /// Parsed from SunColorTxt on every read, so changes to the text are picked up at once.
        /// </summary>
        [XmlIgnore]
        public UnityEngine.Color SunColor
        {
            get
            {
                return GameUlt.HtmlString2Color(SunColorTxt);
            }
        }
        public static WeatherDef _Base = new WeatherDef
        {
            _Init = true,
            Event = 0,
            LockHour = -1,
            SunColorTxt = "00000000",
            DurationMin = 1f,
            DurationMax = 1f,
            Thunder = 0f,
            ShowWeight = 0f,
            TempMin = -1000f,
            TempMax = 1000f,
        };
        public float DurationMin = float.MinValue;
        public float DurationMax = float.MinValue;
        public float TempMin = float.MinValue;
        public float TempMax = float.MinValue;
        public float Thunder = float.MinValue;
        public float ShowWeight = float.MinValue;
        public float LockHour = float.MinValue;
        public int Event = int.MinValue;
        public string Mod;
        public string StoryDesc;
    }
}
