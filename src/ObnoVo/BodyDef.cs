/*
 * XML shapes for body definitions: BodyDefs is the root, holding Body entries under List. Name and
 * Parent are attributes, _Init is not serialized, and _Base is one shared empty instance.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ObnoVo
{
    //身体结构定义
    public class BodyDef
    {
        public static BodyDef _Base = new BodyDef();
        [XmlIgnore]
        public bool _Init = false;
        [XmlAttribute]
        public string Parent;
        [XmlAttribute]
        public string Name;
        [XmlArrayItem("Group")]
        public List<BodyDefGroupDef> Groups;
        public BodyPartDef Part;                //根部位，其Parts为身体各部位
    }

    [XmlRoot("Bodys")]
    public class BodyDefs
    {
        [XmlArray("List")]
        [XmlArrayItem("Body")]
        public List<BodyDef> Defs = new List<BodyDef>();
    }
}
