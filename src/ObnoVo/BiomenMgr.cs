/*
 * Loads biome definitions from every XML file under Settings/Biomes into a map keyed by name
 * during Init. GetBiomenDef serves them and merges each definition with its parent chain the first
 * time it is requested.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace ObnoVo
{
	public class BiomenMgr: IManagerModule
	{
		public static BiomenMgr Instance;
		Dictionary<string, BiomeDef> m_mapBiomenDefs = new Dictionary<string, BiomeDef>();
		public BiomenMgr ()
		{

		}
		public override void Init ()
		{
			KLog.Log (KLogLevel.Log, "Load BiomenDef");
			Instance = this;
			// Subfolders are searched too, and empty files are skipped.
			string[] files = Directory.GetFiles (GFileUtil.LocateFile("Settings/Biomes"), "*.xml", SearchOption.AllDirectories);
			for (int i = 0; i < files.Length; i++) {
				string sz = GFileUtil.ReadTXT (files [i].Replace ("\\", "/"));
				if (sz.Length == 0)
					continue;
                try {
                    XmlSerializer mySerializer = new XmlSerializer (typeof(BiomeDefs));
                    XmlReaderSettings settings = new XmlReaderSettings ();
                    settings.DtdProcessing = DtdProcessing.Ignore;
                    settings.XmlResolver = null;
                    BiomeDefs objBiomeDef;
                    using (XmlReader reader = XmlReader.Create (new StringReader (sz), settings)) {
                        objBiomeDef = (BiomeDefs)mySerializer.Deserialize (reader);
                    }

					// A duplicate Name throws inside the try, so the error is logged and the rest
					// of that file's biomes are skipped, while the ones added before it stay
					// loaded.
					foreach (BiomeDef d in objBiomeDef.Biomes) {
						m_mapBiomenDefs.Add (d.Name, d);
					}
				} catch (Exception e) {
					KLog.Err (files [i] + "\n" + e.ToString ());
				}
			}
			KLog.Log (KLogLevel.Log, "Load BiomenDef Count:" + m_mapBiomenDefs.Count);

		}
		public BiomeDef GetBiomenDef(string name)
		{
			
			GException.G_Assert (m_mapBiomenDefs.ContainsKey (name));
			BiomeDef ret = m_mapBiomenDefs [name];
			// On first request, the parent is resolved recursively (or BiomeDef._Base is used when
			// Parent is empty) and merged in through InheritClass.
			if (!ret._Init) {
				BiomeDef p = BiomeDef._Base;
				if (!string.IsNullOrEmpty (ret.Parent)) {
					p = GetBiomenDef(ret.Parent);
				}
				ret = GameUlt.InheritClass<BiomeDef> (ret, p);
				ret._Init = true;
			}
			return ret;
		}
		public override void Destroy ()
		{
			Instance = null;
		}
	}
}
