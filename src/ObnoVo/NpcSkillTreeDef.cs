/*
 * Defines one node of a skill tree from XML. It gives the node's gong, row and position,
 * connecting lines, prerequisite and mutually exclusive nodes. It also gives the stage, base
 * property, golden core, spirit and skill requirements.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ObnoVo
{
    //功法树的节点定义
    public class NpcSkillTreeDef
    {
        /// <summary>
        /// A skill requirement read from attributes: a skill type and the level needed.
        /// </summary>
        public class SkillNeed
        {
            [XmlAttribute]
            public g_emNpcSkillType Name;
            [XmlAttribute]
            public int Level;
        }
        public static NpcSkillTreeDef _Base = new NpcSkillTreeDef
        {
            GoldLevel = 0,
            LingMax = 0f,
            GodCount = 0,
        };
        [XmlIgnore]
        public bool _Init = false;
        [XmlAttribute]
        public string Parent;
        [XmlAttribute]
        public string Name;
        public string DisplayName;
        public string Desc;
        public string Gong;                         //所属功法
        public string Esoteriac;                    //学会的秘法
        public g_emGongStageLevel Level;            //所需境界(功法树的行)
        public int Index;                           //在行中的位置
        public string Line;                         //与相邻节点的连线
        public string FiveBase;                     //五项基础属性需求
        public int GoldLevel = int.MinValue;        //所需金丹品级
        public float LingMax = float.MinValue;      //所需灵气最大值
        public int GodCount = int.MinValue;         //所需天劫次数
        [XmlArrayItem("li")]
        public List<string> PreUnit;                //前置节点
        [XmlArrayItem("li")]
        public List<string> MutexUnit;              //互斥节点
        [XmlArrayItem("li")]
        public List<SkillNeed> Skills;

        /// <summary>
        /// Parses the FiveBase string with GongDef.ParseFiveBase, so its format is whatever that
        /// parser reads. Nothing is cached, and each call parses again.
        /// </summary>
        public int[] GetFiveBaseNeed()
        {
            return GongDef.ParseFiveBase(FiveBase);
        }
    }

    /// <summary>
    /// Root shape is Trees, then List, then Tree elements.
    /// </summary>
    [XmlRoot("Trees")]
    public class NpcSkillTreeDefs
    {
        [XmlArray("List")]
        [XmlArrayItem("Tree")]
        public List<NpcSkillTreeDef> Defs = new List<NpcSkillTreeDef>();
    }
}
