/*
 * Describes a bottleneck within a stage as read from XML: where it sits, the wait and time it
 * costs, its success formulas and the limits it raises. Each bottleneck also carries lists of
 * resource costs, item costs, damages and esoterica, each written as li elements.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ObnoVo
{
    //功法瓶颈
    public class GongStageNeck
    {
        /// <summary>
        /// One resource kind and amount, read from the attributes of an li element.
        /// </summary>
        public class BottleNeckCost
        {
            [XmlAttribute]
            public g_emPracticeResourceType kind;
            [XmlAttribute]
            public float value;
        }
        [XmlAttribute]
        public g_emGongBottleNeckType Kind;
        [XmlAttribute]
        public float Location;              //在阶段中的位置(0~1)
        public string DisplayName;
        public string Desc;
        public string Story;                //探索瓶颈触发的地图故事
        public float NeckCountdown;         //进入瓶颈后需要等待的时间
        public float ExploreValue;
        public float CostTime;
        public float ThunderValue;
        public string SuccessChange;        //成功率公式
        public string FailedChangeAdd;      //每次失败增加的成功率公式
        public string AddModifier;
        public string FailModifier;
        public int AddEsotericaMax;
        public float AddLingAbsorbSpeed;
        public float AddLingMax;
        public float AddMaxAge;
        [XmlArrayItem("li")]
        public List<BottleNeckCost> ResourceCost;
        [XmlArrayItem("li")]
        public List<ItemCostData> ItemCost;
        [XmlArrayItem("li")]
        public List<NpcDamagePackUnit> Damages;
        [XmlArrayItem("li")]
        public List<string> Esoterocas;
    }
}
