/*
 * Maps terrain definitions from XML, including tags, element powers, layer and path values and
 * colors kept as hex text, and answers terrain-type flag tests. Numeric fields start at MinValue
 * while _Base holds concrete values. TerrainMineHelper is a subclass marked Abstract with a render
 * layer of 0.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
namespace ObnoVo
{
	public class TerrainMineHelper : TerrainDef
	{
		public string Mine;
		public TerrainDef Ground;
		/// <summary>
		/// Abstract is XmlIgnore, so only code such as this constructor sets it.
		/// </summary>
		public TerrainMineHelper()
		{
			this.RenderLayer = 0;
			this.Abstract = true;
		}
	}
	public class TerrainDef
	{
		public static TerrainDef _Base = new TerrainDef
		{
			DustPower = 0,
			AddionLing = 0f,
			Attenuation = 0f,
			OverLayer = 0,
			RenderLayer = 0,
			PathCost = 1,
			NextBase = 0,
			TiledID = 0,
			IsFloor = 0,
			IsSnowed = 1f,
			BasePracticeEffectiveness = 1f,
			PracticeEffectiveness = 0.6f,
			ColorTxt = "FFFFFFFF",
			MiniColorTxt = "FFFFFFFF"
		};
		[XmlIgnore]
		public bool _Init = false;
		[XmlIgnore]
		public bool Abstract = false;
		[XmlAttribute]
		public string Parent;
		[XmlAttribute]
		public string Name;
		[XmlArray("Tags")]
		[XmlArrayItem("Tag")]
		public List<TagDef> Tags;
		public string DisplayName;
		/// <summary>
		/// The XML element is &lt;Color&gt; while the field is ColorTxt, which leaves the name
		/// Color free for the parsed property below.
		/// </summary>
		[XmlElement("Color")]
		public string ColorTxt;
		[XmlElement("MiniColor")]
		public string MiniColorTxt;
		public g_emTerrainType TerrainType;
		public string StoryDesc;
		[XmlArrayItem("li")]
		public List<TerrainDef.TerrainElement> Elements;
		public int OverLayer = int.MinValue;
		public int RenderLayer = int.MinValue;
		public int TiledID = int.MinValue;
		public int IsFloor = int.MinValue;
		public int NextBase = int.MinValue;
		public int PathCost = int.MinValue;
		public float Fertility = float.MinValue;
		public int DustPower = int.MinValue;
		public float IsSnowed = float.MinValue;
		public float BasePracticeEffectiveness = float.MinValue;
		public float PracticeEffectiveness = float.MinValue;
		public int Beauty = int.MinValue;
		public float AddionLing = float.MinValue;
		public float Attenuation = float.MinValue;
		[XmlIgnore]
		public TagData TagData;
		/// <summary>
		/// Parses ColorTxt through GameUlt.HtmlString2Color on every read, and nothing is cached.
		/// </summary>
		[XmlIgnore]
		public Color Color
		{
			get
			{
				return GameUlt.HtmlString2Color(this.ColorTxt);
			}
		}
		[XmlIgnore]
		public Color MiniColor
		{
			get
			{
				return GameUlt.HtmlString2Color(this.MiniColorTxt);
			}
		}
		public bool IsWater
		{
			get
			{
				// True when TerrainType has bit 4 or bit 8 set: a value of 4 gives 4 & 12 = 4,
				// while 3 gives 0.
				return ((int)this.TerrainType & 12) > 0;
			}
		}
		/// <summary>
		/// True when the two flag sets share any bit, e.g. 6 and 2 share bit 2, while 1 and 2 share
		/// none.
		/// </summary>
		public bool CheckVaild(g_emTerrainType t)
		{
			return ((int)t & (int)this.TerrainType) > 0;
		}
		public class TerrainElement
		{
			[XmlAttribute]
			public g_emElementKind Kind;
			[XmlAttribute]
			public float Power;
		}
	}
	[XmlRoot("TerrainDefs")]
	public class TerrainDefs
	{
		[XmlArray("List")]
		[XmlArrayItem("TerrainDef")]
		public List<TerrainDef> Terrains = new List<TerrainDef>();
	}
}
