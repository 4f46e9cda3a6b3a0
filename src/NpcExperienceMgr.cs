/*
 * Loads NPC experience definitions from XML into a name-keyed map and resolves each definition's
 * parent chain on first lookup. It also spends an integer point budget on random experiences for
 * an NPC: RandomNpcExperiences makes one draw from group "G3", then draws from the whole map
 * through RandomExperience until the budget runs out or nothing fits. Each pick is added through
 * the NPC's PropertyMgr. DoExperience is a separate static step that turns one definition into
 * equipment, dropped items, unlocked gongs and esoteric items.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using ObnoVo;

public class NpcExperienceMgr
{
	/// <summary>
	/// Keyed by definition Name and filled once by the constructor. RandomExperience reads these
	/// values directly, not through GetDef.
	/// </summary>
	public Dictionary<string, NpcExperienceDef> m_mapcExperienceDefs = new Dictionary<string, NpcExperienceDef>();

	public NpcExperienceMgr()
	{
		// Every .xml file under the folder is read, subfolders included. Backslashes are turned
		// into forward slashes before reading, and empty files are skipped.
		foreach (string text in Directory.GetFiles(GFileUtil.LocateFile("Settings/Npc/Experience"), "*.xml", SearchOption.AllDirectories))
		{
			string text2 = GFileUtil.ReadTXT(text.Replace("\\", "/"), true);
			if (text2.Length != 0)
			{
				// A parse failure or a duplicate Name (Dictionary.Add throws) is logged with the
				// file path and ends that file only. Defs of that file already added stay, and the
				// remaining files still load.
				try
				{
					XmlSerializer xmlSerializer = new XmlSerializer(typeof(NpcExperienceDefs));
					foreach (NpcExperienceDef npcExperienceDef in ((NpcExperienceDefs)xmlSerializer.Deserialize(new StringReader(text2))).Defs)
					{
						this.m_mapcExperienceDefs.Add(npcExperienceDef.Name, npcExperienceDef);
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

	public NpcExperienceDef GetDef(string name)
	{
		if (!this.m_mapcExperienceDefs.ContainsKey(name))
		{
			KLog.Err("cant find NpcExperienceDef:{0}", new object[]
			{
				name
			});
			return null;
		}
		NpcExperienceDef npcExperienceDef = this.m_mapcExperienceDefs[name];
		// Inheritance is resolved lazily. The parent is fetched through GetDef, so its own chain
		// is resolved first, and a def without Parent inherits from the shared _Base.
		if (!npcExperienceDef._Init)
		{
			NpcExperienceDef def_Base = NpcExperienceDef._Base;
			if (!string.IsNullOrEmpty(npcExperienceDef.Parent))
			{
				def_Base = this.GetDef(npcExperienceDef.Parent);
			}
			npcExperienceDef = GameUlt.InheritClass<NpcExperienceDef>(npcExperienceDef, def_Base, null);
			npcExperienceDef._Init = true;
		}
		return npcExperienceDef;
	}

	public void RandomNpcExperiences(Npc npc, int point, bool vip = false)
	{
		// The lambdas capture point, so each check sees the budget left after earlier picks. The
		// first pick comes only from group G3, and with vip, defs with negative Point are excluded
		// from it.
		NpcExperienceDef npcExperienceDef = this.RandomExperience((NpcExperienceDef def) => def.Point <= point && (!vip || def.Point >= 0), "G3");
		if (npcExperienceDef != null && npc.PropertyMgr.CheckExperienceVaild(npcExperienceDef.Name))
		{
			npc.PropertyMgr.AddExperience(npcExperienceDef.Name);
			point -= npcExperienceDef.Point;
		}
		while (point > 0)
		{
			// Each pick must fit the remaining budget, have Hide <= 0, not be owned yet and pass
			// the NPC's validity check. Example: a budget of 10 after a G3 pick of 4 leaves 6, and
			// a pick of 5 leaves 1. After that only defs with Point <= 1 qualify, and the loop
			// ends when none do.
			npcExperienceDef = this.RandomExperience((NpcExperienceDef def) => def.Point <= point && def.Hide <= 0 && !npc.PropertyMgr.ExperienceList.Contains(def) && npc.PropertyMgr.CheckExperienceVaild(def.Name), null);
			if (npcExperienceDef == null)
			{
				break;
			}
			npc.PropertyMgr.AddExperience(npcExperienceDef.Name);
			point -= npcExperienceDef.Point;
		}
	}

	private NpcExperienceDef RandomExperience(Func<NpcExperienceDef, bool> Check = null, string group = null)
	{
		// With a group, Check is called without a null test, so callers must pass one. The result
		// is a random pick among all qualifying defs of that group.
		if (!string.IsNullOrEmpty(group))
		{
			List<NpcExperienceDef> list = new List<NpcExperienceDef>();
			foreach (KeyValuePair<string, NpcExperienceDef> keyValuePair in this.m_mapcExperienceDefs)
			{
				if (keyValuePair.Value.Group == group && Check(keyValuePair.Value))
				{
					list.Add(keyValuePair.Value);
				}
			}
			if (list.Count == 0)
			{
				return null;
			}
			return list[World.RandomRange(0, list.Count)];
		}
		else
		{
			// Without a group, the enumerator steps to a random start entry (the num-th, 1 to
			// Count). It then scans at most Count entries, wrapping to the first at the end, and
			// returns the first that passes Check. Example: with 5 defs and num 3 it tries entries
			// 3, 4, 5, 1, 2, and returns null if none pass.
			Dictionary<string, NpcExperienceDef>.Enumerator enumerator = this.m_mapcExperienceDefs.GetEnumerator();
			int num = World.RandomRange(1, this.m_mapcExperienceDefs.Count + 1);
			for (int i = 0; i < num; i++)
			{
				enumerator.MoveNext();
			}
			for (int j = 0; j < this.m_mapcExperienceDefs.Count; j++)
			{
				KeyValuePair<string, NpcExperienceDef> keyValuePair2 = enumerator.Current;
				if (Check == null || Check(keyValuePair2.Value))
				{
					return keyValuePair2.Value;
				}
				if (!enumerator.MoveNext())
				{
					enumerator = this.m_mapcExperienceDefs.GetEnumerator();
					enumerator.MoveNext();
				}
			}
			return null;
		}
	}

	/// <summary>
	/// Null lists are skipped. An item with Count &lt;= 0 drops a full stack (its def's MaxStack).
	/// Items and esoterics drop at the map's BornCenter, not at the NPC.
	/// </summary>
	public static void DoExperience(Npc npc, NpcExperienceDef def)
	{
		if (def.Equips != null)
		{
			foreach (ItemGroup itemGroup in def.Equips)
			{
				ItemThing itemThing = ItemRandomMachine.RandomItem(itemGroup.Name, itemGroup.Stuff, itemGroup.MinRate, itemGroup.MaxRate, itemGroup.Quality, 1);
				if (itemThing != null)
				{
					npc.EquipItem(itemThing, g_emEquipType.None);
				}
			}
		}
		if (def.Items != null)
		{
			foreach (ItemGroup itemGroup2 in def.Items)
			{
				int count = itemGroup2.Count;
				string name = itemGroup2.Name;
				if (count <= 0)
				{
					count = ThingMgr.Instance.GetDef(g_emThingType.Item, name).MaxStack;
				}
				World.Instance.map.DropItems(name, itemGroup2.Stuff, count, World.Instance.map.BornCenter, true, true, 0f, itemGroup2.Quality, true);
			}
		}
		if (def.Gongs != null)
		{
			foreach (string name in def.Gongs)
			{
				SchoolMgr.Instance.UnLockGong(name, false);
			}
		}
		if (def.Esoterics != null)
		{
			foreach (string name in def.Esoterics)
			{
				ItemThing itemThing2 = ThingMgr.Instance.AddSysEsotericaItem(0, name, World.Instance.map);
				if (itemThing2 != null)
				{
					World.Instance.map.DropItem(itemThing2, World.Instance.map.BornCenter, true, true, false, true, 0f);
				}
			}
		}
	}
}
