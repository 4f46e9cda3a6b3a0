// Stands in for FairyGUI.Utils.XML: an element of a package description, with its attributes and child elements.
using System.Collections.Generic;
using System.Xml.Linq;

namespace FairyGUI.Utils
{
	public class XML
	{
		XElement _element;
		List<XML> _elements;

		internal XML(string text)
		{
			_element = XElement.Parse(text);
		}

		XML(XElement element)
		{
			_element = element;
		}

		internal string name
		{
			get { return _element.Name.LocalName; }
		}

		internal string GetAttribute(string attrName, string defValue = null)
		{
			XAttribute a = _element.Attribute(attrName);
			return a != null ? a.Value : defValue;
		}

		internal int GetAttributeInt(string attrName, int defValue = 0)
		{
			int v;
			return int.TryParse(GetAttribute(attrName), out v) ? v : defValue;
		}

		/// <summary>The child elements, read once: components are built from them again and again.</summary>
		internal List<XML> Elements()
		{
			if (_elements == null)
			{
				_elements = new List<XML>();
				foreach (XElement e in _element.Elements())
					_elements.Add(new XML(e));
			}
			return _elements;
		}
	}
}
