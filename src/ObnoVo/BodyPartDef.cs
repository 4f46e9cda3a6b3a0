/*
 * Describes one body part as loaded from XML: its kind, equip slot, links, health functions and
 * nested child parts, so a full body forms a tree of BodyPartDef.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ObnoVo
{
	public class BodyPartDef
	{
		[XmlAttribute]
		public string Name;
		[XmlAttribute]
		public g_emBodyPartKind Kind;
		[XmlAttribute]
		public string DisplayName;
		[XmlAttribute]
		public g_emEquipType EquipType;
		[XmlAttribute]
        public float Rate = float.MinValue;
		[XmlAttribute]
        public int Deadly = -2147483648;
		[XmlArrayItem("li")]
		public List<string> Links;
		[XmlArrayItem("li")]
		public List<HealthFunctionData> Function;
		[XmlArrayItem("Part")]
		public List<BodyPartDef> Parts;
		/// <summary>
		/// Shared defaults. Rate and Deadly start at float.MinValue and int.MinValue as "not set"
		/// markers, while _Base gives both a real value of zero.
		/// </summary>
		public static BodyPartDef _Base = new BodyPartDef
		{
			Rate = 0f,
            Deadly = 0
        };
	}
}
