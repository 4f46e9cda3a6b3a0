/*
 * Holds a named group's maximum value for XML settings, with a nested record pairing a
 * health-function kind with its own maximum.
 */
using System.Xml.Serialization;

namespace ObnoVo
{
    public class BodyDefGroupDef
    {
        [XmlAttribute]
        public string Name;
        [XmlAttribute]
        public float MaxValue;
        public class BodyDefGroupDefValue
        {
            [XmlAttribute]
            public g_emHealthFunction Kind;
            [XmlAttribute]
            public float MaxValue;
        }
    }
}
