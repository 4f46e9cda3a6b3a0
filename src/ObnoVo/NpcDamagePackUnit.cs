/*
 * Describes one damage pack entry from XML attributes. Attributes left out default to any body
 * part, rate 1 and value 1.
 */
using System.Xml.Serialization;

namespace ObnoVo
{
    //伤害包中的一项：以Rate的概率在Part类的部位上造成Name伤病
    public class NpcDamagePackUnit
    {
        [XmlAttribute]
        public string Name;
        [XmlAttribute]
        public g_emBodyPartKind Part = g_emBodyPartKind.Any;
        [XmlAttribute]
        public float Rate = 1f;
        [XmlAttribute]
        public float Value = 1f;
    }
}
