/*
 * Holds element source data read from XML. _Base gives defaults for every field except Kind, while
 * a new instance leaves each number at its type's MinValue.
 */
using UnityEngine;
using System.Xml.Serialization;


namespace ObnoVo
{
    //数据
    public class ElementData
    {
        public static ElementData _Base = new ElementData
        {
            Value = 0,
            Radius = 1,
            Failing = 1,
            FailRadius = 0,
        };

        public g_emElementKind Kind;
        public float Value = float.MinValue;
        public int Radius = int.MinValue;
        public float Failing = float.MinValue;
        public int FailRadius = int.MinValue;
    }
}
