/*
 * Defines relationship types between characters, loaded from XML, with age limits, exclusivity,
 * linked relations and the names used to address the other person. GetRelationName picks a form of
 * address from sex and relative age, falling back to DisplayName.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ObnoVo
{
    //建立关系时连带的关系：我的From关系人与对方建立To关系
    public class NpcRelationLinkData
    {
        [XmlAttribute]
        public string From;
        [XmlAttribute]
        public string To;
        [XmlAttribute]
        public int RemoveWay;       //0解除时不连带 1连带解除 2双向连带解除(生死关系)
    }

    //人物关系定义
    public class NpcRelationDef
    {
        public enum em_RelationSingleType
        {
            Random,     //不限数量
            Only,       //只能有一个
            SexOnly,    //每种性别只能有一个
        }
        /// <summary>
        /// The age offsets default to a span of -1000 to 1000, and FailInLove is the one flag whose
        /// base is 1.
        /// </summary>
        public static NpcRelationDef _Base = new NpcRelationDef
        {
            InCache = 0f,
            AgeMin = 0f,
            AgeOffsetMin = -1000f,
            AgeOffsetMax = 1000f,
            OppositeSex = 0,
            ChangeName = 0f,
            Hide = 0,
            AutoGentrate = 0,
            FailInLove = 1,
        };
        [XmlIgnore]
        public bool _Init = false;
        [XmlAttribute]
        public string Parent;
        [XmlAttribute]
        public string Name;
        public string DisplayName;
        public string MaleName;             //对方是男性时的称呼
        public string FemaleName;           //对方是女性时的称呼
        public string ElderMaleName;        //对方是年长男性时的称呼
        public string ElderFemaleName;      //对方是年长女性时的称呼
        public string Opposite;             //对方对我的关系
        public string Favour;               //关系带来的好感
        public float InCache = float.MinValue;          //生成人物时缓存此关系的概率(大于1时为数量)
        public float AgeMin = float.MinValue;
        public float AgeOffsetMin = float.MinValue;     //对方与我的年龄差
        public float AgeOffsetMax = float.MinValue;
        public int OppositeSex = int.MinValue;
        public float ChangeName = float.MinValue;       //随夫姓的概率
        public int Hide = int.MinValue;
        public int AutoGentrate = int.MinValue;
        public int FailInLove = int.MinValue;
        public em_RelationSingleType SingleType;
        [XmlArrayItem("li")]
        public List<string> BanRelation;
        [XmlArrayItem("li")]
        public List<string> FitRelation;
        [XmlArrayItem("li")]
        public List<NpcRelationLinkData> Links;

        //other对me而言的称呼
        public string GetRelationName(Npc me, Npc other)
        {
            return GetRelationName(me, other.Sex, other.Age >= me.Age);
        }

        //elder：对方不比我年幼(名字缓存中Y为0)
        public string GetRelationName(Npc me, g_emNpcSex sex, bool elder)
        {
            string name = null;
            if (sex == g_emNpcSex.Female)
                name = elder && !string.IsNullOrEmpty(ElderFemaleName) ? ElderFemaleName : FemaleName;
            else
                name = elder && !string.IsNullOrEmpty(ElderMaleName) ? ElderMaleName : MaleName;
            return string.IsNullOrEmpty(name) ? DisplayName : name;
        }
    }

    /// <summary>
    /// Root shape is Relations, then List, then Relation elements.
    /// </summary>
    [XmlRoot("Relations")]
    public class NpcRelationDefs
    {
        [XmlArray("List")]
        [XmlArrayItem("Relation")]
        public List<NpcRelationDef> Defs = new List<NpcRelationDef>();
    }
}
