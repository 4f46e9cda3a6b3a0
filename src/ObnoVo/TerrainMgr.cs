/*
 * Loads terrain definitions from every XML file under Settings/TerrainDef into a name-keyed map,
 * then resolves inheritance lazily. On first request, GetTerraniDef merges a definition with its
 * parent, or with TerrainDef._Base when it has none, and builds its tag data. Init also caches the
 * resolved Sand definition in a static field, so a Sand entry must exist.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

namespace ObnoVo
{
	public class TerrainMgr : IManagerModule
	{
		private Dictionary<string, TerrainDef> m_mapTerrainDefs = new Dictionary<string, TerrainDef>();

		public static TerrainDef Sand;

		public static TerrainMgr Instance;

		public override void Init()
		{
			KLog.Log(KLogLevel.Log, "Load TerrainDef", new object[0]);
			this.m_mapTerrainDefs.Clear();
			TerrainMgr.Instance = this;
			string[] files = Directory.GetFiles(GFileUtil.LocateFile("Settings/TerrainDef"), "*.xml", SearchOption.AllDirectories);
			for (int i = 0; i < files.Length; i++)
			{
				string text = GFileUtil.ReadTXT(files[i].Replace("\\", "/"), true);
				// Empty files are skipped without logging.
				if (text.Length != 0)
				{
					try
					{
						XmlSerializer xmlSerializer = new XmlSerializer(typeof(TerrainDefs));
						XmlReaderSettings readerSettings = new XmlReaderSettings();
						// DTDs are parsed, while the null resolver keeps external resources from
						// being loaded.
						readerSettings.DtdProcessing = DtdProcessing.Parse;
						readerSettings.XmlResolver = null;
						TerrainDefs terrainDefs = (TerrainDefs)xmlSerializer.Deserialize(XmlReader.Create(new StringReader(text), readerSettings));
						foreach (TerrainDef terrainDef in terrainDefs.Terrains)
						{
							// Add throws on a duplicate name. The catch logs the file, keeps the
							// entries added before it and skips the rest of that file.
							this.m_mapTerrainDefs.Add(terrainDef.Name, terrainDef);
						}
					}
					catch (Exception ex)
					{
						KLog.Err(files[i] + "\n" + ex.ToString(), new object[0]);
					}
				}
			}
			KLog.Log(KLogLevel.Log, "Load TerrainDef Count:" + this.m_mapTerrainDefs.Count, new object[0]);
			TerrainMgr.Sand = this.GetTerraniDef("Sand");
		}
        public TerrainDef GetTerraniDef(string name)
        {
            GException.G_Assert(this.m_mapTerrainDefs.ContainsKey(name), null);
            TerrainDef terrainDef = this.m_mapTerrainDefs[name];
            if (!terrainDef._Init)
            {
                TerrainDef original = TerrainDef._Base;
                if (!string.IsNullOrEmpty(terrainDef.Parent))
                {
                    // Parents are resolved first by recursion, so for a chain C to B to A, A is
                    // merged into B before B is merged into C.
                    original = this.GetTerraniDef(terrainDef.Parent);
                }
                terrainDef = GameUlt.InheritClass<TerrainDef>(terrainDef, original, null);
                terrainDef.TagData = new TagData(null);
                if (terrainDef.Tags != null && terrainDef.Tags.Count > 0)
                {
                    foreach (TagDef tag in terrainDef.Tags)
                    {
                        // Each tag's level is written into the new TagData.
                        terrainDef.TagData.SetTag(tag.Name, tag.Level);
                    }
                }
                // Marked after merging so that later requests skip resolution.
                terrainDef._Init = true;
            }
            return terrainDef;
        }
        public override void Destroy()
        {
            TerrainMgr.Sand = null;
            TerrainMgr.Instance = null;
        }
	}
}
