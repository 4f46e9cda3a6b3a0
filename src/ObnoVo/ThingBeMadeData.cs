/*
 * Holds crafting data read from XML: skill and research conditions, allowed stuff kinds, item
 * costs and work numbers. The small classes each describe one list item, read from attributes
 * inside wrappers such as a Skills element holding Skill items with name and level, and
 * ThingBeMadeData ties them together.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;


namespace ObnoVo
{
    public class BaseSkillData
    {
        [XmlAttribute]
        public string name;

        [XmlAttribute]
        public int level;
    }

    public class StuffData
    {
        [XmlAttribute]
        public g_emItemLable name;
    }

    public class ItemCostData
    {
        [XmlAttribute]
        public string name;

        [XmlAttribute]
        public string tag;

        [XmlAttribute]
        public int minlevel;

        /// <summary>
        /// An omitted maxlevel attribute leaves 9999 and an omitted count leaves 1, while minlevel
        /// stays 0.
        /// </summary>
        [XmlAttribute]
        public int maxlevel = 9999;

        [XmlAttribute]
        public int count = 1;
    }

    /// <summary>
    /// Skills and research both reuse BaseSkillData, so each entry is a name and level pair.
    /// </summary>
    public class ActionCondition
    {
        [XmlArray("Skills"), XmlArrayItemAttribute("Skill")]
        public List<BaseSkillData> SkillRequirements;

        [XmlArray("Researchs"), XmlArrayItemAttribute("Research")]
        public List<BaseSkillData> ResearchRequirements;
    }

    //数据，生产用
    public class ThingBeMadeData
    {
        public static ThingBeMadeData _Base = new ThingBeMadeData
        {
            Quality = 0,
            InheritStuffTileID = 0,
        };

        public ActionCondition Condition;
        [XmlArray("StuffCategories"), XmlArrayItemAttribute("Stuff")]
        public List<StuffData> StuffCategories;
        [XmlArray("CostItems"), XmlArrayItemAttribute("Item")]
        public List<ItemCostData> CostItems;

        public int CostStuffCount = int.MinValue;

        public float WorkToMake = float.MinValue;
        public float Quality = float.MinValue;
        public int InheritStuffTileID = int.MinValue;
        public string ArtDesc;
    }
}
