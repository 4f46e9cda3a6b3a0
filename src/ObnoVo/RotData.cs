/*
 * Holds an item's rot settings read from XML. _Base gives RotSpeed 0, TempMin 10 and LingMax 0,
 * while DaysToRotStart and DestroyThing have no default.
 */
using UnityEngine;
using System.Xml.Serialization;


namespace ObnoVo
{
    //数据
    public class RotData
    {
        public static RotData _Base = new RotData
        {
            RotSpeed = 0,
            TempMin = 10,
            LingMax = 0,
        };

        //腐败相关
        public float RotSpeed = float.MinValue;
        public string DestroyThing;
        public float DaysToRotStart = float.MinValue;
        public float TempMin = float.MinValue;//温度区间
        public float LingMax = float.MinValue;//灵气区间
    }
}
