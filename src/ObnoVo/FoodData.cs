/*
 * Holds food data read from XML: mood names, a modifier, damage packs and integer nutrition
 * figures. In _Base only EatDirectable is 1 and the other four numbers are 0. The two lists stay
 * null unless their wrapper elements appear.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;

namespace ObnoVo
{
    //数据
    public class FoodData
    {
        public static FoodData _Base = new FoodData
        {
            //物品属性
            PracticeNutrition = 0,
            EatDirectable = 1,
            //生理属性
            Nutrition = 0,
            FunAddion = 0,
            Water = 0,
        };

        [XmlArray("Moods"), XmlArrayItemAttribute("li")]
        public List<string> Moods;
        public string Modifier;
        [XmlArray("Damages"), XmlArrayItemAttribute("li")]
        public List<NpcDamagePackUnit> Damages;

        public int EatDirectable = int.MinValue;
        public int Nutrition = int.MinValue;
        public int Water = int.MinValue;
        public int PracticeNutrition = int.MinValue;
        public int FunAddion = int.MinValue;


    }
}
