/*
 * Maps job definitions from XML, each with a driver class name, display text and a list of damage
 * entries. JobDefs is the root <JobDefs> holding <JobDef> items in a <List>.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;


namespace ObnoVo
{
    public class JobDef
    {
        [XmlAttribute]
        public string Name;
        public string DriverClass;
        public string DisplayName;
        public string Desc;
        [XmlArrayItem("li")]
        public List<NpcDamagePackUnit> Damages;
    }
    [XmlRoot("JobDefs")]
    public class JobDefs 
    {
        [XmlArray("List")]
        [XmlArrayItem("JobDef")]
        public List<JobDef> Defs = new List<JobDef>();
    }
}
