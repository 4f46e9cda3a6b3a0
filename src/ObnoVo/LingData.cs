/*
 * Holds ling figures read from XML: added ling with its radius and falloff, attenuation,
 * absorption, capacity and fixed source values. _Base sets nine of the ten fields: Accommodate,
 * AddionRadius and AddionFailing to 1, and the rest to 0. LvUpNeedLing has no default and starts
 * at int.MinValue.
 */
using UnityEngine;
using System.Xml.Serialization;


namespace ObnoVo
{
    //数据
    public class LingData
    {
        public static LingData _Base = new LingData
        {
            LingSource = 0f,
            LingNum = 0,
            AddionLing = 0,
            Attenuation = 0f,
            Absorption = 0,
            Accommodate = 1,
            AddionRadius = 1,
            AddionFailing = 1,
            AddionFailRadius = 0,
        };

        public float AddionLing = float.MinValue;
        public int AddionRadius = int.MinValue;
        public float AddionFailing = float.MinValue;
        public int AddionFailRadius = int.MinValue;
        public float Attenuation = float.MinValue;
        public float Absorption = float.MinValue;
        public float Accommodate = float.MinValue;
        //固定参数
        public float LingSource = float.MinValue;
        public int LingNum = int.MinValue;
        public int LvUpNeedLing = int.MinValue;
    }
}
