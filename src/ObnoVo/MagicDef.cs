/*
 * Describes a magic ability read from XML by XmlSerializer, with MagicDefs as the root that holds
 * the list of Magic elements. Each float field starts at float.MinValue, so a value the XML leaves
 * out stays at that marker. The static _Base instance carries 0 for every one of those float
 * fields.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ObnoVo
{
    //神通定义
    public class MagicDef
    {
        public static MagicDef _Base = new MagicDef
        {
            CostLing = 0f,
            CostAge = 0f,
            CostGong = 0f,
            Penalty = 0f,
            ScoreBase = 0f,
            ScoreBad = 0f,
            ScoreGood = 0f,
            Param1 = 0f,
            Param2 = 0f,
            Param3 = 0f,
            Param4 = 0f,
            Param5 = 0f,
        };
        /// <summary>
        /// Marked XmlIgnore, so it is never read from or written to the XML.
        /// </summary>
        [XmlIgnore]
        public bool _Init = false;
        /// <summary>
        /// Parent and Name are read as attributes of the Magic element, not as child elements.
        /// </summary>
        [XmlAttribute]
        public string Parent;
        [XmlAttribute]
        public string Name;
        public string DisplayName;
        public string Desc;
        public string Icon;
        public g_emMagicKind Kind;
        public string CMD;                                  //施放时添加的命令
        public g_emAreaSelectType SelectType;               //需要选择目标时的选择方式
        public g_emNpcSpecailFlag CheckFlag;                //目标不可有的标记
        public g_emNpcSpecailFlag EnableFlag;               //有此标记时不可施放
        public float CostLing = float.MinValue;
        public float CostAge = float.MinValue;
        public float CostGong = float.MinValue;
        public string TargetMood;
        public string CastFavour;
        public string Ani;                                  //施放时的动作
        public float Penalty = float.MinValue;              //施放后增加的业障
        public float ScoreBase = float.MinValue;            //施放后门派声望的变化
        public float ScoreBad = float.MinValue;
        public float ScoreGood = float.MinValue;
        public float Param1 = float.MinValue;               //各神通自己的参数
        public float Param2 = float.MinValue;
        public float Param3 = float.MinValue;
        public float Param4 = float.MinValue;
        public float Param5 = float.MinValue;
        public string sParam1;
    }

    /// <summary>
    /// Maps an XML document shaped as Magics, then List, then one Magic element per entry.
    /// </summary>
    [XmlRoot("Magics")]
    public class MagicDefs
    {
        [XmlArray("List")]
        [XmlArrayItem("Magic")]
        public List<MagicDef> Magics = new List<MagicDef>();
    }
}
