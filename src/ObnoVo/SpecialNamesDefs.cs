/*
 * Loads special name tables from every XML file under Settings/Display/SpecialName. They go into a
 * two-level map (entry name, then child element tag, to a list of names) plus a flat map from name
 * to description. GetRandomName picks one name for a given pair and GetDesc looks up a
 * description, so both return null until Init has run. Files merge, so a repeated entry name and
 * tag append to the same list.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;


namespace ObnoVo
{
    public class SpecialNameDef
    {
        [XmlAttribute]
        public string Name;
        /// <summary>
        /// Each child element is kept raw; Init uses its tag as the second key and its own children
        /// as the name entries.
        /// </summary>
        [XmlAnyElement]
        public System.Xml.XmlElement[] Items = new System.Xml.XmlElement[0];
    }
    [XmlRoot("SpecialNames")]
    public class SpecialNamesDefs
    {
        [XmlArray("List")]
        [XmlArrayItem("SpecialItem")]
        public List<SpecialNameDef> Foods = new List<SpecialNameDef>();
    }

	//特殊名称数据
	public class SpecialNamesDatas 
    {
        Dictionary<string, Dictionary<string, List<string>>> m_mapNames = new Dictionary<string, Dictionary<string, List<string>>>();
        /// <summary>
        /// This map is flat across all tables, so the last loaded entry with a given name sets its
        /// description.
        /// </summary>
        Dictionary<string, string> m_mapDesc = new Dictionary<string, string>();
		public SpecialNamesDatas()
		{
		}

		//加载特殊名称表
		public void Init()
		{
            // Clearing first makes a repeat call a full reload instead of doubling the lists.
            m_mapNames.Clear();
            m_mapDesc.Clear();

            string[] files = Directory.GetFiles(GFileUtil.LocateFile("Settings/Display/SpecialName"), "*.xml", SearchOption.AllDirectories);
            for(int i = 0; i < files.Length; ++i)
            {
				string str = GFileUtil.ReadTXT(files[i].Replace("\\", "/"), true);
				if(str.Length == 0)
					continue;
                try
                {
					XmlSerializer ser = new XmlSerializer(typeof(SpecialNamesDefs));
					SpecialNamesDefs defs = (SpecialNamesDefs)ser.Deserialize(new StringReader(str));
                    for (int j = 0; j < defs.Foods.Count; ++j)
                    {
                        SpecialNameDef def = defs.Foods[j];
                        Dictionary<string, List<string>> map = null;
                        if (!m_mapNames.TryGetValue(def.Name, out map))
                        {
                            map = new Dictionary<string, List<string>>();
                            m_mapNames[def.Name] = map;
                        }
                        for (int ii = 0; ii < def.Items.Length; ++ii)
                        {
                            System.Xml.XmlElement el = def.Items[ii];
                            string stuffname = el.Name;
                            // Walks the child nodes of the stuff element, casting each to
                            // XmlElement to read its Name and Desc attributes. GetAttribute yields
                            // an empty string for a missing attribute.
                            var enurm = el.GetEnumerator();
                            List<string> list = null;
                            if (!map.TryGetValue(stuffname, out list))
                            {
                                list = new List<string>();
                                map[stuffname] = list;
                            }
                            while (enurm.MoveNext())
                            {
                                System.Xml.XmlElement e = enurm.Current as System.Xml.XmlElement;
                                string name = e.GetAttribute("Name");
                                string desc = e.GetAttribute("Desc");
                                // Duplicates are kept, so a name listed twice is twice as likely
                                // to come out of GetRandomName.
                                list.Add(name);
                                m_mapDesc[name] = desc;
                            }
                        }
                    }
                }
				catch(Exception e)
				{
					KLog.Err(files[i] + "\n" + e.Message + "\n" + e.InnerException);
				}
			}
		}

        public string GetDesc(string name)
        {
            string txt = null;
            if(m_mapDesc.TryGetValue(name, out txt))
            {
                return txt;
            }
            return null;
        }

		//获取特殊名称盘及其解释
		public string GetRandomName(string foodname, string stuffname)
		{
            Dictionary<string, List<string>> map = null;
            if (!m_mapNames.TryGetValue(foodname, out map))
                return null;
            List<string> list = null;
            if (!map.TryGetValue(stuffname, out list))
                return null;
			if(list.Count == 0)
				return null;
			return list[World.RandomRange(0, list.Count)];
		}
	}
}
