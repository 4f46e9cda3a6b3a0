/*
 * Holds a thing's fire parameters read from XML. _Base sets Flammability and FlameSpawnChance to
 * zero and BurningPoint to 100. FlameSpawnThingDef has no default and stays null.
 */
using UnityEngine;
using System.Xml.Serialization;


namespace ObnoVo
{
    //数据
    public class FlammabilityData
    {
        public static FlammabilityData _Base = new FlammabilityData
        {
            Flammability = 0,
            FlameSpawnChance = 0,
            BurningPoint = 100,//熔点
        };

        //火焰参数
        public float Flammability = float.MinValue;//可燃性
        public float FlameSpawnChance = float.MinValue;//火焰生成机率  每次可燃性计算判定几率
        public string FlameSpawnThingDef;//火焰生成组件，其他东西的
        public float BurningPoint = float.MinValue;//熔点，到达熔点会被烧毁
    }
}
