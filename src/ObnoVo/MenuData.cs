/*
 * Describes one interaction menu entry read entirely from XML attributes. Its defaults live in
 * field initializers rather than a _Base object, so an omitted attribute keeps the preset name,
 * description, story or cost of 5.
 */
using UnityEngine;
using System.Xml.Serialization;


namespace ObnoVo
{
    //数据
    public class MenuData
    {
        [XmlAttribute]
        public string Name = "交互";
        [XmlAttribute]
        public string Desc = "与这个物体交互";
        [XmlAttribute]
        public string Story = "sys_noreaction";
        [XmlAttribute]
        public float Cost = 5;
        [XmlAttribute]
        public string Ani;
        [XmlAttribute]
        public string Place;
        [XmlAttribute]
        public string Icon;
    }
}
