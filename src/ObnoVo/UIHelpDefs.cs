/*
 * Holds help texts read from XML: a Helps root whose List holds Help entries, each with Name and
 * Root attributes and Title and Text child elements.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;


namespace ObnoVo
{
    public class UIHelpDef
    {
        [XmlAttribute]
        public string Name;
        [XmlAttribute]
        public string Root;
        public string Title;
        public string Text;
    }

    [XmlRoot("Helps")]
    public class UIHelpDefs
    {
        [XmlArray("List"), XmlArrayItemAttribute("Help")]
        public List<UIHelpDef> Datas;
    }
}
