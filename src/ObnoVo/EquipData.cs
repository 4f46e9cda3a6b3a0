/*
 * Holds equipment data read from XML: attack damage packs, equip entries, attack animations, skill
 * and modifier names, and weapon and armour numbers. Each list is read from a named wrapper
 * element holding li items and stays null if the wrapper is missing. _Base sets AttackSkill to
 * "NormalAttack", AttackRange to 1.5 and the other listed numbers to zero. ModPath, ToolModifier,
 * Modifier and WeaponKind have no entry in _Base.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;

namespace ObnoVo
{
    //数据
    public class EquipData
    {
        public static EquipData _Base = new EquipData
        {
            AttackSkill = "NormalAttack",
            PropertyScaleFromStuff = 0,
            TemperatureMaxAdd = 0,
            TemperatureMinAdd = 0,
            ArmorLingShield = 0,
            Damage = 0,
            AttackSpeed = 0,
            AttackRange = 1.5f,
            ModelID = 0,
        };


        [XmlArray("AtkDamage"), XmlArrayItemAttribute("li")]
        public List<NpcDamagePackUnit> AtkDamage;
        [XmlArray("EquptData"), XmlArrayItemAttribute("li")]
        public List<ItemEquptData> EquptData;
        public string AttackSkill;//攻击用的技能id
        public string ToolModifier; //用作工具时所增加的状态
        public string Modifier; //附属状态
        public g_emWeaponKind WeaponKind;
        [XmlArray("AtkAnis"), XmlArrayItemAttribute("li")]
        public List<AtkAniData> AtkAnis;
        public string ModPath;//模型路径
        public float AttackSpeed = float.MinValue;
        public float AttackRange = float.MinValue;
        public float Damage = float.MinValue;
        //下面是  护甲的参数
        public float ArmorLingShield = float.MinValue;
        public float TemperatureMaxAdd = float.MinValue;
        public float TemperatureMinAdd = float.MinValue;
        public float PropertyScaleFromStuff = float.MinValue;

        public int ModelID = int.MinValue;

        /// <summary>
        /// One attack animation inside AtkAnis, taken from the attributes of an li element, such as
        /// Name and HitPoint.
        /// </summary>
        public class AtkAniData
        {
            [XmlAttribute]
            public string Name;
            [XmlAttribute]
            public int HitPoint;
        }
    }
}
