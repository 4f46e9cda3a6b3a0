/*
 * Describes a map story as XML data: a kind, display text, a list of selections, global result
 * strings, a damage cache and five item caches, all collected under MapStoryDefs.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ObnoVo
{
    //地图故事(奇遇)定义
    public class MapStoryDef
    {
        //故事的一个选项，条件和结果都是lua
        public class MapStorySelection
        {
            public string Display;
            public string DisplayCondition;
            public string Tip;
            public string Condition;
            public string OKResult;
            public string NOResult;
        }
        /// <summary>
        /// Unlike the other definition types, this base sets no field values and is a plain new
        /// instance.
        /// </summary>
        public static MapStoryDef _Base = new MapStoryDef();
        [XmlIgnore]
        public bool _Init = false;
        [XmlAttribute]
        public string Parent;
        [XmlAttribute]
        public string Name;
        public g_emExploreKind Kind;
        public string DisplayName;
        public string Desc;
        /// <summary>
        /// Each list is written as li child elements. A list whose element is absent stays null,
        /// because the field has no initializer.
        /// </summary>
        [XmlArrayItem("li")]
        public List<MapStorySelection> Selections;
        public string GlobleOKResult;
        public string GlobleNOResult;
        [XmlArrayItem("li")]
        public List<NpcDamagePackUnit> DamageCache;
        [XmlArrayItem("li")]
        public List<DropItemData> ItemCache;
        [XmlArrayItem("li")]
        public List<DropItemData> ItemCache2;
        [XmlArrayItem("li")]
        public List<DropItemData> ItemCache3;
        [XmlArrayItem("li")]
        public List<DropItemData> ItemCache4;
        [XmlArrayItem("li")]
        public List<DropItemData> ItemCache5;
    }

    [XmlRoot("MapStories")]
    public class MapStoryDefs
    {
        [XmlArray("List")]
        [XmlArrayItem("Story")]
        public List<MapStoryDef> Stories = new List<MapStoryDef>();
    }
}
