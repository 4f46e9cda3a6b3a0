/*
 * Holds one stage of a cultivation method as read from XML: its logical level, the cultivation it
 * needs, its display text and its bottlenecks.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ObnoVo
{
    //功法的一个阶段
    public class GongStage
    {
        [XmlAttribute]
        public int Level;                   //逻辑等级
        [XmlAttribute]
        public float Value;                 //修满该阶段所需的修为
        public string DisplayName;
        public string Desc;
        [XmlArrayItem("Neck")]
        public List<GongStageNeck> Necks;   //阶段中的瓶颈，按Location排序
    }
}
