/*
 * Holds item parameters read from XML: Kind and Lable come from attributes, a few item numbers
 * from child elements, and optional sub-objects cover material, crafting, rot, food, drug, elixir
 * and equipment data. Each sub-object stays null when its element is absent, so only the
 * components written in the XML exist. _Base fills four values, among them FabaoSuffix.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;


namespace ObnoVo
{
    //数据
    public class ItemData
    {
        public static ItemData _Base = new ItemData
        {
            NotRandom = 0,
            FabaoSuffix = "法宝",
            FuelMultiplier = 1,
            IsWater = 0,
        };

        //主体决定的东西
        [XmlAttribute]
        public g_emItemKind Kind;
        [XmlAttribute]
        public g_emItemLable Lable;
        public string FabaoSuffix;//法宝命名后缀
        public int NotRandom = int.MinValue; //随机生成属性时忽略
        public float FuelMultiplier = float.MinValue;//燃料系数
        /// <summary>
        /// IsWater is an int flag, and _Base sets it to 0.
        /// </summary>
        public int IsWater = int.MinValue;//液体

        //材料决定的东西
        public ItemDataBeMaterial BeMaterial;

        public ThingBeMadeData BeMade;


        //一些特殊组件
        public RotData Rot;//物品腐败组件
        public FoodData Food;//食物组件
        public DrugData Drug;//毒物
        public ElixirData Elixir;
        public EquipData Equip;//装备


        [XmlArray("PhysicalLables"), XmlArrayItemAttribute("li")]
        public List<string> PhysicalLables;
    }
}
