/*
 * Describes art item data read from XML. ArtItemDefs is the root ArtItems element holding a List
 * of ArtItem entries. Each ArtItemDef names a category and holds li child elements of ArtItemData,
 * whose Name, Desc, Mod and NewItem values are all read from attributes.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ObnoVo
{
    /// <summary>
    /// 物象类别
    /// </summary>
    public class ArtItemDef
    {
        [XmlAttribute]
        public string Name;

        [XmlArrayItem("li")]
        public List<ArtItemData> List = new List<ArtItemData>();

        /// <summary>
        /// 功法词条
        /// </summary>
        public class ArtItemData
        {
            [XmlAttribute]
            public string Name;

            [XmlAttribute]
            public string Desc;

            [XmlAttribute]
            public string Mod;

            [XmlAttribute]
            public string NewItem;

            public ArtItemData()
            {
            }
        }
    }
    [XmlRoot("ArtItems")]
    public class ArtItemDefs
    {
        [XmlArray("List"), XmlArrayItem("ArtItem")]
        public List<ArtItemDef> Arts = new List<ArtItemDef>();
    }
}
