/*
 * Defines game things in XML, with ThingDefs as the root whose List element holds ThingDef
 * entries. A ThingDef holds identity attributes, display and physical numbers, and optional
 * component objects such as Item, Plant, Ling or Heat that stay null when not written. Child
 * elements that match no member are caught in Params and read back by name through GetParam.
 * Colour and display name are derived on read from ColorTxt and _ThingName.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Xml;
using System.Xml.Serialization;

namespace ObnoVo
{
    public class MiniHelpDef
    {
        public int ID;
        public string Txt;
        public string Link;
        public string Voice;
        public string Pic;
    }

    public class ThingDef
    {
		public static ThingDef _Base = new ThingDef
		{
			Type = g_emThingType.None,

			Disable = 0,
			Rate = 1,
			TexScale = 1,
			NoElementKind = 0,
			MaxStack = 1,
			TileID = 0,
			SelectAble = 1,
			VisualAble = 1,
			GrowAble = 0,
			CastShadow = 0,
			Beauty = 0,
			LingMax = 0,
			MaxHitPoints = 100,

			ColorTxt = "FFFFFFFF",

			BlockLight = 0,
			VisionRadius = 0,
			BlockMissile = 0,

            ShadowSize = new Vector2(1, 2),
		};

        /// <summary>
        /// _Init is excluded from XML and starts false on every new instance, and nothing in this
        /// class sets it.
        /// </summary>
        [XmlIgnore]
        public bool _Init = false;

        [XmlAttribute]
		public string Name;
        [XmlAttribute]
		public string Parent;

		[XmlAttribute]
		public g_emThingType Type;
		[XmlArray("Tags"), XmlArrayItemAttribute("Tag")]
		public List<TagDef> Tags;

		[XmlElement("Color")]
        public string ColorTxt;
        [XmlIgnore]
		public Color Color
		{
			get
			{
				return GameUlt.HtmlString2Color(ColorTxt);
			}
		}

		public string TexPath;

        /// <summary>
        /// Searches Params in order and converts the inner text of the first element whose name
        /// matches, so a repeated parameter yields the earlier one. def is returned when Params is
        /// null or empty or nothing matches. For example, a Speed element containing 2, read with
        /// GetParam&lt;float&gt;("Speed"), passes "2" to GameUlt.String2Value.
        /// </summary>
        public T GetParam<T>(string name, T def = default(T))
        {
            if (Params == null || Params.Length == 0)
            {
                return def;
            }

            for (int i = 0; i < Params.Length; i++)
            {
                if (Params[i].Name == name)
                {
                    string txt = Params[i].InnerText;

                    return GameUlt.String2Value<T>(txt, def);
                }
            }

            return def;
        }

        /// <summary>
        /// Passes the raw TexPath to GameDefine.GetFixedPath. The index is -1 when the caller gives
        /// none.
        /// </summary>
        public string GetTexPath(int index = -1)
        {
            return GameDefine.GetFixedPath(TexPath, index);
        }

        public string ModPath;//模型路径
        public string Desc;

        [XmlElement("ThingName")]
        public string _ThingName; // 指定物品名
        [XmlIgnore]
        public string ThingName
        {
            // A missing or empty ThingName element falls back to the Name attribute.
            get
            {
                if(string.IsNullOrEmpty(_ThingName))
                {
                    return Name;
                }

                return _ThingName;
            }
        }

		public g_emElementKind ElementKind;

        public int NoElementKind = int.MinValue;
        [XmlAttribute]
        public int Disable = int.MinValue;
        public int Rate = int.MinValue;
        public int MaxStack = int.MinValue;
        public int TileID = int.MinValue;
        public float TexScale = float.MinValue;//贴图
        public int SelectAble = int.MinValue;
        public int VisualAble = int.MinValue;
        public int CastShadow = int.MinValue;
        public Vector2 ShadowSize = Vector2.zero;//投影大小
        public float VisionRadius = float.MinValue;//视野
        public int Beauty = int.MinValue;
        public int UseHitPoints = int.MinValue;
        public int MaxHitPoints = int.MinValue;
        public int GrowAble = int.MinValue;
        public float LingMax = float.MinValue;//空间容纳灵气量
        public string FilthLeaving;//物体消失时会剩下filth
        public string BindWeather;
        public string BindModifier;
        public int BlockLight = int.MinValue;
        public int BlockMissile = int.MinValue;


		//点燃相关
		public FlammabilityData Flammability;

        public ItemData Item;//物品参数

        public PlantData Plant;//植物参数
        public BuildingData Building;//建筑参数

        public NpcData Npc;


        public LingData Ling;
        public ElementData Element;
        public HarvestData Harvest;
        public LightData Light;
        public HeatData Heat;

        [XmlArrayItemAttribute("li")]
        public List<MenuData> StoryBnts;


        public g_emColliderKind ColliderKind;
        public ThingColliderData Collider;

        /// <summary>
        /// XmlAnyElement collects every child element that matches no other member. The empty-array
        /// start means a def built in code has no params rather than null.
        /// </summary>
        [XmlAnyElement]
        public XmlElement[] Params = new XmlElement[0];
    }

    /// <summary>
    /// The serializer reads a whole def file into this wrapper. Defs starts as an empty list, so a
    /// file without a List element still yields zero defs rather than null.
    /// </summary>
    [XmlRoot("ThingDefs")]
    public class ThingDefs {
        [XmlArray("List"), XmlArrayItemAttribute("ThingDef")]
        public List<ThingDef> Defs = new List<ThingDef>();
    }
}
