/*
 * Maps alchemy formula entries from XML, and DanFormulaDefs is the root <DanFormulas> with <Dan>
 * items in a <List>. Numeric fields start at MinValue, while _Base holds concrete values such as a
 * SuccessRate of 1 and counts of 1.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;


namespace ObnoVo
{
    public class DanFormulaDef
    {
        public static DanFormulaDef _Base = new DanFormulaDef
        {
            _Init = true,
            Normal = 1,
            Level = 0,
            SuccessRate = 1,
            Count = 1,
        };
        /// <summary>
        /// XmlIgnore keeps this flag out of the XML, so loaded entries start false while _Base is
        /// true.
        /// </summary>
        [XmlIgnore]
	    public bool _Init = false;                       //数据是否已经初始化
        [XmlAttribute]
        public string Parent;  //拥有类型，方便漏写
        [XmlAttribute]
        public string Name;                       //名称
        public string ItemName;             //要炼制的物品名称
        public int Normal = int.MinValue;     //每次炼丹生成的物品数量
        public int Level = int.MinValue;           //丹药的等级
        public float SuccessRate = float.MinValue; //最好的时候的成功率
        public int Count = int.MinValue;    //炼制的个数
    }
    [XmlRoot("DanFormulas")]
    public class DanFormulaDefs
    {
        [XmlArray("List")]
        [XmlArrayItem("Dan")]
        public List<DanFormulaDef> DanFormulas = new List<DanFormulaDef>();
    }
}
