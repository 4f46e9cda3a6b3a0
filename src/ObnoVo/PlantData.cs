/*
 * Holds plant parameters read from XML: kind, texture paths for growth states, sowing and
 * wild-cluster settings, growth timing, rest and wither flags, temperature, ling and fertility
 * ranges, and a glow range. Numbers start at int.MinValue or float.MinValue. _Base supplies
 * defaults for only five fields, and ranges such as TempMin and TempMax have none.
 */
using UnityEngine;
using System.Xml.Serialization;


namespace ObnoVo
{
    public class PlantData
    {
        public static PlantData _Base = new PlantData
        {
            NoDisappear = 0,
            WindEffect = 0,

            CanMakeRoom = 0,
            DeciduousLeafInAutumn = 1,
            SnowRenderData = new Vector3(2.3f, 3, 3),//积雪网格数据
        };

        /// <summary>
        /// Kind is read from an attribute on the plant element, not from a child element.
        /// </summary>
        [XmlAttribute]
        public g_emPlantKind Kind;

        public string RipedTexPath;//成熟的贴图
        public string HarvestedTexPath;//收获后的贴图
        public string LeaflessTexPath;//叶子掉光的贴图
        public string SnowedTexPath;//积雪未完全的贴图
        public string GlowTexPath;//夜光贴图

        public int CanMakeRoom = int.MinValue; //能否划分房间

        public g_emTerrainType SowPlaceKind;
        public string SowPlaceTag; //种植点
        public string SowRenderTags;

        public int WildClusterSizeRangemin = int.MinValue;//野生成群数量
        public int WildClusterSizeRangemax = int.MinValue;//野生成群数量
        public int WildClusterRadius = int.MinValue;  //野生成群的集群半径

        /// <summary>
        /// Unlike the numeric fields, this starts at Vector3.zero rather than a MinValue, and _Base
        /// sets it to (2.3, 3, 3).
        /// </summary>
        public Vector3 SnowRenderData = Vector3.zero;
        public float VisualSizeMin = float.MinValue;
        public float VisualSizeMax = float.MinValue;

        public int SowWork = int.MinValue;//种植所需时间

        public float LifespanFraction = float.MinValue;
        public float GrowDays = float.MinValue;//生长到收获时间
        public float HarvestDays = float.MinValue;//收获可持续时间
        public int ReproduceRadius = int.MinValue;//半径延伸
        public int RestBegin = int.MinValue;
        public int RestEnd = int.MinValue;
        public int WitherAble = int.MinValue;//随着时间枯黄
        public int WitherDestroy = int.MinValue;//枯黄后消失, 草
        public int DeciduousLeafInAutumn = int.MinValue;//秋季落叶
        public int NoDisappear = int.MinValue;
        public int TempMin = int.MinValue;
        public int TempMax = int.MinValue;
        public int LingMin = int.MinValue;
        public int LingMax = int.MinValue;
        /// <summary>
        /// The fertility bounds are floats, while the temperature and ling bounds are ints.
        /// </summary>
        public float FertilityMin = float.MinValue;
        public float FertilityMax = float.MinValue;

        public int GrowGlowMin = int.MinValue;//开始发光
        public int GrowGlowMax = int.MinValue;//结束发光
        public float WindEffect = float.MinValue;

    }
}
