/*
 * Holds two kinds of content: map stories, loaded from XML files under Settings/MapStories, and
 * secrets, loaded from the Secrets.txt table and tracked as live SecretData entries tied to
 * places. Init must run first, because it loads both definition sets that every lookup asserts
 * against. Step fires auto secrets once their day, hour and cooldown allow, then expires timed
 * ones. TriggerStorySelection shows a story's visible choices, and the chosen index comes back
 * through DidStorySelect, which runs the Lua condition and result scripts. Save and Load move the
 * live secret list and the cooldown map in and out of SL_GAME.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
	public class MapStoryMgr : IManagerModule
	{
		public static MapStoryMgr Instance;
		private Dictionary<string, MapStoryDef> m_mapStories = new Dictionary<string, MapStoryDef>();
		private Dictionary<g_emExploreKind, List<string>> m_mapKind2Stories = new Dictionary<g_emExploreKind, List<string>>();
		private Dictionary<int, SecretDef> m_mapSecrets = new Dictionary<int, SecretDef>();
		public List<SecretData> lisSecrets = new List<SecretData>();
		/// <summary>
		/// Maps secret ID to the TolSecond of its last trigger; -1 marks a Once secret that may
		/// never trigger again.
		/// </summary>
		private Dictionary<int, float> m_mapSecretsLastTrigger = new Dictionary<int, float>();
		/// <summary>
		/// Scratch list reused by Step to collect expired secrets, so they are removed after the
		/// loop over lisSecrets has finished.
		/// </summary>
		private List<SecretData> lisRemove = new List<SecretData>();

		public override void Init ()
		{
			MapStoryMgr.Instance = this;
			LoadStories();
			LoadSecrets();
		}

		public override void Save (SL_GAME data)
		{
			// Both collections are handed to the save object by reference, not copied, so it
			// reflects the live state at the moment it is written.
			data.Story = new SL_STORY();
			data.Story.Secrets = lisSecrets;
			data.Story.LastTrigger = this.m_mapSecretsLastTrigger;
		}

		public SecretDef GetRandomSecretExist()
		{
			if (lisSecrets.Count == 0)
			{
				return null;
			}
			return GetSecretDef(lisSecrets[World.RandomRange(0, lisSecrets.Count)].ID);
		}

		public override System.Collections.IEnumerator Load (SL_GAME data)
		{
			// Saves without story data keep whatever secrets and cooldowns are already in memory.
			if(data.Story == null)
			{
				yield break;
			}
			lisSecrets = data.Story.Secrets;
			m_mapSecretsLastTrigger = data.Story.LastTrigger;
		}

		private void LoadSecrets()
		{
			m_mapSecrets.Clear();
			string path = GFileUtil.LocateFile("Settings/MapStories/Secrets.txt");
			string txt = GFileUtil.ReadTXT(path.Replace("\\", "/"), true);
			KTabObject obj = KTabReader.OpenString(txt, Encoding.UTF8);
			// Table rows before 3 are skipped. Rows with ID 0 are skipped too, and a row that
			// throws is logged without stopping the rest.
			for (int i = 3; i <= obj.Row; i++)
			{
				try
				{
				SecretDef d = new SecretDef();
				d.ID = obj.GetValue<int>(i, "ID", 0);
				if (d.ID == 0)
				{
					continue;
				}
				d.Place = obj.GetValue<string>(i, "Place");
				d.Name = obj.GetValue<string>(i, "Name");
				d.Desc = obj.GetValue<string>(i, "Desc");
				d.EndDesc = obj.GetValue<string>(i, "EndDesc");
				d.Story = obj.GetValue<string>(i, "Story");
					d.Auto = obj.GetValue<int>(i, "Auto", 0) > 0;
					d.Once = obj.GetValue<int>(i, "Once", 0) > 0;
					// The table value is stored one lower, and Step skips the secret while Begin >
					// DayCount; a Begin of 3 becomes 2, so it can fire from DayCount 2 on.
					d.Begin = obj.GetValue<float>(i, "Begin", 0f) - 1f;
					d.Duration = obj.GetValue<float>(i, "Duration", 0f);
					d.Interval = obj.GetValue<float>(i, "Interval", 0f);
					// A secret that names a Place must also name a Story.
					GException.G_Assert(string.IsNullOrEmpty(d.Place) || !string.IsNullOrEmpty(d.Story), d.ID.ToString());
					m_mapSecrets[d.ID] = d;
				}
				catch(Exception e)
				{
					KLog.Err(path + "\nROW:" + i + "\n" + e.ToString());
				}
			}
		}

		/// <summary>
		/// Returns the first live secret at the place, or null; GetSecretsByPlace returns all of
		/// them.
		/// </summary>
		public SecretData GetSecretByPlace(string place)
		{
			SecretData ret = lisSecrets.Find((SecretData data) =>
			{
				return data.Place == place;
			});
			return ret;
		}

		public List<SecretData> GetSecretsByPlace(string place)
		{
			List<SecretData> ret = lisSecrets.FindAll((SecretData data) =>
			{
				return data.Place == place;
			});
			return ret;
		}

		public void RemoveSecret(SecretData data)
		{
			lisSecrets.Remove(data);
			EventMgr.Instance.EventTrigger(g_emEvent.SecretUpdate);
		}

		public bool HasSecret(int id)
		{
			return lisSecrets.Exists((SecretData secret) =>
			{
				return secret.ID == id;
			});
		}

		private string GetRandomUnLockPlace(string[] places)
		{
			List<string> ret = new List<string>();
			foreach (string place in places)
			{
				if (PlacesMgr.Instance.IsLocked(place))
				{
					continue;
				}
				ret.Add(place);
			}
			// If every candidate is locked, the pick falls back to any of the original places.
			if (ret.Count == 0)
			{
				return places[World.RandomRange(0, places.Length)];
			}
			return ret[World.RandomRange(0, ret.Count)];
		}


		public void AddSecret(int id, bool failmsg = true)
		{
			SecretDef def = GetSecretDef(id);
		    float lasttrigger = 0;
			// Same cooldown gate as Step: with Interval 2 the secret is blocked until TolSecond
			// has advanced 1200 past its last trigger. -1 blocks it permanently.
			if (m_mapSecretsLastTrigger.TryGetValue(id, out lasttrigger))
			{
                if (lasttrigger == -1 || World.Instance.TolSecond - lasttrigger < def.Interval * 600f)
                {
                    if (failmsg)
                    {
                        TriggerStorySelection("sys_getnothing", null);
                    }
                    return;
                }
			}
			string displacename = string.Empty;
			// Secrets without a Place still show their story and record a cooldown, but add no
			// SecretData.
			if (!string.IsNullOrEmpty(def.Place))
			{
				SecretData data = new SecretData();
				data.ID = id;
				// An End of 0 means the secret never expires in Step.
				data.End = def.Duration > 0 ? World.Instance.TolSecond + def.Duration * 600f : 0;

				// Place may list alternatives separated by '|'; with "A|B" and A locked, B is
				// always chosen.
				string[] splits = def.Place.Split('|');
				data.Place = GetRandomUnLockPlace(splits);
				displacename = PlacesMgr.Instance.GetPlaceDef(data.Place).DisplayName;
				lisSecrets.Add(data);
			}
			if (def.Interval > 0)
			{
				m_mapSecretsLastTrigger[id] = World.Instance.TolSecond;
			}
            // Written after the Interval stamp, so Once wins and permanently blocks later
            // triggers.
            if (def.Once)
            {
                m_mapSecretsLastTrigger[id] = -1;
            }
			Wnd_StorySelect.Select(def.Name, GameDefine.GetFixedStory(null, def.Desc, displayPlace: displacename));
			EventMgr.Instance.EventTrigger(g_emEvent.SecretUpdate);
			UILogicMgr.Instance.ShowMiniHelp(36, true);
		}

		public override void Step (float dt)
		{
			// No secrets are added or expired while TeachMode is on.
			if (GameMain.Instance.TeachMode)
			{
				return;
			}
			foreach (SecretDef def in m_mapSecrets.Values)
			{
				// Auto secrets are considered only once their Begin day is reached and the hour is
				// at least 6.
				if (!def.Auto || def.Begin > World.Instance.DayCount || World.Instance.DayHour < 6)
				{
					continue;
				}
				float lasttrigger = 0;
				if (m_mapSecretsLastTrigger.TryGetValue(def.ID, out lasttrigger))
				{
					if (lasttrigger == -1 || World.Instance.TolSecond - lasttrigger < def.Interval * 600f)
					{
						continue;
					}
				}
 				// AddSecret changes lisSecrets and the cooldown map, never m_mapSecrets, so
 				// iterating m_mapSecrets.Values here stays valid.
 				AddSecret(def.ID);
			}
			foreach (SecretData data in lisSecrets)
			{
				if (data.End > 0 && World.Instance.TolSecond >= data.End)
				{
					SecretDef def = m_mapSecrets[data.ID];
					if (!string.IsNullOrEmpty(def.EndDesc))
					{
						string displayplace = PlacesMgr.Instance.GetPlaceDef(data.Place).DisplayName;
						Wnd_StorySelect.Select(def.Name, GameDefine.GetFixedStory(null, def.EndDesc, displayPlace: displayplace));
					}
					// Removal is deferred, because removing from lisSecrets inside this foreach
					// would throw.
					lisRemove.Add(data);
				}
			}
			foreach (SecretData data in lisRemove)
			{
				RemoveSecret(data);
			}
			lisRemove.Clear();
		}

		private void LoadStories()
		{
			KLog.Log(KLogLevel.Default, "Load LoadMapStories");
			m_mapStories.Clear();

			string dir = GFileUtil.LocateFile("Settings/MapStories");
			// Every .xml file in the folder and its subfolders is read.
			string[] files = Directory.GetFiles(dir, "*.xml", SearchOption.AllDirectories);
			for (int i = 0; i < files.Length; i++)
			{
				string xml = GFileUtil.ReadTXT(files[i].Replace("\\", "/"), true);
				if (xml.Length == 0) continue;
				try
				{
					XmlSerializer serializer = new XmlSerializer(typeof(MapStoryDefs));
					MapStoryDefs places = (MapStoryDefs)serializer.Deserialize(new StringReader(xml));
					foreach (MapStoryDef data in places.Stories)
					{
						// Dictionary.Add throws on a duplicate story Name; the catch then logs it
						// and skips the rest of that file's stories.
						m_mapStories.Add(data.Name, data);
						List<string> liskind = null;
						if (!m_mapKind2Stories.TryGetValue(data.Kind, out liskind))
						{
							liskind = new List<string>();
							m_mapKind2Stories[data.Kind] = liskind;
						}
						liskind.Add(data.Name);
					}
				}
				catch (Exception e)
				{
					KLog.Err(files[i] + "\n" + e.ToString());
				}
			}
			KLog.Log(KLogLevel.Default, "Load MapSotries Count:" + m_mapStories.Count);
		}

		public SecretDef GetSecretDef(int id)
		{
			GException.G_Assert(m_mapSecrets.ContainsKey(id), id.ToString());
			return m_mapSecrets[id];
		}

		public MapStoryDef GetStoryDef(string name)
		{
			GException.G_Assert(m_mapStories.ContainsKey(name), name);

			MapStoryDef sub = m_mapStories[name];
			// Inheritance is resolved lazily: the parent, or MapStoryDef._Base when none is named,
			// is resolved recursively before being merged into the child.
			if (!sub._Init)
			{
				MapStoryDef parent = MapStoryDef._Base;
				if (!string.IsNullOrEmpty(sub.Parent))
				{
					parent = GetStoryDef(sub.Parent);
				}
				//继承赋值
				sub = GameUlt.InheritClass<MapStoryDef>(sub, parent);
				sub._Init = true;
			}
			return sub;
		}

		public string RandomStory(g_emExploreKind kind)
		{
			List<string> lis = null;
			if(!m_mapKind2Stories.TryGetValue(kind, out lis))
			{
				return null;
			}
			// Returns null when no story has this kind.
			return lis[World.RandomRange(0, lis.Count)];
		}

		public void TriggerStorySelection(string name, Npc npc, string placename = null, SecretData secret = null, Action<bool> CB = null)
		{
			try
			{
				// Default labels, replaced below when the place belongs to a school or has a place
				// definition.
				string schoolname = "门派";
				string placedisplayname = "此地";
				StoryLuaHelper h = new StoryLuaHelper();
				// The helper is exposed to Lua as the global "story" only while display conditions
				// run, and it is cleared afterwards, including on error.
				LuaMgr.Instance.SetGlobal("story", h);
				h.Secret = secret;
				if (!string.IsNullOrEmpty(placename))
				{
					h.Place = placename;
					PlacesMgr.PlaceData data = PlacesMgr.Instance.GetPlaceData(placename);
					PlaceDef def = PlacesMgr.Instance.GetPlaceDef(placename);
					//门派地点
					if (data != null && data.School > 0)
					{
						h.School = data.School;
						schoolname = SchoolGlobleMgr.Instance.GetSchoolData(h.School).Name;
					}
					h.PlaceProduce = def.Produce;
					h.PlaceHighProduce = def.HighProduce;
					h.PlaceSecrets = def.Secrets;
					h.PlaceChildren = def.Children;
					placedisplayname = def.DisplayName;
				}
				MapStoryDef def1 = GetStoryDef(name);
				GException.G_Assert(def1 != null, name);
				h.DamageCache = def1.DamageCache;
				h.ItemCache = def1.ItemCache;
				h.ItemCache2 = def1.ItemCache2;
				h.ItemCache3 = def1.ItemCache3;
				h.ItemCache4 = def1.ItemCache4;
				h.ItemCache5 = def1.ItemCache5;

				List<string> lis = new List<string>();
				if (def1.Selections != null)
				{
					foreach (MapStoryDef.MapStorySelection ss in def1.Selections)
					{
						if (!string.IsNullOrEmpty(ss.DisplayCondition) && !(bool)LuaMgr.Instance.NpcDoLuaWithResult(npc, ss.DisplayCondition))
						{
							// Hidden choices are kept as null placeholders, so a chosen index
							// still matches its position in def1.Selections when DidStorySelect
							// uses it.
							lis.Add(null);
							continue;
						}
						string display = ss.Display;
						// Tips are appended only outside real mode.
						if (!string.IsNullOrEmpty(ss.Tip) && !World.Instance.IsRealMode)
						{
							display += string.Format("     <font color=#D06508>({0})</font>", ss.Tip);
						}
						lis.Add(display);
					}
				}
				LuaMgr.Instance.SetGlobal("story", null);

				Dictionary<string, string> dict = new Dictionary<string, string>();
				dict.Add("[SCHOOL]", schoolname);
				dict.Add("[PLACE]", placedisplayname);
				string fixedstory = GameDefine.GetFixedStory(npc, def1.Desc, other: dict);
                Wnd_StorySelect.Select(def1.DisplayName, fixedstory,
				(int index) =>
				{
					bool jump = false;
					string ret = DidStorySelect(name, npc, index, schoolname, placedisplayname, out jump, secret: secret, place: placename);
					if (CB != null)
					{
						CB(jump);
					}
					return ret;
				}
                , lis, h, npc);
			}
			catch (Exception e)
			{
				LuaMgr.Instance.SetGlobal("story", null);
				KLog.Err(e.ToString() + string.Format("\n{0} {1}", name, placename));
			}
		}

		public void TestAllStory(Npc npc, string placename)
		{
			foreach (KeyValuePair<string, MapStoryDef> kvp in m_mapStories)
			{
				TestStory(kvp.Key, npc, placename);
			}
		}

		/// <summary>
		/// Runs every visible choice in test mode, so both its OK and NO scripts execute, and logs
		/// each failure.
		/// </summary>
		public void TestStory(string name, Npc npc, string placename)
		{
			MapStoryDef def = GetStoryDef(name);
			KLog.Dbg("开始测试 {0}！", name);
			GException.G_Assert(def != null, name);
			string schoolname = "门派";
			string displayplacename = "此地";
			StoryLuaHelper h = new StoryLuaHelper();
			LuaMgr.Instance.SetGlobal("story", h);
			if (!string.IsNullOrEmpty(placename))
			{
				PlacesMgr.PlaceData data = PlacesMgr.Instance.GetPlaceData(placename);
				h.Place = placename;
				PlaceDef def1 = PlacesMgr.Instance.GetPlaceDef(placename);
				//门派地点
				if (data != null && data.School > 0)
				{
					h.School = data.School;
					schoolname = SchoolGlobleMgr.Instance.GetSchoolData(h.School).Name;
				}
				h.PlaceProduce = def1.Produce;
				h.PlaceHighProduce = def1.HighProduce;
				h.PlaceSecrets = def1.Secrets;
				h.PlaceChildren = def1.Children;
				displayplacename = def1.DisplayName;
			}
			h.DamageCache = def.DamageCache;
			h.ItemCache = def.ItemCache;
			if (def.Selections != null && def.Selections.Count > 0)
			{
				int i = 0;
				foreach (MapStoryDef.MapStorySelection ss in def.Selections)
				{
					i++;
					try
					{
						if (!string.IsNullOrEmpty(ss.DisplayCondition) && !(bool)LuaMgr.Instance.NpcDoLuaWithResult(npc, ss.DisplayCondition))
						{
							// A condition that throws is only logged, and that choice is still run
							// below.
							continue;
						}
					}
					catch (Exception e)
					{
						KLog.Err("{0} 选项{1}显示条件报错！\n" + e.ToString(), name, i);
					}
					bool jump;
					// i was incremented first, so i - 1 is the choice's index in Selections.
					DidStorySelect(name, npc, i - 1, schoolname, displayplacename, out jump, test: true);
				}
			}
			else
			{
				bool jump;
				// Stories without choices are run once at index 0, which DidStorySelect treats as
				// an automatic success.
				DidStorySelect(name, npc, 0, schoolname, displayplacename, out jump, test: true);
			}
			LuaMgr.Instance.SetGlobal("story", null);
			KLog.Dbg("{0}测试通过！", name);
		}

		private string DidStorySelect(string name, Npc npc, int index, string schoolname, string placename, out bool jump, bool test = false, SecretData secret = null, string place = null)
		{
			jump = false;
			// Records the current stage (0 condition, 1 OK result, 2 NO result) so the catch can
			// name it in the log.
			int mode = 0;
			try
			{
				if (npc != null)
				{
					npc.LuaHelper.test = test;
					npc.LuaHelper.secret = secret;
					npc.LuaHelper.place = place;
				}
				GameDefine.ClearTempDesc();
				GameDefine.AddFixedStoryTempDic("[SCHOOL]", schoolname);
				GameDefine.AddFixedStoryTempDic("[PLACE]", placename);
				MapStoryDef def = GetStoryDef(name);
				bool result = false;
				MapStoryDef.MapStorySelection ms = null;
				//选项成功条件
				mode = 0;
				if (def.Selections == null || def.Selections.Count == 0)
				{
					result = true;
				}
				else
				{
					ms = def.Selections[index];
					if (string.IsNullOrEmpty(ms.Condition))
					{
						result = true;
					}
					else
					{
						result = (bool)LuaMgr.Instance.NpcDoLuaWithResult(npc, ms.Condition);
					}

				}
				//成功结果
				mode = 1;
				// In test mode both result branches run, whatever the condition returned.
				if (result || test)
				{
					// A choice's own script takes precedence over the story-wide one.
					if (ms != null && !string.IsNullOrEmpty(ms.OKResult))
					{
						LuaMgr.Instance.NpcDoLua(npc, ms.OKResult);
					}
					else if (!string.IsNullOrEmpty(def.GlobleOKResult))
					{
						LuaMgr.Instance.NpcDoLua(npc, def.GlobleOKResult);
					}
				}
				//失败结果
				mode = 2;
				if (!result || test) //测试的时候还是都执行一遍
				{
					if (ms != null && !string.IsNullOrEmpty(ms.NOResult))
					{
						LuaMgr.Instance.NpcDoLua(npc, ms.NOResult);
					}
					else if (!string.IsNullOrEmpty(def.GlobleNOResult))
					{
						LuaMgr.Instance.NpcDoLua(npc, def.GlobleNOResult);
					}
				}
				// The returned text is whatever the Lua scripts added to TempDesc since it was
				// cleared at the start.
				string sReturn = GameDefine.TempDesc;
				GameDefine.ClearTempDesc();
				GameDefine.ClearFixedStoryTempDic();
				// Passes jump back to the caller and resets the per-call Lua helper flags, so the
				// next story starts clean.
				if (npc != null)
				{
					jump = npc.LuaHelper.jump;
					npc.LuaHelper.test = false;
					npc.LuaHelper.secret = null;
					npc.LuaHelper.place = null;
					npc.LuaHelper.jump = false;
				}
				return sReturn;
			}
			catch (Exception e)
			{
				string type = "成功条件";
				if (mode == 1)
				{
					type = "成功结果";
				}
				if (mode == 2)
				{
					type = "失败结果";
				}
				if (npc != null)
				{
					jump = npc.LuaHelper.jump;
					npc.LuaHelper.test = false;
					npc.LuaHelper.secret = null;
					npc.LuaHelper.place = null;
				}
				KLog.Err(string.Format("{0}执行 选项{1} 的 {2} 结果时报错\n" + e.ToString(), name, index, type));
				GameDefine.ClearTempDesc();
				GameDefine.ClearFixedStoryTempDic();
				// Null signals to the caller that the choice failed.
				return null;
			}
		}

		public override void Destroy ()
		{
			MapStoryMgr.Instance = null;
		}
	}
}
