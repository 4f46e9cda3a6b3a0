/*
 * Describes an injury or illness loaded from XML, where Previous and Next name the definitions it
 * turns into as it heals or worsens. Float fields stay at float.MinValue when the XML leaves them
 * out.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ObnoVo
{
    //伤病定义
    public class NpcDamageDef
    {
        /// <summary>
        /// TreatConstant is the one field whose base value is 1 rather than 0.
        /// </summary>
        public static NpcDamageDef _Base = new NpcDamageDef
        {
            Pain = 0f,
            ValueMin = 0f,
            ValueMax = 0f,
            TreatConstant = 1f,
            Trend = 0f,
        };
        [XmlIgnore]
        public bool _Init = false;
        [XmlAttribute]
        public string Parent;
        [XmlAttribute]
        public string Name;
        public string DisplayName;
        public string Desc;
        public g_emDamageLable Lable;
        public float Pain = float.MinValue;             //疼痛
        public float ValueMin = float.MinValue;         //对部位的最小伤害
        public float ValueMax = float.MinValue;         //对部位的最大伤害
        public float TreatConstant = float.MinValue;    //治疗系数
        public float Trend = float.MinValue;            //每天自然变化的进度
        public string Previous;                          //好转后变为
        public string Next;                              //恶化后变为
    }

    /// <summary>
    /// Root shape is Damages, then List, then Damage elements.
    /// </summary>
    [XmlRoot("Damages")]
    public class NpcDamageDefs
    {
        [XmlArray("List")]
        [XmlArrayItem("Damage")]
        public List<NpcDamageDef> Defs = new List<NpcDamageDef>();
    }
}
