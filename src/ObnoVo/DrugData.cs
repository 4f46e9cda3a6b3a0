/*
 * Holds drug data read from XML: the body parts it acts on, plus a Value and Duration that stay
 * float.MinValue unless set.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;

namespace ObnoVo
{
    //数据
    public class DrugData
    {
        [XmlArray("Parts"), XmlArrayItemAttribute("li")]
        public List<g_emBodyPartKind> Parts;
        public float Value = float.MinValue;
        public float Duration = float.MinValue;
    }
}
