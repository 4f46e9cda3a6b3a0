/*
 * Holds light source data read from XML. _Base gives zero brightness, radius 9999, falloff 0.8,
 * fail radius 1 and the colour text "FFFFFFFF". Fields left unset keep MinValue.
 */
using UnityEngine;
using System.Xml.Serialization;


namespace ObnoVo
{
    //数据
    public class LightData
    {
        public static LightData _Base = new LightData
        {
            Value = 0,
            Radius = 9999,
            FailRadius =  1,
            Failing = 0.8f,
            Color = "FFFFFFFF",
        };


        public float Value = float.MinValue;//亮度值
        public int Radius = int.MinValue;//影响范围
        public float Failing = float.MinValue;//影响衰减
        public int FailRadius = int.MinValue;//限制范围
        public string Color;//颜色
    }
}
