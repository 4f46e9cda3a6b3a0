/*
 * Defines races from XML, with age limits, naming parts, slaughter drops and base properties. It
 * also rolls a new character's base properties, scaled by how close the character is to adulthood.
 * Numeric fields stay at their type's MinValue when left out, and _Base supplies defaults such as
 * generated ages 16 to 60 and adulthood at 16.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

namespace ObnoVo
{
    /// <summary>
    /// One name and value pair read from attributes; both are strings.
    /// </summary>
    public class RacePropertyData
    {
        [XmlAttribute]
        public string Name;
        [XmlAttribute]
        public string Value;
    }

    //种族定义
    public class RaceDef
    {
        public static RaceDef _Base = new RaceDef
        {
            HasGenders = 1,
            GenerateMinAge = 16,
            GenerateMaxAge = 60,
            ChildhoodAge = 6,
            AdultAge = 16,
            YearSkillPoint = 0,
            WarningRange = 0,
            WinterHide = 0,
            Revive = 0,
            AutoAniSpeed = 1,
            FreeLength = 0,
            HasEquip = 0,
            StrikeBack = 0,
        };
        [XmlIgnore]
        public bool _Init = false;
        [XmlAttribute]
        public string Parent;
        [XmlAttribute]
        public string Name;
        public string DisplayName;
        public string Desc;
        public string MaleName;                 //男性的称呼
        public string FemaleName;               //女性的称呼
        public g_emNpcRaceType RaceType;
        public string Template;                 //ThingDef的名字
        public string Body;                     //BodyDef的名字
        public string Flag;
        public int HasGenders = int.MinValue;
        public float GenerateMinAge = float.MinValue;
        public float GenerateMaxAge = float.MinValue;
        public float ChildhoodAge = float.MinValue;
        public float AdultAge = float.MinValue;
        public float YearSkillPoint = float.MinValue;
        public float WarningRange = float.MinValue;
        public int WinterHide = int.MinValue;
        public int Revive = int.MinValue;
        public int AutoAniSpeed = int.MinValue;
        public float FreeLength = float.MinValue;
        public int HasEquip = int.MinValue;
        public float StrikeBack = float.MinValue;
        public string NameGeneratorPrefix;
        public string NameGeneratorMaleSuffix;
        public string NameGeneratorFemaleSuffix;
        public string NormalAttack;
        [XmlArrayItem("li")]
        public List<DropItemData> SlaughterItems;
        [XmlArrayItem("li")]
        public List<RacePropertyData> BaseP;
        /// <summary>
        /// Marked XmlIgnore, so the XML does not fill it; BaseP is the list the XML provides.
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, string> BaseProperties;

        //五项基础属性(感知 体魄 魅力 智慧 气运)，未成年时按年龄折算
        public int[] GetBaseProperties(g_emNpcSex sex, int age)
        {
            // Makes one slot per enum value before _FUNCTIONBEGIN. Each slot rolls
            // World.RandomRange(1, 6), with +1 physique for males and +1 charisma for females.
            // Every slot except luck is then scaled by grow and rounded, never below 1. grow is
            // age over AdultAge clamped to 0..1, or 1 when AdultAge is not positive. Example:
            // AdultAge 16 and age 8 give grow 0.5, so a roll of 4 becomes 2; at age 0 every
            // non-luck slot becomes 1.
            int[] ret = new int[(int)g_emNpcBasePropertyType._FUNCTIONBEGIN];
            float grow = AdultAge > 0 ? Mathf.Clamp01((float)age / AdultAge) : 1f;
            for (int i = 0; i < ret.Length; ++i)
            {
                int v = World.RandomRange(1, 6);
                if (i == (int)g_emNpcBasePropertyType.Physique && sex == g_emNpcSex.Male)
                    v += 1;
                else if (i == (int)g_emNpcBasePropertyType.Charisma && sex == g_emNpcSex.Female)
                    v += 1;
                if (i != (int)g_emNpcBasePropertyType.Luck)
                    v = Mathf.Max(1, Mathf.RoundToInt(v * grow));
                ret[i] = v;
            }
            return ret;
        }
    }

    [XmlRoot("Races")]
    public class RaceDefs
    {
        [XmlArray("List")]
        [XmlArrayItem("Race")]
        public List<RaceDef> Defs = new List<RaceDef>();
    }
}
