/*
 * Holds per-material numbers read from XML, most of them named for use as the main material:
 * colours, a texture path, cost and work-rate multipliers, and additive stats. Colours are stored
 * as text, and the Color properties convert that text through GameUlt.HtmlString2Color each time
 * they are read. GetCostCount and GetMakeTime scale a base cost or time by this material's
 * multipliers.
 */
using UnityEngine;
using System.Xml.Serialization;


namespace ObnoVo
{
    public class ItemDataBeMaterial
    {
        public static ItemDataBeMaterial _Base = new ItemDataBeMaterial
        {
            WorkSpeedCoefficientWhenBeMain = 1,
            TemperatureMaxAddWhenBeMain = 0,
            TemperatureMinAddWhenBeMain = 0,
            ElementPowerWhenBeMain = 0,
            StuffColorWeight = 0.0f,
            ClothesColorID = 1,
            BurningPointWhenBeMain = 0,//熔点
            MaxHitPointsPerNum = 1,
            FlammabilityWhenBeMain = 1,
            BeautyWhenBeMain = 0,
            AttackSpeedWhenBeMain = 0,
            WorktoMakeRate = 1,
            WorktoBuildRate = 1,
            ColorWhenBeMainTxt = "FFFFFFFF",
            CostMultiplier = 1,
            RateWhenBeMain = 0,
            PracticeEffectivenessWhenBeMain = 0,
            RestEffectivenessWhenBeMain = 0,
            LingShieldWhenBeMain=0,
            LingNumberRate = 1,
        };

        /// <summary>
        /// The XML element is named ColorWhenBeMain while the C# field carries a Txt suffix, which
        /// leaves the plain name free for the ignored Color property below.
        /// </summary>
        [XmlElement("ColorWhenBeMain")]
        public string ColorWhenBeMainTxt;
        [XmlElement("ColorWhenBeFloor")]
        public string ColorWhenBeFloorTxt;
        [XmlElement("ColorWhenBeRoof")]
        public string ColorWhenBeRoofTxt;
        public string NamePrefix;
        public string StuffTexPath;

        /// <summary>
        /// XmlIgnore keeps the serializer away from this read-only value. It is recomputed from the
        /// text on every read and is not cached.
        /// </summary>
        [XmlIgnore]
        public Color ColorWhenBeMain
        {
            get
            {
                return GameUlt.HtmlString2Color(ColorWhenBeMainTxt);
            }
        }

        [XmlIgnore]
        public Color ColorWhenBeFloor
        {
            get
            {
                return GameUlt.HtmlString2Color(ColorWhenBeFloorTxt);
            }
        }
        [XmlIgnore]
        public Color ColorWhenBeRoof
        {
            get
            {
                return GameUlt.HtmlString2Color(ColorWhenBeRoofTxt);
            }
        }

        public float CostMultiplier = float.MinValue;//消耗数量倍率
        public float AttackSpeedWhenBeMain = float.MinValue;

        public float WorkSpeedCoefficientWhenBeMain = float.MinValue;
        public float TemperatureMaxAddWhenBeMain = float.MinValue;  //添加值加成
        public float TemperatureMinAddWhenBeMain = float.MinValue;  //添加值加成
        public float LingShieldWhenBeMain = float.MinValue;
        public float ElementPowerWhenBeMain = float.MinValue;


        public float StuffColorWeight = float.MinValue;
        public int ClothesColorID = int.MinValue;
        public float BurningPointWhenBeMain = float.MinValue; //熔点


        public float MaxHitPointsPerNum = float.MinValue;

        public float FlammabilityWhenBeMain = float.MinValue;
        //贵重材料加成美观
        public int BeautyWhenBeMain = int.MinValue;

        //建造物参数
        public float WorktoMakeRate = float.MinValue;
        public float WorktoBuildRate = float.MinValue;

        public int RateWhenBeMain = int.MinValue;
        /// <summary>
        /// BuildingTileIDWhenBeMain has no _Base entry and stays int.MinValue when the element is
        /// omitted.
        /// </summary>
        public int BuildingTileIDWhenBeMain = int.MinValue;

        public float LingNumberRate = float.MinValue;

        public float PracticeEffectivenessWhenBeMain = float.MinValue;
        public float RestEffectivenessWhenBeMain = float.MinValue;

        /// <summary>
        /// Rounds up after scaling, so any fractional amount costs a whole extra unit. For example,
        /// bcost 3 with CostMultiplier 1.5 gives 4.5, which is returned as 5. With the _Base
        /// multiplier of 1 the cost is unchanged.
        /// </summary>
        public int GetCostCount(int bcost)
        {
            return Mathf.CeilToInt(bcost * CostMultiplier);
        }

        /// <summary>
        /// Scales a base time by WorktoMakeRate when isitem is true and by WorktoBuildRate
        /// otherwise. For example, btime 100 with WorktoBuildRate 0.8 and isitem false gives 80.
        /// </summary>
        public float GetMakeTime(float btime, bool isitem = true)
        {
            if (isitem)
            {
                return btime * WorktoMakeRate;
            }
            return btime * WorktoBuildRate;
        }
    }
}
