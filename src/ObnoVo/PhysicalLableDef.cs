/*
 * Maps label entries from XML, each pairing effect modifiers keyed by Fight.g_emFaBaoP with damage
 * entries. PhysicalLableDefs is the root <PhysicalLables> holding <Lable> items in a <List>.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;



namespace ObnoVo
{
    public class PhysicalLableDef
    {
        [XmlAttribute]
        public string Name;
        [XmlArrayItem("li")]
        public List<LableEffect> Effects;
        [XmlArrayItem("li")]
        public List<NpcDamagePackUnit> Damages;
        /// <summary>
        /// All three values are read as attributes, as in &lt;li Kind="…" Addv="…" Addp="…"/&gt;,
        /// and a missing number stays 0.
        /// </summary>
        public class LableEffect
        {
            [XmlAttribute]
            public Fight.g_emFaBaoP Kind;
            [XmlAttribute]
            public float Addv;
            [XmlAttribute]
            public float Addp;
        }
    }
    [XmlRoot("PhysicalLables")]
    public class PhysicalLableDefs
    {
        [XmlArray("List")]
        [XmlArrayItem("Lable")]
        public List<PhysicalLableDef> Lables = new List<PhysicalLableDef>();
    }
}
