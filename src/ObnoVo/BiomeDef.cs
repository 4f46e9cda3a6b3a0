/*
 * Declares the XML-mapped data for biomes: render layers, plant and animal spawn entries, weather
 * limits, needs, seasonal weather, landmarks and environment disease. BiomeDef gathers these and
 * BiomeDefs lists the biomes. The classes carry data only, and the lone logic is
 * BiomeRenderLayer.GetParam, which reads extra free-form XML elements. Many numeric fields start
 * at int.MinValue or float.MinValue, while a static _Base instance holds concrete values, so a
 * field still at the minimum was not given in the XML.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;


namespace ObnoVo
{
	public class BiomeRenderLayer
	{
		public string Texture0; 
		public string Texture1;
        public string Texture2; 
        public string Texture3;
        /// <summary>
        /// XmlAnyElement collects every child element that is not mapped to a named field, so
        /// tuning values can sit beside the textures.
        /// </summary>
        [XmlAnyElement]
        public System.Xml.XmlElement[] Params = new System.Xml.XmlElement[0];

        /// <summary>
        /// Scans Params in order and passes the InnerText of the first element whose tag equals
        /// name, along with def, to GameUlt.String2Value. It returns def directly when no element
        /// matches or Params is null or empty. Example: with &lt;Scale&gt;2&lt;/Scale&gt;,
        /// GetParam&lt;float&gt;("Scale", 1f) hands "2" to the converter.
        /// </summary>
        public T GetParam<T>(string name, T def = default(T))
        {
            if (Params == null || Params.Length == 0)
                return def;
            for(int i = 0; i < Params.Length; ++i)
            {
                if(Params[i].Name == name)
                {
                    string txt = Params[i].InnerText;
                    return GameUlt.String2Value<T>(txt, def);
                }
            }
            return def;
        }
    }
    //生物群落中的植物生成数据
    public class BiomePlantData
	{
		public g_emBiomePlaceType Type;
		public string PlantName;
		public float Param;
        public int LoveLing = 1;
    }
	//生物群落中的动物的生成数据
    public class BiomeAnimalData
    {
        public string AnimalName;       //动物名称
        /// <summary>
        /// Each terrain is written as an &lt;li&gt; element inside &lt;Terrains&gt;.
        /// </summary>
        [XmlArrayItem("li")]
        public List<string> Terrains;   //生成的环境类型
        public int ClusterRadius = 1;   //群系作用半径
        public int ClusterCount = 1;    //群系作用的生成数量
        public int Count = 1;        //最终生成的数量
		public int LoveLing = 1;
    }
    public class BiomeWeatherData
    {
        /// <summary>
        /// Concrete weather values that pair with the MinValue field defaults below, e.g. a
        /// temperature top range of -20 to 35 and sun from 10 to 100.
        /// </summary>
        public static BiomeWeatherData _Base = new BiomeWeatherData
        {
            ProtectTempMinAdd = 0,
            ProtectTempMaxAdd = 0,
            ProtectYear = 1f,
            TempTopMin = -20f,
            TempTopMax = 35f,
            TempOffset = 10f,
            SunMin = 10,
            SunMax = 100,
        };

        /// <summary>
        /// float.MinValue here means the XML did not set the value.
        /// </summary>
        public float ProtectYear = float.MinValue;
        public float ProtectTempMinAdd = float.MinValue;
        public float ProtectTempMaxAdd = float.MinValue;
        public float TempTopMin = float.MinValue;
        public float TempTopMax = float.MinValue;
        public float SunMin = float.MinValue;
        public float SunMax = float.MinValue;
        public float TempOffset = float.MinValue;
    }
    public class BiomeNeedData
    {
        [XmlArrayItem("li")]
        public float[] SubSpeed;
        public string Damage;
    }
    public class BiomeNeedDatas
    {
        public BiomeNeedData Food;
        public BiomeNeedData Water;
        public BiomeNeedData Rest;
        public BiomeNeedData Fun;
    }
    //环境某个季节的天气
    public class BiomeSeasonWeatherData
    {
        [XmlAttribute]
        public g_emWeatherKind Kind;        //天气的类型
        [XmlAttribute]
        public float Rate;                  //出现的概率
        [XmlAttribute]
        public float Thunder;               //雷电出现的概率
        [XmlAttribute]
        public float Weight = 0.5f;           //当天气更改时，和前面一个天气随机比较的权重
        [XmlAttribute]
        public float Duration = 1.0f;           //天气的持续时间
    }
    //环境某个季节的天气信息
    public class BiomeSeasonData
    {
        /// <summary>
        /// int.MinValue remains when the Length attribute is absent.
        /// </summary>
        [XmlAttribute]
        public int Length = int.MinValue;                  //该季节的持续时间
        public string DaySound;        //白天环境音效
        public string NightSound;       //晚上环境音效
        [XmlArrayItem("li")]
        public List<BiomeSeasonWeatherData> Weathers;     //该季节的可能发生天气
    }
    //环境的四季天气信息
    public class BiomeSeasonsDatas
    {
        public BiomeSeasonData Spring;              //春季的天气
        public BiomeSeasonData Summer;              //夏季的天气
        public BiomeSeasonData Autumn;              //秋季的天气
        public BiomeSeasonData Winter;              //冬季的天气
    }
    public class BiomeSpecialData
    {
        public g_emBiomePlaceType Type;
        public string Source;
        public string Name;
        public int Param = int.MinValue;
    }
    public class BiomeEnvironmentDisease
    {
        [XmlArrayItem("li")]
        public List<NpcDamagePackUnit> Base;
        [XmlArrayItem("li")]
        public List<NpcDamagePackUnit> HighTemp;
        [XmlArrayItem("li")]
        public List<NpcDamagePackUnit> LowTemp;
    }
    //树木草地的类型
    public class BiomeDef
    {
        /// <summary>
        /// Only PlantReproduce and _Init are set here, and every other field keeps its declared
        /// default.
        /// </summary>
        public static BiomeDef _Base = new BiomeDef
        {
            PlantReproduce = 0.5f,
            _Init = true,
        };
        /// <summary>
        /// XmlIgnore keeps the flag out of the XML, so every deserialized BiomeDef starts false
        /// while _Base starts true.
        /// </summary>
        [XmlIgnore]
        public bool _Init = false;                       //数据是否已经初始化
        [XmlAttribute]
        public string Parent;  //拥有类型，方便漏写
        [XmlAttribute]
        public string Name;                     //环境名称
        [XmlArrayItem("li")]
        public List<ItemGroup> BeginItem;         //初次创建时第一格的物品列表,第一个的名称为环境名称
        [XmlArrayItem("li")]
        public List<ItemGroup> BeginItem2;        //初次创建时不在区域内的物品列表,第一个的名称为环境名称
        public BiomeRenderLayer BurshLayer1;        //需要使用的刷子渲染的地形纹理，null的不用渲染
        public BiomeRenderLayer BurshLayer2;
        public BiomeWeatherData Weather;
        public BiomeNeedDatas Needs;
        public BiomeEnvironmentDisease EnvironmentDisease;
        /// <summary>
        /// Maps to &lt;Plants&gt;&lt;Plant&gt;…&lt;/Plant&gt;&lt;/Plants&gt; rather than the
        /// default item name BiomePlantData.
        /// </summary>
        [XmlArray("Plants")]
        [XmlArrayItem("Plant")]
        public List<BiomePlantData> Plants;                //可能在此群型下长出的植物类型
        public float PlantReproduce = float.MinValue;             //植物的繁殖率
        public BiomeSeasonsDatas Seasons;                   //群型下的四季变化
        [XmlArray("Specials")]
        [XmlArrayItem("Special")]
        public List<BiomeSpecialData> Specials;             //群型下的特殊的地标信息

        [XmlArrayItem("li")]
        public List<string> PlantAble;    //可能在此群型下长出的植物
        [XmlArrayItem("li")]
        public List<string> DisciplePlantAble;    //归属于自己的弟子可以种植的植物
        [XmlArray("Animals")]
        [XmlArrayItem("Animal")]
        public List<BiomeAnimalData> Animals;    //可能在此群型下的有的动物
        [XmlArrayItem("li")]
        public List<string> BGM;  //环境的自然原声
    }
    /// <summary>
    /// Root list wrapper, in which biomes appear as &lt;Biome&gt; elements inside a &lt;List&gt;
    /// element.
    /// </summary>
    public class BiomeDefs
    {
        [XmlArray("List")]
        [XmlArrayItem("Biome")]
        public List<BiomeDef> Biomes = new List<BiomeDef>();
    }
}
