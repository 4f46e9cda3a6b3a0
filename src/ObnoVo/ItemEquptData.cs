/*
 * Holds one named value pair that is read from and written to XML as attributes instead of child
 * elements.
 */
using System.Xml.Serialization;

namespace ObnoVo
{
    //装备附带的属性加成
    public class ItemEquptData
    {
        [XmlAttribute]
        public string name;
        [XmlAttribute]
        public float addv;
        [XmlAttribute]
        public float addp;
    }
}
