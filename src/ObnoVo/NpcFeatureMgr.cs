/*
 * Loads NPC feature definitions from XML into a name-keyed map and resolves each definition's
 * parent chain on first lookup. The names of Normal-type features are also kept in a separate
 * list, which random rolls and DebugPrint read. DebugPrint dumps those features as tab-separated
 * rows to the Unity log.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

namespace ObnoVo
{
	public class NpcFeatureMgr
	{
		private Dictionary<string, NpcFeatureDef> m_mapFeatureDefs = new Dictionary<string, NpcFeatureDef>();

		/// <summary>
		/// Names of features whose Type is Normal, in load order.
		/// </summary>
		private List<string> m_lisNormalFeatures = new List<string>();

		public NpcFeatureMgr()
		{
			foreach (string text in Directory.GetFiles(GFileUtil.LocateFile("Settings/Npc/Features"), "*.xml", SearchOption.AllDirectories))
			{
				string text2 = GFileUtil.ReadTXT(text.Replace("\\", "/"), true);
				if (text2.Length != 0)
				{
					try
					{
						XmlSerializer xmlSerializer = new XmlSerializer(typeof(NpcFeatureDefs));
						foreach (NpcFeatureDef npcFeatureDef in ((NpcFeatureDefs)xmlSerializer.Deserialize(new StringReader(text2))).Defs)
						{
							// Add runs before the Normal check, so a duplicate name throws before
							// it can enter the list. The error is logged and the rest of that file
							// is skipped.
							this.m_mapFeatureDefs.Add(npcFeatureDef.Name, npcFeatureDef);
							if (npcFeatureDef.Type == NpcFeatureType.Normal)
							{
								this.m_lisNormalFeatures.Add(npcFeatureDef.Name);
							}
						}
					}
					catch (Exception ex)
					{
						KLog.Err(string.Concat(new object[]
						{
							text,
							"\n",
							ex.Message,
							"\n",
							ex.InnerException
						}), new object[0]);
					}
				}
			}
		}

		public NpcFeatureDef GetDef(string name)
		{
			// Asserts that the name is known before indexing the map.
			GException.G_Assert(this.m_mapFeatureDefs.ContainsKey(name), name);
			NpcFeatureDef result = this.m_mapFeatureDefs[name];
			// A def is merged with its Parent, itself resolved first through GetDef, or with the
			// shared _Base when it has none.
			if (!result._Init)
			{
				NpcFeatureDef base_Def = NpcFeatureDef._Base;
				if (!string.IsNullOrEmpty(result.Parent))
				{
					base_Def = this.GetDef(result.Parent);
				}
				result = GameUlt.InheritClass<NpcFeatureDef>(result, base_Def, null);
				result._Init = true;
			}
			return result;
		}

		public string GetRandomFeature()
		{
			// Random pick among Normal features; returns null when none were loaded.
			if (this.m_lisNormalFeatures.Count > 0)
			{
				return this.m_lisNormalFeatures[World.RandomRange(0, this.m_lisNormalFeatures.Count)];
			}
			return null;
		}

		public void DebugPrint()
		{
			string text = string.Empty;
			foreach (string name in this.m_lisNormalFeatures)
			{
				NpcFeatureDef def = this.GetDef(name);
				string str = string.Empty;
				if (def.Mutex != null)
				{
					foreach (string mutex in def.Mutex)
					{
						if (string.IsNullOrEmpty(str))
						{
							str = mutex;
						}
						else
						{
							str = str + "," + mutex;
						}
					}
				}
				// One row per feature: name, display name, its modifier's BaseFive or empty, the
				// comma-joined Mutex list, and the description.
				text += string.Format("{0}\t{1}\t{2}\t{3}\t{4}\n", new object[]
				{
					def.Name,
					def.DisplayName,
					(def.ModifierDef != null) ? def.ModifierDef.BaseFive : string.Empty,
					str,
					def.Desc
				});
			}
			Debug.Log(text);
		}
	}
}
