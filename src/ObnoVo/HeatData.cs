/*
 * Holds heat source data read from XML. _Base gives zero heat, radius 9999, falloff 0.7 and fail
 * radius 1, and fields left unset keep their MinValue starting values.
 */
using UnityEngine;
using System.Xml.Serialization;


namespace ObnoVo
{
    //数据
    public class HeatData
    {
        public static HeatData _Base = new HeatData
        {
            Value = 0,
            Radius = 9999,
            RoomValue = 0,
            Failing = 0.7f,
            FailRadius = 1,
        };

        public float Value = float.MinValue;
        public float RoomValue = float.MinValue;
        public int Radius = int.MinValue;
        public float Failing = float.MinValue;
        public int FailRadius = int.MinValue;
    }
}
