/*
 * Maps esoterica entries from XML, with lists of linked skills, formulas, places, secrets, flags,
 * magics, spells and buildings, and picks a display icon. Numeric fields start at int.MinValue,
 * while _Base holds concrete values such as Exp 500 and Difficulty 1. IsSysEsoteriac and
 * GetEffectDesc are virtual, so derived types can override them; the base versions return true and
 * the stored EffectDesc.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;


namespace ObnoVo
{
    //秘法或者功法
    public class EsoteriacDef 
    {
        public static EsoteriacDef _Base = new EsoteriacDef
        {
            MyTreasure = 0,
            StarLevel = 0,
            Difficulty = 1,
            Hide = 0,
            Exp = 500,
            Level = 0,
        };
        [XmlIgnore]
        public bool _Init = false;                       //数据是否已经初始化
        [XmlAttribute]
        public string Parent;  //拥有类型，方便漏写
        [XmlAttribute]
        public string Name;                                 //名称
        public string Icon;                                 //图标的名称
        public string DisplayName;                          //显示的实际名称
        public string Desc;                                 //功能描述
        public string EffectDesc;                                 //功用描述
        public g_emElementKind Element;     //功法的属性
        public g_emEsotericaType Type;            //秘法的类型
        public int StarLevel = int.MinValue;                            //星级
        public int Hide = int.MinValue;                                     //是否是在功法动作界面上显示
        /// <summary>
        /// GLevel starts at Qi rather than at a MinValue sentinel, so an omitted element reads as
        /// that stage.
        /// </summary>
        public g_emGongStageLevel GLevel = g_emGongStageLevel.Qi;               //修炼的阶段
        public int Exp = int.MinValue;                                      //修炼所需的经验
        public int Difficulty = int.MinValue;
        public int Level = int.MinValue;           //该功法所依赖的功法的等级
        public int MyTreasure =int.MinValue;
        [XmlArrayItem("li")]
        public List<string> Skills;    //牵连着的战斗技能
        [XmlArrayItem("li")]
        public List<string> Dans;    //牵连着的丹方
        [XmlArrayItem("li")]
        public List<string> Places;    //牵连着的场所
        /// <summary>
        /// Secrets are listed as integers, one per &lt;li&gt;.
        /// </summary>
        [XmlArrayItem("li")]
        public List<int> Secrets;    //牵连着的秘密
        [XmlArrayItem("li")]
        public List<g_emNpcSpecailFlag> Flags;   //NPC的特殊标记
        [XmlArrayItem("li")]
        public List<string> Magics;   //牵连着的魔法
        [XmlArrayItem("li")]
        public List<string> Spells;   //牵连着的术法
        [XmlArrayItem("li")]
        public List<string> Buildings;   //牵连着的建筑
        public string Modifier;         //词缀
        public virtual bool IsSysEsoteriac { get { return true; } }
        /// <summary>
        /// The base version ignores data and npc and returns EffectDesc, which is null when the XML
        /// omitted it.
        /// </summary>
        public virtual string GetEffectDesc(EsotericaData data, Npc npc = null)
        {
            return EffectDesc;
        }
        /// <summary>
        /// GetIcon indexes this array by the integer value of Type, and its eight entries cover
        /// values 0 through 7.
        /// </summary>
        [XmlIgnore]
        static string[] NormalIcons = new string[]
        {
            "res/Sprs/ui/icon_jichu",
            "res/Sprs/ui/icon_yujian",
            "res/Sprs/ui/icon_shufa",
            "res/Sprs/ui/icon_huti",
            "res/Sprs/ui/icon_liandan",
            "res/Sprs/ui/icon_lianqi",
            "res/Sprs/ui/icon_shentong",
            "res/Sprs/ui/icon_jichu",
        };
        /// <summary>
        /// Prefers an explicit Icon and otherwise uses the built-in path for Type, e.g. Type value
        /// 2 picks the third entry. A Type value outside 0..7 throws IndexOutOfRangeException.
        /// </summary>
        public string GetIcon()
        {
            if (!string.IsNullOrEmpty(Icon))
                return Icon;
            return NormalIcons[(int)Type];
        }
    }
    [XmlRoot("Esoteriacs")]
    public class EsoteriacDefs
    {
        [XmlArray("List")]
        [XmlArrayItem("Esoteriac")]
        public List<EsoteriacDef> datas = new List<EsoteriacDef>();
    }
}
