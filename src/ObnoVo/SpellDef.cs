/*
 * Spell definitions read from XML. SpellDefs is the root element "Spells", holding a "List" of
 * "Spell" elements. Each spell has Name and Parent as attributes and lists its effects as "li"
 * items.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

namespace ObnoVo
{
    //术法(符咒)定义
    public class SpellDef
    {
        public class SpellEffect
        {
            [XmlAttribute]
            public string Name;
            [XmlAttribute]
            public float AddV;
            [XmlAttribute]
            public float AddP;
        }
        /// <summary>
        /// Its UnLock is 0, unlike the field default int.MinValue.
        /// </summary>
        public static SpellDef _Base = new SpellDef
        {
            UnLock = 0,
        };
        /// <summary>
        /// Not read from XML; marks a definition that has already been set up.
        /// </summary>
        [XmlIgnore]
        public bool _Init = false;
        [XmlAttribute]
        public string Parent;
        [XmlAttribute]
        public string Name;
        public string DisplayName;
        public string Desc;
        public int UnLock = int.MinValue;   //无需学会就能绘制
        public string Template;             //符咒图样(Resources中的Texture2D)
        [XmlIgnore]
        public Texture2D Simple;            //图样的缩略数据
        [XmlArrayItem("li")]
        public List<SpellEffect> Effects;
    }

    [XmlRoot("Spells")]
    public class SpellDefs
    {
        [XmlArray("List")]
        [XmlArrayItem("Spell")]
        public List<SpellDef> Spells = new List<SpellDef>();
    }
}
