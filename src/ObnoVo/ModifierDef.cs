/*
 * Defines modifier definitions that XmlSerializer reads from a ModifierDefs root, whose List holds
 * Modifier elements. Numeric fields start at MinValue, so a value missing from the XML can be told
 * apart from an explicit 0. _Base holds its own values for several of these fields. Nested li
 * lists carry property changes, skills, damages, and plain string or enum entries.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ObnoVo
{
    [XmlRoot("ModifierDefs")]
    public class ModifierDefs
    {
        [XmlArray("List")]
        [XmlArrayItem("Modifier")]
        public List<ModifierDef> Defs;
    }

    public class ModifierDef
    {
        /// <summary>
        /// Not read from XML; _Base sets it to true.
        /// </summary>
        [XmlIgnore]
        public bool _Init;

        /// <summary>
        /// A complete definition with ClassName Modifier_Normal, MaxStack 1, and Display, ModScale
        /// and Hair at 0; Duration stays at float.MinValue.
        /// </summary>
        public static ModifierDef _Base = new ModifierDef
        {
            Display = 0,
            DisplayName = "一个Modifier",
            ClassName = "Modifier_Normal",
            MaxStack = 1,
            ModScale = 0,
            Hair = 0,
            _Init = true,
        };

        [XmlAttribute]
        public string Parent;
        [XmlAttribute]
        public string Name;
        /// <summary>
        /// XmlSerializer reads enum attributes by member name, so an unknown name makes the load
        /// fail.
        /// </summary>
        [XmlAttribute]
        public g_emModifierType Type;
        public int MaxStack = int.MinValue;
        public float Duration = float.MinValue;
        public string ClassName;
        public int Display = int.MinValue;

        public string DisplayName;
        public string Desc;
        public string DurationProperty;//持续属性
        
        public float ModScale = float.MinValue;
        public int Hair = int.MinValue;

        public string EndModifier;

        public string BaseFive;

        [XmlArray("Properties")]
        [XmlArrayItem("li")]
        public List<ModifierPropertyData> Properties;

        [XmlArray("Skills")]
        [XmlArrayItem("li")]
        public List<ModifierSkillData> Skills;

        [XmlArray("BanJobs")]
        [XmlArrayItem("li")]
        public List<g_emBehaviourWorkKind> BanJobs;

        [XmlArray("BanBodyParts")]
        [XmlArrayItem("li")]
        public List<string> BanBodyParts;

        [XmlArray("Modifiers")]
        [XmlArrayItem("li")]
        public List<string> Modifiers;

        [XmlArray("Damages")]
        [XmlArrayItem("li")]
        public List<ModifierDamageData> Damages;
        [XmlArray("Moods")]
        [XmlArrayItem("li")]
        public List<string> Moods;


        [XmlArray("GiveFavours")]
        [XmlArrayItem("li")]
        public List<string> GiveFavours;
        [XmlArray("GetFavours")]
        [XmlArrayItem("li")]
        public List<string> GetFavours;

        [XmlArray("SpecialFlags")]
        [XmlArrayItem("li")]
        public List<g_emNpcSpecailFlag> SpecialFlags;

        [XmlArray("GlobleModifiers")]
        [XmlArrayItem("li")]
        public List<string> GlobleModifiers;

        /// <summary>
        /// Not read from XML, so FromFeature and FromExperience are set only by code.
        /// </summary>
        [XmlIgnore]
        public string FromFeature;

        [XmlIgnore]
        public string FromExperience;
    }
    public class ModifierPropertyData
    {
        [XmlAttribute]
        public string Name;
        /// <summary>
        /// The attribute still applies to AddV across the blank line.
        /// </summary>
        [XmlAttribute]

        public float AddV;
        [XmlAttribute]
        public float AddP;
        [XmlAttribute]
        public float BAddV;
        [XmlAttribute]
        public float BAddP;
    }

    public class ModifierSkillData
    {
        [XmlAttribute]
        public g_emNpcSkillType Name;
        [XmlAttribute]
        public int Level;
        [XmlAttribute]
        public float Exp;
    }

    public class ModifierDamageData
    {
        [XmlAttribute]
        public string Part;
        [XmlAttribute]
        public string Damage;
        /// <summary>
        /// Defaults to 1 when the element omits the Value attribute.
        /// </summary>
        [XmlAttribute]
        public float Value = 1f;
    }
}
