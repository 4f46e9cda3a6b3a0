/*
 * Describes a character background loaded from XML, with a point cost, starting equipment, items,
 * gongs, esoterics and a modifier. Integer fields stay at int.MinValue when the XML leaves them
 * out, and _Base holds 0 for each of the four.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ObnoVo
{
    //人物经历定义
    public class NpcExperienceDef
    {
        public static NpcExperienceDef _Base = new NpcExperienceDef
        {
            Point = 0,
            Hide = 0,
            Recommend = 0,
            NpcSlot = 0,
        };
        [XmlIgnore]
        public bool _Init = false;
        [XmlAttribute]
        public string Parent;
        [XmlAttribute]
        public string Name;
        public string DisplayName;
        public string Desc;
        public string Group;                    //同组经历只能有一个
        public int Point = int.MinValue;        //选择时消耗的点数
        public int Hide = int.MinValue;
        public int Recommend = int.MinValue;    //推荐选择
        public int NpcSlot = int.MinValue;      //增加的开局人物数
        /// <summary>
        /// Mutex names other experiences as li strings. Every list field here stays null when its
        /// element is absent.
        /// </summary>
        [XmlArrayItem("li")]
        public List<string> Mutex;
        [XmlArrayItem("li")]
        public List<ItemGroup> Equips;
        [XmlArrayItem("li")]
        public List<ItemGroup> Items;
        [XmlArrayItem("li")]
        public List<string> Gongs;
        [XmlArrayItem("li")]
        public List<string> Esoterics;
        public ModifierDef ModifierDef;
    }

    /// <summary>
    /// Root shape is Experiences, then List, then Experience elements.
    /// </summary>
    [XmlRoot("Experiences")]
    public class NpcExperienceDefs
    {
        [XmlArray("List")]
        [XmlArrayItem("Experience")]
        public List<NpcExperienceDef> Defs = new List<NpcExperienceDef>();
    }
}
