/*
 * Holds elixir data read from XML: numeric effect fields, a modifier name and a recovery block.
 * Fields start at int.MinValue or float.MinValue, so a missing XML element leaves them there.
 * _Base gives ordinary defaults for eight fields, and Fesistance is the only one of those set to
 * 1.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;

namespace ObnoVo
{
    //数据
    public class ElixirData
    {
        public static ElixirData _Base = new ElixirData
        {
            Lingering = 0,
            Reborn = 0,
            DiscipleOnly = 0,           
            ZhuJi=0,
            Fesistance = 1,
            Ling = 0,
            BodyType=0,
            TreeExp=0,
        };

        public float Ling = float.MinValue;
        public float ZhuJi = float.MinValue;
        public string Modifier;
        public float Fesistance = float.MinValue;
        public int BodyType = int.MinValue;
        public int TreeExp = int.MinValue;
        public int DiscipleOnly = int.MinValue;
        public int Lingering = int.MinValue;
        public int Reborn = int.MinValue;
        /// <summary>
        /// Read as a RecoveryLable element holding li items. The list stays null when that element
        /// is absent and becomes empty when the element has no items.
        /// </summary>
        [XmlArray("RecoveryLable"), XmlArrayItemAttribute("li")]
        public List<g_emDamageLable> RecoveryLable;
        public float RecoveryValue = float.MinValue;
        public float RecoveryDuration = float.MinValue;
    }
}
