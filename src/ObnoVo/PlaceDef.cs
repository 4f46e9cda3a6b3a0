/*
 * Describes a map place as read from XML: its display data, location, child places, linked places,
 * secret IDs, explore events and item drop lists. PlaceDefs is the XML root that holds the list.
 * Numeric fields start at MinValue, and _Base gives concrete defaults for them.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using ObnoVo.SaveLoad;
using XLua;

namespace ObnoVo
{
	[LuaCallCSharp(GenFlag.No)]
	public class PlaceDef
	{
		/// <summary>
		/// Not read from XML; it marks a definition whose inheritance has been resolved.
		/// </summary>
		[XmlIgnore]
		public bool _Init;
		[XmlAttribute]
		public string Parent;
		[XmlAttribute]
		public string Name;
		public string DisplayName;
		public string Desc;
		public PlaceLocation Location;
		public string Icon;
		[XmlArrayItem("li")]
		public List<string> Children;
		[XmlArrayItem("li")]
		public List<int> Secrets;
		[XmlArrayItem("li")]
		public List<PlaceEventTag> Events;
		[XmlArrayItem("li")]
		public List<DropItemData> Produce;
		[XmlArrayItem("li")]
		public List<DropItemData> HighProduce;
		[XmlArrayItem("li")]
		public List<string> Links;

		/// <summary>
		/// MinValue instead of 0, so a field left out of the XML can be told apart from an explicit
		/// 0.
		/// </summary>
		public int Bang = int.MinValue;
		public int School = int.MinValue;
		public int UnLocked = int.MinValue;
		public int Flipping = int.MinValue;
		public int Level = int.MinValue;
		public float Scale = float.MinValue;
		public int ExploreNum = int.MinValue;
		public class PlaceLocation
		{
			[XmlAttribute]
			public int X;
			[XmlAttribute]
			public int Y;
		}
		public class PlaceEventTag
		{
			[XmlAttribute]
			public g_emExploreKind Name;
			[XmlAttribute]
			public float Rate;
		}
		/// <summary>
		/// Default values for a place with no parent, including a Scale of 1.
		/// </summary>
		public static PlaceDef _Base = new PlaceDef(){Bang = 0, Flipping = 0, Level = 0, Scale = 1, School = 0, UnLocked = 0, ExploreNum = 0};
	}

	[XmlRoot("Places")]
	public class PlaceDefs
	{
		[XmlArray("List"), XmlArrayItem("Place")]
		public List<PlaceDef> Places = new List<PlaceDef>();
	}
}
