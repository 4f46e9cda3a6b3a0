/*
 * One health-function entry for a body part: a kind, its value and an optional group name.
 */
using System.Xml.Serialization;

namespace ObnoVo
{
	public class HealthFunctionData
	{
		[XmlAttribute]
		public g_emHealthFunction Kind;
		[XmlAttribute]
		public float Value;
		[XmlAttribute]
		public string Group;
	}
}
