/*
 * Loads art item definitions from every XML file under Settings/Display/ArtItem into a map keyed
 * by name, then answers lookups by name and index or by name alone with a random entry. GetData
 * and RandomData only read that map, so both return null until Init has filled it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;


namespace ObnoVo
{
	//美术物品属性表
	public class ArtItemDatas 
    {
		/// <summary>
		/// A later file or entry with the same Name replaces the earlier one.
		/// </summary>
		private Dictionary<string, ArtItemDef> m_mapArts = new Dictionary<string, ArtItemDef>();
		public ArtItemDatas()
		{
		}
		public void Init()
		{
			string[] files = Directory.GetFiles(GFileUtil.LocateFile("Settings/Display/ArtItem"), "*.xml", SearchOption.AllDirectories);
			m_mapArts.Clear();
			for(int i = 0; i < files.Length; ++i)
			{
				string str = GFileUtil.ReadTXT(files[i].Replace("\\", "/"), true);
				if(str.Length == 0)
					continue;
				// A file that fails to parse is logged and skipped, and the other files still
				// load.
				try
				{
					XmlSerializer ser = new XmlSerializer(typeof(ArtItemDefs));
					ArtItemDefs defs = (ArtItemDefs)ser.Deserialize(new StringReader(str));
					for(int j = 0; j < defs.Arts.Count; ++j)
					{
						ArtItemDef def = defs.Arts[j];
						m_mapArts[def.Name] = def;
					}
				}
                catch (Exception e)
				{
					KLog.Err(files[i] + "\n" + e.Message + "\n" + e.InnerException);
				}
			}
		}
		public ArtItemDef.ArtItemData GetData(string itemname, int index)
		{
			ArtItemDef def = null;
			if(!m_mapArts.TryGetValue(itemname, out def))
				return null;
			// Returns null rather than throwing for a missing list or an index outside 0..Count-1,
			// e.g. index 3 on a list of 3.
			if(def.List == null || def.List.Count == 0 || index < 0 || index >= def.List.Count)
				return null;
			return def.List[index];
		}
		public ArtItemDef.ArtItemData RandomData(string itemname)
		{
			ArtItemDef def = null;
			if(!m_mapArts.TryGetValue(itemname, out def))
				return null;
			if(def.List == null || def.List.Count == 0)
				return null;
			return def.List[World.RandomRange(0, def.List.Count)];
		}
	}
}
