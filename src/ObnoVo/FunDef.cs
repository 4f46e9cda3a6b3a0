/*
 * Maps activity entries from XML, keyed by Name and Class attributes, with timing, efficiency and
 * experience values. FunDefs is the root <Funs> holding <Fun> items in a <List>. Float fields
 * start at float.MinValue, and _Base supplies AddExp 0 and _Init true.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;


namespace ObnoVo
{
    public class FunDef 
    {
        public static FunDef _Base = new FunDef
        {
            _Init = true,
            AddExp = 0,
        };
        [XmlIgnore]
        public bool _Init = false;                       //数据是否已经初始化
        [XmlAttribute]
        public string Parent;  //拥有类型，方便漏写
        [XmlAttribute]
        public string Name;
        [XmlAttribute]
        public string Class;
        [XmlAttribute]
        public string FunType;
        public g_emNpcSex SexNeed;
        public string NeedBuilding;
        public string Desc;
        public g_emNpcSkillType AddExpSkill;       //增加对应的技能的经验
        public g_emFunProduceType Produce;         //生产的东西
        public string Animation;         //动作的动画
        /// <summary>
        /// Unlike AddExp, Duration and Efficiency get no _Base value.
        /// </summary>
        public float Duration = float.MinValue;
        public float Efficiency = float.MinValue;
        public float AddExp = float.MinValue;
    }
    [XmlRoot("Funs")]
    public class FunDefs
    {
        [XmlArray("List")]
        [XmlArrayItem("Fun")]
        public List<FunDef> Funs = new List<FunDef>();
    }
}
