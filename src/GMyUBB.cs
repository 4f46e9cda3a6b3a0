/*
 * Expands story templates made of bracketed tags into text about NPCs. ParseStory stores the main
 * NPC, an optional second NPC and an object text in fields, then runs the base parser, whose
 * registered handlers read those fields. Afterwards it clears them, and any handler that set
 * failed makes the whole call return null. Tags that pick a random NPC store it in pother for
 * later pronoun tags, and set/get share a per-call cache, so tag order inside one template
 * matters. Names and objects are wrapped in font tags whose color is a placeholder word.
 */
using UnityEngine;
using FairyGUI;
using System.Collections.Generic;
using FairyGUI.Utils;
using System;
using ObnoVo;
public class GMyUBB : UBBParserOld
{
	/// <summary>
	/// Context of the running ParseStory call; set at its start and cleared at its end.
	/// </summary>
	Npc me;
	Npc other;
	/// <summary>
	/// Set by obj_npc and obj_friend during a parse. phename, phe and phis use fixed fallback text
	/// unless one of those tags ran earlier in the same template.
	/// </summary>
	Npc pother;
	string extxt;
	/// <summary>
	/// Separate parser used by set. Calling ParseStory on this instance instead would reset me,
	/// other, the cache and failed in the middle of the outer parse.
	/// </summary>
	GMyUBB OtherHelp;
	/// <summary>
	/// Values stored by set and read by get, keyed by integer. Cleared at the start and end of each
	/// ParseStory, so get only sees values set earlier in the same call.
	/// </summary>
	Dictionary<int, string> cache = new Dictionary<int, string>();
	/// <summary>
	/// Shared instance. Its context lives in fields, so two overlapping calls on it would overwrite
	/// each other's NPCs and cache.
	/// </summary>
	public static GMyUBB inst = new GMyUBB();
	static Dictionary<string, int> yd;
	/// <summary>
	/// Every tag in this list goes to onTag_Lable, which switches on the tag name.
	/// </summary>
	List<string> NormalLable = new List<string>(){ "name", "it", "its", "hename", "he", "his", "phename", "phe", "phis",
		"set", "get",
		"obj",
		"other",
		"desc_action", "desc_time", "desc_place", "desc_weather", "desc_goodmood", "desc_badmood",
		"obj_weather", "obj_action", "obj_goodmood", "obj_badmood", "obj_relation", "obj_fabao", "obj_dan", "obj_food", "obj_friend", "obj_npc", "obj_place", "obj_nearthing", "obj_equip", "obj_gong", "obj_esoterica", "obj_neck","obj_damage", "obj_secret", "obj_unlockmapplace", "obj_lockmapplace", "obj_goodschool", "obj_badschool"
};
	public GMyUBB()
	{
		RegisterHandler("rand_lable", onTag_RandLable);
		RegisterHandler("rand_string", onTag_RandString);
		foreach(var s in NormalLable)
		{
			RegisterHandler(s, onTag_Lable);
		}
	}

	/// <summary>
	/// Logs each label expanded as a lone tag with the given context.
	/// </summary>
	public void Test(Npc _me, Npc _other = null, string obj = null)
	{
		foreach(var s in NormalLable)
		{
			Debug.Log(s + ":" + ParseStory("["+ s + "]", _me, _other, obj));
		}
	}

	public string ParseStory(string txt, Npc _me, Npc _other = null, string obj = null)
	{
		me = _me;
		other = _other;
		extxt = obj;
		pother = null;
		
		// failed is cleared before parsing so an earlier failure on a reused instance cannot leak
		// in, and cleared again after being read.
		failed = false;
		cache.Clear();
		string s = Parse(txt);
		if(failed)
		{
			s = null;
			failed = false;
		}
		cache.Clear();
		me = null;
		other = null;
		pother = null;
		extxt = null;
		return s;
	}
	/// <summary>
	/// "[rand_string=a,b,c]" returns a, b or c with equal chance. Integer UnityEngine.Random.Range
	/// excludes the upper bound, so the index stays in range. Closing tags produce nothing.
	/// </summary>
	protected string onTag_RandString(string tagName, bool end, string attr)
	{
		if(!end)
		{
			string[] list = attr.Split(new char[]{','});
			if(list.Length == 0)
			{
				failed = true;
				return null;
			}
			return list[UnityEngine.Random.Range(0, list.Length)];
		}
		return null;
	}
	/// <summary>
	/// Picks like rand_string, but returns the choice wrapped in square brackets:
	/// "[rand_lable=name,he]" yields "[name]" or "[he]".
	/// </summary>
	protected string onTag_RandLable(string tagName, bool end, string attr)
	{
		if(!end)
		{
			string[] list = attr.Split(new char[]{','});
			if(list.Length == 0)
			{
				failed = true;
				return null;
			}
			return "[" + list[UnityEngine.Random.Range(0, list.Length)] + "]";
		}
		return null;
	}
	protected string onTag_Lable(string tagName, bool end, string attr)
	{
		// Once a tag has failed, later tags return at once because the result will be discarded
		// anyway.
		if (failed)
			return null;
		if(!end)
		{
			try
			{
				switch(tagName)
				{
				// "[set=4,obj_fabao]" expands "[obj_fabao]" with the helper parser and the same
				// context, stores the text under key 4 and emits nothing. An empty result fails
				// the parse, and an existing key is overwritten. An NPC chosen inside the helper
				// does not become this parser's pother.
				case "set":
				{
					if(string.IsNullOrEmpty(attr))
					{
						failed = true;
						return null;
					}
					string[] list = attr.Split(',');
					if(list.Length < 2)
					{
						failed = true;
						return null;
					}
					int key = int.Parse(list[0]);
					if(OtherHelp == null)
						OtherHelp = new GMyUBB();
					string value = OtherHelp.ParseStory("["+ list[1] + "]", me, other, extxt);
					if(string.IsNullOrEmpty(value))
					{
						failed = true;
						return null;
					}
					if(cache.ContainsKey(key))
					{
						cache[key] = value;
					}
					else
						cache.Add(key, value);
					return null;
				}
				// Emits the value stored under the key. A key not set earlier in this call fails
				// the parse.
				case "get":
				{//获取 get=4
					if(string.IsNullOrEmpty(attr))
					{
						failed = true;
						return null;
					}
					int key = int.Parse(attr);
					string value = null;
					if(cache.TryGetValue(key, out value))
					{
						return "<font color=OBJCOLOR>" + value + "</font>";
					}
					failed = true;
					return null;
				}
				// attr 1 gives the prefix name, and 2 the suffix name if it has at least two
				// characters. Anything else, including no attr, gives the full name, so "[name=2]"
				// with a one-character suffix still prints the full name.
				case "name":
				{//弟子名字
					int key = 0;
					if(!string.IsNullOrEmpty(attr))
					{
						key = int.Parse(attr);
					}
					string value = string.Empty;
					if(key == 1)
					{
						value = me.PropertyMgr.PrefixName;
					}
					else if (key == 2 && me.PropertyMgr.SuffixName.Length >= 2)
						value = me.PropertyMgr.SuffixName;
					else
						value = me.GetName();
					return "<font color=MYCOLOR>" + value + "</font>";
				}
				case "its":
				{//他的/她的
					return me.Sex == g_emNpcSex.Female?"她的":"他的";
				}
				case "it":
				{//他/她
					return me.Sex == g_emNpcSex.Female?"她":"他";
				}
				// Same name rules as name, applied to other. With no other NPC a fixed literal
				// name is used, so this tag never fails for lack of one.
				case "hename":
				{//npc名字
					Npc n = other;
					string value = string.Empty;
					if(n != null)
					{
						int key = 0;
						if(!string.IsNullOrEmpty(attr))
						{
							key = int.Parse(attr);
						}
						if(key == 1)
						{
							value = n.PropertyMgr.PrefixName;
						}
						else if (key == 2 && n.PropertyMgr.SuffixName.Length >= 2)
							value = n.PropertyMgr.SuffixName;
						else
							value = n.GetName();
					}
					else
					{//无来源npc
						value = "神秘人";
					}
					return "<font color=HECOLOR>" + value + "</font>";
				}
				case "his":
				{//他的/她的
					Npc n = other;
					if(n != null)
						return n.Sex == g_emNpcSex.Female?"她的":"他的";
					else
						return "它的";//无来源npc
				}
				case "he":
				{//他/她
					Npc n = other;
					if(n != null)
						return n.Sex == g_emNpcSex.Female?"她":"他";
					else
						return "它";//无来源npc
				}
				// Same as hename but for pother, so it depends on an earlier obj_npc or obj_friend
				// tag.
				case "phename":
				{//他npc名字
					Npc n = pother;
					string value = string.Empty;
					if(n != null)
					{
						int key = 0;
						if(!string.IsNullOrEmpty(attr))
						{
							key = int.Parse(attr);
						}
						if(key == 1)
						{
							value = n.PropertyMgr.PrefixName;
						}
						else if (key == 2 && n.PropertyMgr.SuffixName.Length >= 2)
							value = n.PropertyMgr.SuffixName;
						else
							value = n.GetName();
					}
					else
					{//无来源npc
						value = "神秘人";
					}
					return "<font color=HECOLOR>" + value + "</font>";
				}
				case "phis":
				{//他的/她的
					Npc n = pother;
					if(n != null)
						return n.Sex == g_emNpcSex.Female?"她的":"他的";
					else
						return "它的";//无来源npc
				}
				case "phe":
				{//他/她
					Npc n = pother;
					if(n != null)
						return n.Sex == g_emNpcSex.Female?"她":"他";
					else
						return "它";//无来源npc
				}
				// A null extxt concatenates as empty text inside the font tag.
				case "obj":
				{
					return "<font color=OBJCOLOR>" + extxt + "</font>";
				}
				case "desc_time":
				{// 时间
					return NpcStoryDefine.GetTimeDesc();
				}
				// Fails when no terrain is found under me. A terrain without StoryDesc prints its
				// terrain name; otherwise RandomDesc picks one comma-separated StoryDesc entry.
				case "desc_place":
				{
					TerrainDef def = me.map.Terrain.GetTerrain(me.Key);
					if(def == null)
					{
						failed = true;
						return null;
					}
					if(string.IsNullOrEmpty(def.StoryDesc))
					{
						return me.map.Terrain.GetTerrainName(me.Key);
					}
					return RandomDesc(def.StoryDesc, def.DisplayName);
				}
				// No active weather, or a null entry, falls back to the SunnyDay weather
				// definition instead of failing.
				case "desc_weather":
				{
					List<WeatherMapData.WeatherData> datas = me.world.Weather.Weathers;
					string value = string.Empty;
					if(datas.Count == 0)
					{
						WeatherDef def_default = GameEventMgr.Instance.GeWeatherDef(g_emWeatherID.SunnyDay.ToString());
						return RandomDesc(def_default.StoryDesc, def_default.DisplayName);
					}
					WeatherMapData.WeatherData data = datas[UnityEngine.Random.Range(0, datas.Count)];
					if(data == null)
					{
						WeatherDef def_default = GameEventMgr.Instance.GeWeatherDef(g_emWeatherID.SunnyDay.ToString());
						return RandomDesc(def_default.StoryDesc, def_default.DisplayName);
					}
					WeatherDef def = GameEventMgr.Instance.GeWeatherDef(data.Name);
					return RandomDesc(def.StoryDesc, def.DisplayName);
				}
				// Picks a random mood of the given category from me. A null result fails the
				// parse.
				case "desc_badmood":
				{//不好的情绪
					NpcMoodDef def = me.PropertyMgr.MoodData.GetRandomMood((int)g_emNpcMoodTypuNew.NMT_AllNegative);
					if(def != null)
					{
						return RandomDesc(def.StoryDesc, def.DisplayName);
					}
					failed = true;
					return null;
				}
				case "desc_goodmood":
				{//好的情绪
					NpcMoodDef def = me.PropertyMgr.MoodData.GetRandomMood((int)g_emNpcMoodTypuNew.NMT_AllPositive);
					if(def != null)
					{
						return RandomDesc(def.StoryDesc, def.DisplayName);
					}
					failed = true;
					return null;
				}
				// When there is no weather data, the preset literal is used instead of a
				// definition's display name.
				case "obj_weather":
				{
					List<WeatherMapData.WeatherData> datas = me.world.Weather.Weathers;
					string value = "晴天";
					if(datas.Count == 0)
					{
						value = "<font color=OBJCOLOR>" + value + "</font>";
						return value;
					}
					WeatherMapData.WeatherData data = datas[UnityEngine.Random.Range(0, datas.Count)];
					if(data == null)
					{
						value = "<font color=OBJCOLOR>" + value + "</font>";
						return value;
					}
					WeatherDef def = GameEventMgr.Instance.GeWeatherDef(data.Name);
					return "<font color=OBJCOLOR>" + def.DisplayName + "</font>";
				}
				case "obj_goodmood":
				{//好的情绪
					NpcMoodDef def = me.PropertyMgr.MoodData.GetRandomMood((int)g_emNpcMoodTypuNew.NMT_AllPositive);
					if(def != null)
					{
						return "<font color=OBJCOLOR>" + def.DisplayName + "</font>";
					}
					failed = true;
					return null;
				}
				case "obj_badmood":
				{//不好的情绪
					NpcMoodDef def = me.PropertyMgr.MoodData.GetRandomMood((int)g_emNpcMoodTypuNew.NMT_AllNegative);
					if(def != null)
					{
						return "<font color=OBJCOLOR>" + def.DisplayName + "</font>";
					}
					failed = true;
					return null;
				}
				case "obj_relation":
				{//[color=OBJCOLOR]某重要关系[/color]
					string value = me.PropertyMgr.RelationData.GetRandomRelationName();
					if(string.IsNullOrEmpty(value))
					{
						failed = true;
						return null;
					}
					return "<font color=OBJCOLOR>" + value + "</font>";
				}
				// Picks a random item on me's map with the given tag; a null result means none and
				// fails the parse.
				case "obj_fabao":
				{//[color=OBJCOLOR]某法宝[/color]
					ItemThing t = me.map.Things.RandomItemFromTag("_FaBao");
					if(t == null)
					{
						failed = true;
						return null;
					}
					return "<font color=OBJCOLOR>" + t.GetName() + "</font>";
				}
				case "obj_dan":
				{//[color=OBJCOLOR]某丹药[/color]
					ItemThing t = me.map.Things.RandomItemFromTag("_LableDan");
					if(t == null)
					{
						failed = true;
						return null;
					}
					return "<font color=OBJCOLOR>" + t.GetName() + "</font>";
				}
				case "obj_food":
				{//[color=OBJCOLOR]某食物[/color]
					ItemThing t = me.map.Things.RandomItemFromTag("Food");
					if(t == null)
					{
						failed = true;
						return null;
					}
					return "<font color=OBJCOLOR>" + t.GetName() + "</font>";
				}
				// Without terrain a fixed literal is returned without a font tag.
				case "obj_place":
				{
						TerrainDef def = me.map.Terrain.GetTerrain(me.Key);
						if(def == null)
						{
							return "空地";
						}
						return "<font color=OBJCOLOR>" + me.map.Terrain.GetTerrainName(me.Key) + "</font>";
				}
				// attr 0 or none accepts any NPC, 1 the opposite sex and 2 the same sex. Other
				// values match nobody, so the tag fails. me and non-Wisdom races are always
				// excluded, and the pick becomes pother.
				case "obj_npc":
				{//[color=OBJCOLOR]某弟子[/color]
					int key = 0;
					if(!string.IsNullOrEmpty(attr))
					{
						key = int.Parse(attr);
					}
					Npc n = me.map.Things.RandomNpc((Npc n1)=>{
						if(n1 == me)
							return false;
						if(n1.Race.RaceType != g_emNpcRaceType.Wisdom)
							return false;
						if(key == 0)
							return true;
						if(key == 1)
							return n1.Sex != me.Sex;
						if(key == 2)
							return n1.Sex == me.Sex;
						return false;
					});
					if(n == null)
					{
						failed = true;
						return null;
					}
					pother = n;
					return "<font color=OBJCOLOR>" + n.GetName() + "</font>";
				}
				// Same filter as obj_npc, restricted to player things, and the pick likewise
				// becomes pother.
				case "obj_friend":
				{//[color=OBJCOLOR]某玩家门下的某弟子[/color]
					int key = 0;
					if(!string.IsNullOrEmpty(attr))
					{
						key = int.Parse(attr);
					}
					Npc n = me.map.Things.RandomNpc((Npc n1)=>{
						if(n1 == me)
							return false;
						if(n1.Race.RaceType != g_emNpcRaceType.Wisdom)
							return false;
						if(!n1.IsPlayerThing)
							return false;
						if(key == 0)
							return true;
						if(key == 1)
							return n1.Sex != me.Sex;
						if(key == 2)
							return n1.Sex == me.Sex;
						return false;
					});
					if(n == null)
					{
						failed = true;
						return null;
					}
					pother = n;
					return "<font color=OBJCOLOR>" + n.GetName() + "</font>";
				}
				case "obj_equip":
				{//[color=OBJCOLOR]某佩戴中的装备[/color]
					ItemThing t = me.Equip.GetRandomEqupt();
					if(t == null)
					{
						failed = true;
						return null;
					}
					return "<font color=OBJCOLOR>" + t.GetName() + "</font>";
				}
				// The main practice's display name is wrapped in title brackets. A missing Gong
				// fails.
				case "obj_gong":
				{//[color=OBJCOLOR]某主修[/color]
					if(me.PropertyMgr.Practice.Gong == null)
					{
						failed = true;
						return null;
					}
					return "<font color=OBJCOLOR>《" + me.PropertyMgr.Practice.Gong.DisplayName + "》</font>";
				}
				case "obj_esoterica":
				{//[color=OBJCOLOR]某秘术[/color]
					string name = me.PropertyMgr.Practice.GetRandomLearnedEsoterica();
					if(string.IsNullOrEmpty(name))
					{
						failed = true;
						return null;
					}
					EsotericaData ed = EsotericaMgr.Instance.GetEsoterica(name);
					return "<font color=OBJCOLOR>《" + ed.DisplayName + "》</font>";
				}
				case "obj_neck":
				{//[color=OBJCOLOR]某当前修为情况[/color]
					GongStageNeck neck = me.PropertyMgr.Practice.CurNeck;
					if(neck != null)
					{
						return "<font color=OBJCOLOR>" + neck.DisplayName + "</font>";
					}
					failed = true;
					return null;
				}
				// Prints the damaged body part's name joined to the damage name.
				case "obj_damage":
				{//[color=OBJCOLOR]某伤口[/color]
					NpcBodyData.NpcDamage damage = me.PropertyMgr.BodyData.GetRandomDamage();
					if(damage != null)
					{
						return "<font color=OBJCOLOR>" + damage.Part.def.DisplayName + "上的" +damage.def.DisplayName + "</font>";
					}
					failed = true;
					return null;
				}
				case "obj_secret":
				{//[color=OBJCOLOR]某秘闻[/color]
					SecretDef def = MapStoryMgr.Instance.GetRandomSecretExist();
					if(def != null)
					{
						return "<font color=OBJCOLOR>" + def.Name + "</font>";
					}
					failed = true;
					return null;
				}
				case "obj_unlockmapplace":
				{//[color=OBJCOLOR]某已解锁场景[/color]
					string placename = PlacesMgr.Instance.RandomPlaceUnOrLock((int)g_emUnlockPlaceType.UnLock);
					if(string.IsNullOrEmpty(placename))
					{
						failed = true;
						return null;
					}
					PlaceDef def = PlacesMgr.Instance.GetPlaceDef(placename);
					return "<font color=OBJCOLOR>" + def.DisplayName + "</font>";
				}
				case "obj_lockmapplace":
				{//[color=OBJCOLOR]某未解锁场景[/color]
					string placename = PlacesMgr.Instance.RandomPlaceUnOrLock((int)g_emUnlockPlaceType.Lock);
					if(string.IsNullOrEmpty(placename))
					{
						failed = true;
						return null;
					}
					PlaceDef def = PlacesMgr.Instance.GetPlaceDef(placename);
					return "<font color=OBJCOLOR>" + def.DisplayName + "</font>";
				}
				// School IDs of zero or below mean no match and fail the parse.
				case "obj_goodschool":
				{//[color=OBJCOLOR]某关系好的宗门[/color]
					int sid = SchoolMgr.Instance.RandomSchoolRelationExist((int)g_emNpcRelationType.Positive);
					if(sid <= 0)
					{
						failed = true;
						return null;
					}
					return "<font color=OBJCOLOR>" + SchoolGlobleMgr.Instance.GetSchoolData(sid).Name + "</font>";
				}
				case "obj_badschool":
				{//[color=OBJCOLOR]某关系坏的宗门[/color]
					int sid = SchoolMgr.Instance.RandomSchoolRelationExist((int)g_emNpcRelationType.Negative);
					if(sid <= 0)
					{
						failed = true;
						return null;
					}
					return "<font color=OBJCOLOR>" + SchoolGlobleMgr.Instance.GetSchoolData(sid).Name + "</font>";
				}
				// Looks up story text for the attr key in NpcStoryDefine. An empty result fails.
				case "other":
				{//弟子切入故事合成[other=14]
					string desc = NpcStoryDefine.GetNpcStoryOther(attr);
					if(string.IsNullOrEmpty(desc))
					{
						failed = true;
						return null;
					}
					return "<font color=OBJCOLOR>" + desc + "</font>";
				}
				// Collects things at the grid nodes that DoAroundKey visits around me's key with
				// argument 6, skipping CMD, Npc and Space things. The callback returns true for
				// every node. One collected thing is named at random.
				case "obj_nearthing":
				{//[color=OBJCOLOR]某身边不动东西[/color]
					List<Thing> list = new List<Thing>();
					GridMgr.Inst.DoAroundKey(me.Key, 6, (int index, int node)=>{
						List<Thing> ts = me.map.Things.GetThingsAtGrid(node);
						if(ts != null)
						{
							foreach(Thing t in ts)
							{
								if(t.ThingType == g_emThingType.CMD || t.ThingType == g_emThingType.Npc || t.ThingType == g_emThingType.Space)
									continue;
								list.Add(t);
							}
						}
						return true;
					});
					if(list.Count == 0)
					{
						failed = true;
						return null;
					}
					return "<font color=OBJCOLOR>" + list[UnityEngine.Random.Range(0, list.Count)].GetName() + "</font>";
				}
				// Uses the key of the current toil of me's current job. No job, no toil or no
				// description fails the parse.
				case "desc_action":
				{//某一动作
					JobBase job = me.JobEngine.CurJob;
					if(job != null && job.GetCurToil() != null)
					{
						string desc = NpcStoryDefine.GetDescAction(job.GetCurToil().GetToilKey());
						if(!string.IsNullOrEmpty(desc))
						{
							return desc;
						}
					}
					failed = true;
					return null;
				}
				case "obj_action":
				{//某一动作
					JobBase job = me.JobEngine.CurJob;
					if(job != null && job.GetCurToil() != null)
					{
						string desc = NpcStoryDefine.GetObjAction(job.GetCurToil().GetToilKey());
						if(!string.IsNullOrEmpty(desc))
						{
							return "<font color=OBJCOLOR>" + desc + "</font>";
						}
					}
					failed = true;
					return null;
				}
				// A tag registered to this handler but lacking a case asserts and fails.
				default :
				{
					GException.G_Assert(false, tagName);
					failed = true;
					return null;
				}
				}
			}
			catch(Exception e)
			{
				// Any exception, such as int.Parse on a non-numeric attr or a missing NPC context,
				// is logged and becomes a failure, so ParseStory returns null instead of throwing.
				KLog.Err(e.ToString());
				failed = true;
				return null;
			}
		}
		return null;
	}

	/// <summary>
	/// An empty txt returns defult. Otherwise one comma-separated entry is picked at random, so
	/// "a,b,c" yields a, b or c.
	/// </summary>
	string RandomDesc(string txt, string defult = null)
	{
		if(string.IsNullOrEmpty(txt))
			return defult;
		string[] txts = txt.Split(new char[]{','});
		return txts[UnityEngine.Random.Range(0, txts.Length)];
	}
}
