/*
 * Runs the per-map calendar and weather. Init derives the season boundaries and a yearly heat
 * curve from the biome. ChangeDay rebuilds the day-length, sky-light and temperature curves, and
 * the getters read those curves for the current hour. BeginWeather applies a definition's map
 * properties, NPC modifiers and events and appends an entry to the saved Weathers list; Step ends
 * entries by time or by their bound thing and reverses their effects. UpdateShow recomputes
 * precipitation, lightning and sun colour from the entries that remain, and Update moves the sun
 * and sets fireflies, foliage and snow. Init must run before ChangeDay, and ChangeDay before the
 * curve getters or Update.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;
using DigitalRuby.WeatherMaker;
using Newtonsoft.Json;

namespace ObnoVo
{
    /// <summary>
    /// Only members marked JsonProperty are saved, which here means the Weathers list and LastBGM;
    /// curves, season boundaries and map references are rebuilt by LoadInit after loading.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class WeatherMapData
    {
        private Map map; //当前地图
        private World world;//世界
        /// <summary>
        /// Biome definition of the current map, read live on each access, so it follows whatever
        /// map Init last set.
        /// </summary>
        private BiomeDef biomde => map.Biomedef;

        /// <summary>
        /// Sum of the four biome season lengths in days, set by Init.
        /// </summary>
        public int YearLength { get; private set; }
        /// <summary>
        /// Season start days laid end to end in spring, summer, autumn, winter order; for example,
        /// lengths of 10 each give starts 0, 10, 20, 30 and a YearLength of 40.
        /// </summary>
        public int SpringStart { get; private set; }
        public int SummerStart { get; private set; }
        public int AutumnStart { get; private set; }
        public int WinterStart { get; private set; }

        /// <summary>
        /// Daily temperature shape by hour, 0 at the coldest point and 1 at 14:00, rebuilt by
        /// ChangeDay.
        /// </summary>
        public AnimationCurve TCurue;
        /// <summary>
        /// Sky brightness by hour, rebuilt by ChangeDay and read by GetLight and Update.
        /// </summary>
        public AnimationCurve LCurue;
        /// <summary>
        /// Day length in hours by day of year, rebuilt by ChangeDay.
        /// </summary>
        public AnimationCurve DCurue;
        /// <summary>
        /// Yearly heat factor by day of year, built once in Init: 0.2 at the year's start and end,
        /// 1 at mid-summer and 0 at mid-winter.
        /// </summary>
        public AnimationCurve MTCurue;

        /// <summary>
        /// One active weather. Kind groups weathers that exclude each other, Name keys the
        /// definition lookup, EndTime is in World.TolSecond units, and Bind is a thing ID whose
        /// loss ends the weather, with 0 for none.
        /// </summary>
        public class WeatherData
        {
            public string Kind;
            public string Name;
            public float EndTime;
            public int Bind;
        }

        [JsonPropertyAttribute]
        public List<WeatherData> Weathers = new List<WeatherData>();
        /// <summary>
        /// Scratch list for Step, so entries are removed only after the enumeration of Weathers has
        /// finished.
        /// </summary>
        private List<WeatherData> endlist = new List<WeatherData>();
        /// <summary>
        /// Peak temperature of the current day, computed by ChangeDay.
        /// </summary>
        float TopTemp;
        float m_fLight;
        float m_fTemperature;
        /// <summary>
        /// Frame stamps that let GetLight and GetBaseTemperature compute once per world frame.
        /// </summary>
        int m_nFrameUpdateLight = 0;
        int m_nFrameUpdateTemp = 0;
        /// <summary>
        /// Sunrise and sunset hours of the current day, set by ChangeDay.
        /// </summary>
        float m_fSunRise;
        float m_fSunDown;

        /// <summary>
        /// At 0 or above, GetLight and Update use this hour instead of the world clock. Only
        /// UpdateShow sets it, from the active definitions.
        /// </summary>
        public float LockHour = -1; // 锁定时间段

        public g_emWeatherKind CurWeather = g_emWeatherKind.None; // 当前天气类型
        public float CurWeatherWeight = 0; // 当前天气强度
        public float ThunderValue = 0; // 雷暴强度

        /// <summary>
        /// Lets the first Update snap the noon colour to its target instead of easing toward it.
        /// </summary>
        bool first = true;
        [JsonPropertyAttribute]
        private int LastBGM = 0;
        /// <summary>
        /// Season-plus-daytime key of the ambient sound now playing, so UpdateSound only switches
        /// tracks when the key changes.
        /// </summary>
        private String SoundKey;
        /// <summary>
        /// Snow change accumulated between batched renderer updates.
        /// </summary>
        private float snowchange = 0;
        /// <summary>
        /// Firefly effect shown on summer nights, or null when none is shown.
        /// </summary>
        private GameObject firefly;
        /// <summary>
        /// Used after deserialization: Init rebuilds the derived state, then UpdateShow restores
        /// the visuals from the loaded Weathers list.
        /// </summary>
        public void LoadInit(Map m)
        {
            Init(m);
            UpdateShow();
        }

        public void Init(Map m)
        {
            map = m;
           
            world = map.World;
            YearLength = biomde.Seasons.Spring.Length + biomde.Seasons.Autumn.Length + biomde.Seasons.Summer.Length +
                         biomde.Seasons.Winter.Length;
           
            SpringStart = 0;
            SummerStart = SpringStart + biomde.Seasons.Spring.Length;
            AutumnStart = SummerStart + biomde.Seasons.Summer.Length;
            WinterStart = AutumnStart + biomde.Seasons.Autumn.Length;
        

            MTCurue = new AnimationCurve();
            MTCurue.AddKey(0, 0.2f);
            // Key times use integer division, so odd lengths round down; a 10-day summer starting
            // on day 10 peaks on day 15.
            MTCurue.AddKey(SummerStart + biomde.Seasons.Summer.Length / 2, 1f);
            MTCurue.AddKey(WinterStart + biomde.Seasons.Winter.Length / 2, 0f);
            MTCurue.AddKey(YearLength, 0.2f);
        }

        //新一天
        public void ChangeDay()
        {
            // Day length in hours: 15 at mid-summer, 10 at mid-winter and 10.3 at the year
            // boundary.
            DCurue = new AnimationCurve();
            DCurue.AddKey(0, 10.3f);
            DCurue.AddKey(SpringStart, 12f);
            DCurue.AddKey(SummerStart + biomde.Seasons.Summer.Length / 2, 15f);
            DCurue.AddKey(WinterStart + biomde.Seasons.Winter.Length / 2, 10f);
            DCurue.AddKey(YearLength, 10.3f);


            float DayLength = DCurue.Evaluate(world.YearDayCount); //日照时长

            // The day stays centred on noon, so a 15-hour day gives sunrise at 4.5 and sunset at
            // 19.5.
            m_fSunRise = 12f - DayLength / 2;
            m_fSunDown = 12f + DayLength / 2;
            //天空的亮度曲线
            LCurue = new AnimationCurve();
            // Dark until an hour before sunrise, full at noon, and dark again from two hours after
            // sunset.
            LCurue.AddKey(0, 0);
            LCurue.AddKey(m_fSunRise - 1, 0);
            LCurue.AddKey(12, 1);
            LCurue.AddKey(m_fSunDown + 2, 0);
            LCurue.AddKey(24, 0);

            //temp的曲线
            TCurue = new AnimationCurve();
            // Value at midnight at both ends of the day. With sunrise at 4.5 it is 2.5 / 11.5 ≈
            // 0.22. The coldest key sits two hours before sunrise and the warmest at 14:00.
            float zlv = (m_fSunRise - 2f) / (16f - m_fSunRise);
            TCurue.AddKey(0, zlv);
            TCurue.AddKey(m_fSunRise - 2f, 0);
            TCurue.AddKey(14f, 1);
            TCurue.AddKey(24, zlv);

            float tempMin = biomde.Weather.TempTopMin;
            float tempMax = biomde.Weather.TempTopMax;
            // In early years the biome's protection offsets are added to both bounds before the
            // yearly heat factor picks a point between them.
            if (world.YearCount<biomde.Weather.ProtectYear)
            {
                tempMin += biomde.Weather.ProtectTempMinAdd;
                tempMax += biomde.Weather.ProtectTempMaxAdd;
            }
            // For example, bounds of 10 and 30 give 30 at mid-summer, where the factor is 1, and
            // 14 at the start of the year, where it is 0.2.
            TopTemp = Mathf.Lerp(tempMin, tempMax, MTCurue.Evaluate(world.YearDayCount)); // 当前地区的最高温度


            // The curves are built even on the first day, but the season notices start only from
            // day 2.
            if (world.DayCount <= 1)
            {
                return;
            }

            g_emSeason season = GetSeason();
            float v = GetSeasonV();
            //秋季枯叶的提示
            if (season == g_emSeason.Autumn && v <= 0.3f)
            {
                MsgMgr.Instance.AddMsg(38, null);
            }
            else if (season == g_emSeason.Winter)
            {
                MsgMgr.Instance.RemoveMsg(38);
            }

            if (season == g_emSeason.Summer)
            {
                // The summer notice shows during the first 30 percent of summer and is removed for
                // the rest.
                if (v >= 0.7f)
                {
                    MsgMgr.Instance.AddMsg(39, null);
                }
                else
                {
                    MsgMgr.Instance.RemoveMsg(39);
                }
            }
        }

        //获取枯叶金色比例
        public float GetAutumnWitherValue()
        {
            // Returns the fraction of autumn elapsed, treating a day as 600 units of YearSecond.
            // For a 10-day autumn starting on day 20, YearSecond 15000 gives (15000 - 12000) /
            // 6000 = 0.5. Outside autumn it returns 0.
            int sday = world.YearDayCount;
            if (sday >= AutumnStart && sday < WinterStart)
            {
                float gv = (world.YearSecond - AutumnStart * 600f) / (biomde.Seasons.Autumn.Length * 600f);
                return gv;
            }

            return 0;
        }

        //更新季节相关的效果
        void UpdateSesson()
        {
            // Called from Update. Leaves fall from 1 to 0 across autumn, regrow over the first 20
            // percent of spring (clamped at 1), and stay at 0 through winter.
            g_emSeason season = GetSeason();
            int sday = world.YearDayCount;
            if (season == g_emSeason.Autumn)
            {
                float v = (world.YearSecond - AutumnStart * 600f) / (biomde.Seasons.Autumn.Length * 600f);
                RenderPool.Instance.SetPlantLeaf(1f - v,true);
            }

            if (season == g_emSeason.Spring)
            {
                // For a 10-day spring the divisor is 10 * 600 * 0.2 = 1200, so leaves are half
                // grown at YearSecond 600 and fully grown from 1200.
                float v = (world.YearSecond - SpringStart * 600f) /
                          (biomde.Seasons.Spring.Length * 600f * 0.2f);
                v = Mathf.Clamp(v, 0, 1);
                RenderPool.Instance.SetPlantLeaf(v,false);
            }

            if (season == g_emSeason.Winter)
            {
                RenderPool.Instance.SetPlantLeaf(0f,true);
            }

            // Grows by 1/600 per second of frame time, doubled while the current weather weight is
            // above 0.4.
            float ftemp = (1f / 600f) * ((map.World.Weather.CurWeatherWeight > 0.4f) ? 2.00f : 1.00f) * Time.deltaTime;
            snowchange += ftemp;
            // Sends changes in batches once they pass 0.001. At or below 1 degree, snow builds
            // only while it is snowing; above 1 degree it melts at twice the rate, whatever the
            // weather.
            if (Mathf.Abs(snowchange) > 0.001f)
            {
                if (map.GetGlobleTemperature() <= 1f)
                {
                    if (CurWeather == g_emWeatherKind.Snow)
                    {
                        RenderPool.Instance.AddPlantSnow(snowchange);
                        RenderPool.Instance.AddBuildingSnow(snowchange);
                        RenderPool.Instance.AddRoofSnow(snowchange);
                    }
                }
                else
                {
                    RenderPool.Instance.AddPlantSnow(-snowchange * 2);
                    RenderPool.Instance.AddBuildingSnow(-snowchange * 2);
                    RenderPool.Instance.AddRoofSnow(-snowchange * 2);
                }

                snowchange = 0;
            }
        }

        public void UpdateSound()
        {
            g_emSeason season = GetSeason();
            float DayHour = world.DayHour;
            bool daysign = true;
            // Night runs from two hours after sunset to two hours before sunrise;
            // GetFunLookSkyType uses the same window for moon and stars.
            if (DayHour > m_fSunDown + 2 || DayHour < m_fSunRise - 2)
            {
                daysign = false;
            }

            // For example, "Summer" + true gives "SummerTrue". When the key changes the ambient
            // track switches, and if the period has no sound, null stops it.
            String key = season.ToString() + daysign;
            if (SoundKey != key)
            {
                SoundKey = key;
                BiomeSeasonData sd = GetSeasonDatas(season);
                if (daysign && !String.IsNullOrEmpty(sd.DaySound))
                {
                    //白天背景音
                    GameWatch.Instance.PlayUnder2(sd.DaySound);
                }
                else if (!daysign && !String.IsNullOrEmpty(sd.NightSound))
                {
                    //夜晚背景音
                    GameWatch.Instance.PlayUnder2(sd.NightSound);
                }
                else
                {
                    GameWatch.Instance.PlayUnder2(null);
                }
            }

            // Music starts at most once per day, only when none is playing, with a 0.0003 chance
            // per call; before day 10 the first list entry is skipped when the list has more than
            // one.
            if (world.DayCount - LastBGM >= (world.DayCount<5 ? 1 : 1) && !GameWatch.Instance.IsPlayingBGM() && World.RandomRate(0.0003f))
            {
                LastBGM = world.DayCount;
                List<String> bs = biomde.BGM;
                GameWatch.Instance.PlayBGM(bs[World.RandomRange(world.DayCount<10 && bs.Count>1?1:0, bs.Count)]);
            }
        }

        /// <summary>
        /// Returns the biome's data for the season, or null for any value other than the four
        /// seasons.
        /// </summary>
        BiomeSeasonData GetSeasonDatas(g_emSeason season)
        {
            switch (season)
            {
                case g_emSeason.Spring:
                    return biomde.Seasons.Spring;
                case g_emSeason.Summer:
                    return biomde.Seasons.Summer;
                case g_emSeason.Winter:
                    return biomde.Seasons.Winter;
                case g_emSeason.Autumn:
                    return biomde.Seasons.Autumn;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Rain and snow map to their own sky types and any other active weather to Room. In clear
        /// weather it picks at random from Sky, Room and Cloud, plus SunRise or SunDown in the hour
        /// after each, plus Moon and Star at night.
        /// </summary>
        public g_emFunLookSkyType GetFunLookSkyType()
        {
            if (CurWeather == g_emWeatherKind.Rain)
            {
                return g_emFunLookSkyType.Rain;
            }
            else if (CurWeather == g_emWeatherKind.Snow)
            {
                return g_emFunLookSkyType.Snow;
            }
            else if (CurWeather != g_emWeatherKind.None)
            {
                return g_emFunLookSkyType.Room;
            }
            else
            {
                List<g_emFunLookSkyType> list = new List<g_emFunLookSkyType>()
                { g_emFunLookSkyType.Sky, g_emFunLookSkyType.Room, g_emFunLookSkyType.Cloud };
                float curday = world.DayHour;
                if (curday > m_fSunRise && curday < m_fSunRise + 1f)
                {
                    list.Add(g_emFunLookSkyType.SunRise);
                }

                if (curday > m_fSunDown && curday < m_fSunDown + 1f)
                {
                    list.Add(g_emFunLookSkyType.SunDown);
                }

                if (curday > m_fSunDown + 2 || curday < m_fSunRise - 2)
                {
                    list.Add(g_emFunLookSkyType.Moon);
                    list.Add(g_emFunLookSkyType.Star);
                }

                return list[World.RandomRange(0, list.Count)];
            }
        }

        /// <summary>
        /// Compares the day of year with the Init boundaries; any day at or beyond WinterStart
        /// counts as winter.
        /// </summary>
        public g_emSeason GetSeason()
        {
            int sday = world.YearDayCount;
            if (sday >= SpringStart && sday < SummerStart)
            {
                return g_emSeason.Spring;
            }
            else if (sday >= SummerStart && sday < AutumnStart)
            {
                return g_emSeason.Summer;
            }
            else if (sday >= AutumnStart && sday < WinterStart)
            {
                return g_emSeason.Autumn;
            }
            else
            {
                return g_emSeason.Winter;
            }
        }

        /// <summary>
        /// Days left in the current season, counting today; day 13 of a summer that ends at day 20
        /// gives 7.
        /// </summary>
        public int GetSeasonDays()
        {
            int sday = world.YearDayCount;
            switch (GetSeason())
            {
                case g_emSeason.Spring:
                    return SummerStart - sday;
                case g_emSeason.Summer:
                    return AutumnStart - sday;
                case g_emSeason.Autumn:
                    return WinterStart - sday;
                case g_emSeason.Winter:
                    return YearLength - sday;
                default:
                    return 0;
            }
        }

        //返回1-0,之后进入下个季度
        public float GetSeasonV()
        {
            // Remaining days divided by the season's length; day 3 of a 10-day spring gives 0.7,
            // and the first day of any season gives 1.
            int sday = world.YearDayCount;
            switch (GetSeason())
            {
                case g_emSeason.Spring:
                    return (SummerStart - sday) * 1f / biomde.Seasons.Spring.Length;
                case g_emSeason.Summer:
                    return (AutumnStart - sday) * 1f / biomde.Seasons.Summer.Length;
                case g_emSeason.Autumn:
                    return (WinterStart - sday) * 1f / biomde.Seasons.Autumn.Length;
                case g_emSeason.Winter:
                    return (YearLength - sday) * 1f / biomde.Seasons.Winter.Length;
                default:
                    return 1;
            }
        }

        /// <summary>
        /// Computed once per world frame. Dividing by 0.33 and the clamping of Lerp mean light
        /// reaches SunMax once the curve is at a third. The result is then scaled by the LightAddP
        /// map property and floored at 0.
        /// </summary>
        public float GetLight()
        {
            if (m_nFrameUpdateLight != world.FrameCount)
            {
                float v = world.DayHour;
                if (LockHour >= 0)
                {
                    v = LockHour;
                }

                float l = LCurue.Evaluate(v);
                l /= 0.33f;
                m_fLight = Mathf.Lerp(biomde.Weather.SunMin, biomde.Weather.SunMax, l);
                m_nFrameUpdateLight = world.FrameCount;
            }

            return Mathf.Max(0, m_fLight * (1 + map.GetWorldProperty(g_emMapProperty.LightAddP)));
        }

        /// <summary>
        /// Computed once per world frame. It runs from TopTemp - 10 at the coldest hour to TopTemp
        /// at 14:00 and ignores LockHour.
        /// </summary>
        public float GetBaseTemperature()
        {
            if (m_nFrameUpdateTemp != world.FrameCount)
            {
                m_fTemperature = Mathf.Lerp(-10, 0, TCurue.Evaluate(world.DayHour)) + TopTemp;
                m_nFrameUpdateTemp = world.FrameCount;
            }

            return m_fTemperature;
        }


        //一个时间步骤
        public void Step(float dt)
        {
            // The rain/snow swap runs first so this step's precipitation already matches the
            // temperature.
            WeatherChange();
            foreach (WeatherData data in Weathers)
            {
                // An entry ends once its time has passed or, when bound, once its thing is
                // missing, has AtG false, or is a dead NPC.
                if (world.TolSecond >= data.EndTime)
                {
                    endlist.Add(data);
                }
                else if (data.Bind > 0)
                {
                    Thing t = ThingMgr.Instance.FindThingByID(data.Bind);
                    if (t == null || !t.AtG || (t.ThingType == g_emThingType.Npc && ((Npc) t).IsDeath))
                    {
                        endlist.Add(data);
                    }
                }
            }

            // Effects are reversed one entry at a time. Then UpdateShow rebuilds the visuals from
            // the remaining entries, and WeatherUpdate fires once.
            if (endlist.Count > 0)
            {
                foreach (WeatherData data in endlist)
                {
                    WeatherDef def = GameEventMgr.Instance.GeWeatherDef(data.Name);
                    UnApplyWeather(def);
                    Weathers.Remove(data);
                }

                endlist.Clear();
                UpdateShow();
                EventMgr.Instance.EventTrigger(g_emEvent.WeatherUpdate, null);
            }

            // Strikes only after day 10. The chance per step rises from 0.00001 to 0.0001 with
            // ThunderValue, and cells inside a Room area are skipped.
            if (world.DayCount > 10 && ThunderValue > 0 && World.RandomRate(Mathf.Lerp(0.00001f, 0.0001f, ThunderValue)))
            {
                int gidd = World.Instance.map.GetRandomWalkAbleKeyinLifeArea();
                if (AreaMgr.Instance.CheckArea(gidd, "Room") == null)
                {
                    map.StrikePoint(gidd, 100);
                }
            }

            UpdateSound();
        }

        public void Update(float dt)
        {
            // Skips all sun, colour and seasonal work when day/night is off or the world has not
            // started.
            if (GameMain.Instance.NoDayNight || !World.Instance.IsStart)
            {
                return;
            }

            float curday = world.DayHour;
            if (LockHour >= 0)
            {
                curday = LockHour;
            }

            float l = LCurue.Evaluate(curday);
            Color noonToColor = MapRender.Instance.NoonTargetColor;
            noonToColor.a = 1;
            // The noon colour moves 0.5 percent toward its target per call, so colour changes from
            // weather fade in; the first call jumps straight to it.
            if (MapRender.Instance.NoonColor != noonToColor)
            {
                if (first)
                {
                    MapRender.Instance.NoonColor = noonToColor;
                }
                else
                {
                    MapRender.Instance.NoonColor = Color.Lerp(MapRender.Instance.NoonColor, noonToColor, 0.005f);
                }
            }

            Color morningToColor = MapRender.Instance.MorningColor;
            Color noonColor = MapRender.Instance.NoonColor;
            float yr = 1;
            // yr mirrors the sun's rotation after noon, so it sets on the side opposite where it
            // rose.
            if (curday > 12)
            {
                yr = -1;
            }

            // Between sunrise and sunset the sun colour blends from night to noon colour by
            // brightness; otherwise both ends are the night colour. Fireflies appear only outside
            // that window in summer, at a random grid cell, and are recycled when day returns.
            if (curday < m_fSunDown && curday > m_fSunRise)
            {
                morningToColor = MapRender.Instance.NightColor;
                noonColor = MapRender.Instance.NoonColor;
                if (firefly != null)
                {
                    ResourceLoader.Inst.Recycle(firefly);
                    firefly = null;
                }

            }
            else
            {
                if (firefly == null && GetSeason() == g_emSeason.Summer)
                {
                    firefly = EffectPool.Instance.GetEffect(100000, GridMgr.Inst.Grid2Postion(World.RandomRange(1, GridMgr.Inst.GridCount)));
                }
                morningToColor = MapRender.Instance.NightColor;
                noonColor = MapRender.Instance.NightColor;
            }

            // The sun tilts from (90, yearly yaw, 0), mirrored after noon, toward straight
            // overhead as brightness rises; the yaw goes from 0 to 90 with the yearly heat factor.
            MapRender.Instance.SunLight.transform.eulerAngles = Vector3.Lerp(
                new Vector3(90f, Mathf.Lerp(0, 90, MTCurue.Evaluate(world.YearDayCount)), 0) * yr, Vector3.zero, l);

            if (l < 0.001f)
            {
                MapRender.Instance.SunLight.gameObject.SetActive(false);
            }
            else
            {
                MapRender.Instance.SunLight.gameObject.SetActive(true);
            }

            MapRender.Instance.SunLight.color = Color.Lerp(morningToColor, noonColor, l);
            UpdateSesson();
            first = false;
        }

        //天气变化
        private void WeatherChange()
        {
            // Changes only the renderer precipitation and CurWeather when the global temperature
            // crosses 1 degree. The Weathers list is left alone, so the next UpdateShow resets to
            // each definition's kind.
            if (MapRender.Instance.WeatherMaker.Precipitation == WeatherMakerPrecipitationType.Rain)
            {
                if (map.GetGlobleTemperature() <= 1f)
                {
                    MapRender.Instance.WeatherMaker.Precipitation = WeatherMakerPrecipitationType.Snow;
                    CurWeather = g_emWeatherKind.Snow;
                }
            }

            else if (MapRender.Instance.WeatherMaker.Precipitation == WeatherMakerPrecipitationType.Snow)
            {
                if (map.GetGlobleTemperature() > 1f)
                {
                    MapRender.Instance.WeatherMaker.Precipitation = WeatherMakerPrecipitationType.Rain;
                    CurWeather = g_emWeatherKind.Rain;
                }
            }
        }

        //停止指定的天气
        public void StopWeather(string name)
        {
            // Setting EndTime to 1 lets Step end matching entries on its next run once TolSecond
            // is at least 1; the effects are reversed there, not here.
            foreach (WeatherData data in Weathers)
            {
                if (data.Name == name)
                {
                    data.EndTime = 1;
                }
            }
        }

        /// <summary>
        /// 停止所有天气
        /// </summary>
        public void ClearAllWeather()
        {
            foreach (WeatherData data in Weathers)
            {
                data.EndTime = 1;
            }
        }

        //检查天气是否能发生
        public bool CheckWeatherHappen(string name)
        {
            // Changes nothing. It requires a known definition, an allowed season (a null Season
            // allows any), a global temperature within TempMin..TempMax inclusive, and no active
            // weather of the same kind.
            WeatherDef def = GameEventMgr.Instance.GeWeatherDef(name);
            if (def == null)
            {
                return false;
            }

            if (def.Season != null && !def.Season.Contains(GetSeason()))
            {
                return false;
            }

            //温度范围之外不出现
            float temp = map.GetGlobleTemperature();
            if (temp < def.TempMin)
            {
                return false;
            }

            if (temp > def.TempMax)
            {
                return false;
            }

            //分类查找原来的天气，替换
            string kind = def.Kind == null ? def.Name : def.Kind;
            WeatherData wdata = Weathers.Find((data) => { return data.Kind == kind; });
            if (wdata != null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Unlike CheckWeatherHappen it skips the temperature test. An active weather of the same
        /// kind blocks the start unless over is true or a bind is given; in that case the old
        /// weather's effects are reversed and it is removed first.
        /// </summary>
        public bool BeginWeather(string name, bool over = false, int bind = 0)
        {
            WeatherDef def = GameEventMgr.Instance.GeWeatherDef(name);
            if (def == null)
            {
                return false;
            }

            if (def.Season != null && !def.Season.Contains(GetSeason()))
            {
                return false;
            }

            // A null or empty Kind falls back to the name, so a weather without a kind only
            // excludes itself.
            string kind = string.IsNullOrEmpty(def.Kind) ? def.Name : def.Kind;
            WeatherData wdata = Weathers.Find((data) =>
            {
                if (data == null)
                {
                    return false;
                }

                return data.Kind == kind;
            });
            if (wdata != null)
            {
                if (!over && bind == 0)
                {
                    return false;
                }

                UnApplyWeather(GameEventMgr.Instance.GeWeatherDef(wdata.Name));
                Weathers.Remove(wdata);
            }


            // ApplyWeather's own UpdateShow runs before the entry is added, so the UpdateShow
            // after the Add is what shows the new weather.
            ApplyWeather(def);
            // Bound weathers get an end time far in the future and end through their bound thing;
            // others last a random DurationMin..DurationMax days of 600 units each.
            Weathers.Add(new WeatherData()
            {
                Bind = bind,
                Name = name,
                EndTime = bind > 0? 100000000 : World.Instance.TolSecond + World.RandomRange(def.DurationMin, def.DurationMax) * 600f,
                Kind = kind
            });
            UpdateShow();
            EventMgr.Instance.EventTrigger(g_emEvent.WeatherUpdate, null);

            return true;
        }

        /// <summary>
        /// 返回0-8代表，春夏秋冬之后是秋夏秋冬，返回小数比如 0.5就是 以秋天的一天开始
        /// </summary>
        /// <param name="cday"></param>
        /// <returns></returns>
        public float GetSeasonPoint(float cday = -1)
        {
            // Shifts the day back 10, wraps negatives into the year, then counts in eighths of a
            // year. With YearLength 40 an eighth is 5: day 5 → -5 → 35 → 7.0, and day 30 → 20 →
            // 4.0. A cday of 0 or more replaces today.
            float curday = cday >= 0 ? cday : world.YearDayCount * 1f;
            float ssmin = 10f; //至少10天才开始改变
            curday -= ssmin;
            float tempval = YearLength / 8f;
            if (curday < 0)
            {
                curday = YearLength + curday;
            }

            float oo = curday / tempval;
            return oo;
        }
        /// <summary>
        /// Adds each map effect value, gives the modifier to the player NPCs active now, fires the
        /// event and loads the object. UnApplyWeather reverses only the map effects and the
        /// modifier.
        /// </summary>
        void ApplyWeather(WeatherDef def)
        {
            if (def.MapEffect != null)
            {
                foreach (WeatherDef.WeatherEffect weatherEffect in def.MapEffect)
                {
                    map.AddWorldProperty(weatherEffect.Name, weatherEffect.Value);
                }
            }

            if (!string.IsNullOrEmpty(def.Modifier))
            {
                List<Npc> pnpc = map.Things.GetPlayerActiveNpcs();
                foreach (Npc npc in pnpc)
                {
                    npc.AddModifier(def.Modifier, 1); //持续一天
                }
            }

            if (def.Event > 0)
            {
                GameEventMgr.Instance.TriggerEvent(def.Event);
            }
            if (!string.IsNullOrEmpty(def.Mod))
            {
                ResourceLoader.Inst.NewGameObjectAsync(def.Mod);
            }
            
            UpdateShow();
        }

        /// <summary>
        /// Subtracts the same values ApplyWeather added, so a matched pair restores map properties.
        /// The modifier is removed from the NPCs active at this time, and the end is reported to
        /// achievements.
        /// </summary>
        void UnApplyWeather(WeatherDef def)
        {
            if (def.MapEffect != null)
            {
                foreach (WeatherDef.WeatherEffect weatherEffect in def.MapEffect)
                {
                    map.AddWorldProperty(weatherEffect.Name, -weatherEffect.Value);
                }
            }

            if (!string.IsNullOrEmpty(def.Modifier))
            {
                List<Npc> pnpc = map.Things.GetPlayerActiveNpcs();
                foreach (Npc npc in pnpc)
                {
                    npc.RemoveModifier(def.Modifier);
                }
            }
            GameWatch.Instance.Achievement.CheckAchievement(g_emAchievementCountKind.WeatherEnd, 0, def.Name);
        }

        void UpdateShow()
        {
            // Everything is reset first, then every active definition is replayed in list order,
            // so a later entry overrides earlier ones for lock hour, sun colour, precipitation
            // kind and intensity.
            MapRender.Instance.NoonTargetColor = MapRender.Instance.NoonColorBak;
            MapRender.Instance.WeatherMaker.Precipitation = WeatherMakerPrecipitationType.None;
            MapRender.Instance.WeatherMaker.PrecipitationIntensity = 0;
            MapRender.Instance.WeatherMaker.LightningScript.LightningIntervalTimeRange.Maximum = 0;
            MapRender.Instance.WeatherMaker.LightningScript.LightningIntervalTimeRange.Minimum = 0;
            MapRender.Instance.WeatherMaker.LightningScript.EnableLightning = false;
            CurWeather = g_emWeatherKind.None;
            ThunderValue = 0;
            LockHour = -1;

            foreach (WeatherData weatherMapData in Weathers)
            {
                WeatherDef def = GameEventMgr.Instance.GeWeatherDef(weatherMapData.Name);
                if (def.LockHour >= 0)
                {
                    LockHour = def.LockHour;
                }

                if (def.SunColor != Color.clear)
                {
                    MapRender.Instance.NoonTargetColor = def.SunColor;
                }

                if (def.ShowKind != g_emWeatherKind.None)
                {
                    CurWeather = def.ShowKind;
                }

                if (def.ShowKind != g_emWeatherKind.None)
                {
                    if (def.ShowKind == g_emWeatherKind.Rain)
                    {
                        MapRender.Instance.WeatherMaker.Precipitation = WeatherMakerPrecipitationType.Rain;
                        CurWeather = g_emWeatherKind.Rain;
                    }
                    else if (def.ShowKind == g_emWeatherKind.Snow)
                    {
                        MapRender.Instance.WeatherMaker.Precipitation = WeatherMakerPrecipitationType.Snow;
                        CurWeather = g_emWeatherKind.Snow;
                    }
                    else if (def.ShowKind == g_emWeatherKind.Hail)
                    {
                        MapRender.Instance.WeatherMaker.Precipitation = WeatherMakerPrecipitationType.Hail;
                        CurWeather = g_emWeatherKind.Hail;
                    }
                    else if (def.ShowKind == g_emWeatherKind.SandMist)
                    {
                        MapRender.Instance.WeatherMaker.Precipitation = WeatherMakerPrecipitationType.SandMist;
                        CurWeather = g_emWeatherKind.SandMist;
                    }

                    MapRender.Instance.WeatherMaker.PrecipitationIntensity = def.ShowWeight;
                    CurWeatherWeight = def.ShowWeight;
                }

                if (def.Thunder > 0)
                {
                    MapRender.Instance.WeatherMaker.LightningScript.EnableLightning = true;
                    // Stronger thunder means shorter intervals: Thunder 1 gives 0.3 to 0.6, and
                    // 0.5 gives 1.65 to 3.3.
                    float l = Mathf.Lerp(3, 0.3f, def.Thunder);
                    MapRender.Instance.WeatherMaker.LightningScript.LightningIntervalTimeRange.Minimum = l;
                    MapRender.Instance.WeatherMaker.LightningScript.LightningIntervalTimeRange.Maximum = l * 2;
                    ThunderValue = def.Thunder;
                }
            }

            //天气影响植物的摆动
            RenderPool.Instance.SetPlantWind(MapRender.Instance.WeatherMaker.PrecipitationIntensity * 8);
        }
    }
}
