/*
 * Defines character traits loaded from XML: whether a trait is random or event-only, its sex
 * requirement, trait lists for exclusion, dislike and affinity, unlocks, mood substitutions and a
 * modifier.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ObnoVo
{
    public enum NpcFeatureType
    {
        Normal,     //随机生成
        Special,    //只由事件获得
    }

    //性格特性定义
    public class NpcFeatureDef
    {
        //拥有此特性时，心情Old改为New
        public class MoodBranchData
        {
            [XmlAttribute]
            public string Old;
            [XmlAttribute]
            public string New;
        }
        /// <summary>
        /// Only NoHair and HideInUI have base values, both 0; otherwise the two ints start at
        /// int.MinValue.
        /// </summary>
        public static NpcFeatureDef _Base = new NpcFeatureDef
        {
            NoHair = 0,
            HideInUI = 0,
        };
        [XmlIgnore]
        public bool _Init = false;
        [XmlAttribute]
        public string Parent;
        [XmlAttribute]
        public string Name;
        public NpcFeatureType Type;
        public string DisplayName;
        public string Desc;
        public g_emNpcSex SexNeed;
        public int NoHair = int.MinValue;
        public int HideInUI = int.MinValue;
        [XmlArrayItem("li")]
        public List<string> Mutex;          //互斥的特性
        [XmlArrayItem("li")]
        public List<string> Opposition;     //讨厌有这些特性的人
        [XmlArrayItem("li")]
        public List<string> Close;          //亲近有这些特性的人
        [XmlArrayItem("li")]
        public List<string> BanRelations;
        [XmlArrayItem("li")]
        public List<string> PlaceUnlock;
        /// <summary>
        /// SecretUnlock entries are ints, unlike the string lists above.
        /// </summary>
        [XmlArrayItem("li")]
        public List<int> SecretUnlock;
        /// <summary>
        /// Each MoodBranchData reads Old and New as attributes of an li element.
        /// </summary>
        [XmlArrayItem("li")]
        public List<MoodBranchData> MoodBranch;
        public ModifierDef ModifierDef;
    }

    /// <summary>
    /// Root shape is Features, then List, then Feature elements.
    /// </summary>
    [XmlRoot("Features")]
    public class NpcFeatureDefs
    {
        [XmlArray("List")]
        [XmlArrayItem("Feature")]
        public List<NpcFeatureDef> Defs = new List<NpcFeatureDef>();
    }
}
