/*
 * Loads spell, magic, gong and dan-formula definitions from XML files under Settings/Practice into
 * dictionaries keyed by name, then serves lookups of those definitions. A definition is merged
 * with its Parent, or with its type's _Base, the first time it is requested. Init loads magics,
 * gongs, dan formulas and spells in that order, then creates the skill tree. The class also picks
 * random gongs and spells, builds spell items whose effects scale with quality, and applies mood,
 * dissatisfaction and favour changes to NPCs when magic is cast or watched. Random spell items
 * draw property names from PropertyMgr.Instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using System.Xml.Serialization;

namespace ObnoVo
{
	public class PracticeMgr : IManagerModule
	{
		/// <summary>
		/// Assigned in Init and set back to null in Destroy.
		/// </summary>
		public static PracticeMgr Instance{ get; private set; }
		Dictionary<string, GongDef> m_mapGongDefs = new Dictionary<string, GongDef> ();
		Dictionary<string, MagicDef> m_mapMagicDefs = new Dictionary<string, MagicDef> ();
		public Dictionary<string, DanFormulaDef> DanFormulaDefs { get; private set; }

		public Dictionary<string, SpellDef> m_mapSpellDefs = new Dictionary<string, SpellDef>();
		/// <summary>
		/// The index is the spell level (0 to 2). RandomSpellItem indexes this list directly with
		/// its level argument.
		/// </summary>
		List<string> ItemSpellNames = new List<string> { "Item_Spell", "Item_SpellLv2", "Item_SpellLv3" };

		public NpcSkillTree SkillTree{ get; private set; }
		public override void Init ()
		{
			Instance = this;
			InitMagicDefs ();
			InitGongDefs ();
			InitDan ();
			InitSpellDefs ();
			SkillTree =new NpcSkillTree();
		}

		//加载术法定义
		void InitSpellDefs()
		{
			KLog.Log (KLogLevel.Log, "Load SpellDefs");
			m_mapSpellDefs.Clear ();
			// Every .xml file in the folder tree is read. Empty files are skipped. A file that
			// fails to parse is logged, and loading continues with the next file.
			string[] mags = Directory.GetFiles (GFileUtil.LocateFile("Settings/Practice/Spell"), "*.xml", SearchOption.AllDirectories);
			for (int i = 0; i < mags.Length; i++) {
				var note = GFileUtil.ReadTXT(mags[i].Replace("\\","/"));
				if (note.Length == 0) {
					continue;
				}
				try {
					XmlSerializer serializer = new XmlSerializer (typeof(SpellDefs));
					SpellDefs ss = (SpellDefs)serializer.Deserialize (new StringReader (note));
					foreach (var p in ss.Spells) {
						// A duplicate Name throws inside the try. The spells added before it stay
						// in the map; the rest of that file is skipped.
						m_mapSpellDefs.Add (p.Name, p);
					}
				} catch (Exception err) {
					KLog.Err (mags[i]+"\n"+err.ToString ());
				}
			}
			KLog.Log (KLogLevel.Log, "Load SpellDefs Count:" + m_mapSpellDefs.Count);
		}

		void InitMagicDefs()
		{
			KLog.Log (KLogLevel.Log, "Load MagicDefs");
			m_mapMagicDefs.Clear ();
			string[] mags = Directory.GetFiles (GFileUtil.LocateFile("Settings/Practice/Magic"), "*.xml", SearchOption.AllDirectories);
			for (int i = 0; i < mags.Length; i++) {
				// Backslashes become forward slashes before the path is handed to
				// GFileUtil.ReadTXT.
				var note = GFileUtil.ReadTXT (mags [i].Replace ("\\", "/"));
				if (note.Length == 0) {
					continue;
				}
				try {
					XmlSerializer serializer = new XmlSerializer (typeof(MagicDefs));
					MagicDefs ss = (MagicDefs)serializer.Deserialize (new StringReader (note));
					foreach (var p in ss.Magics) {
						m_mapMagicDefs.Add (p.Name, p);
					}
				} catch (Exception err) {
					KLog.Err (mags [i] + "\n" + err.ToString ());
				}
			}
			KLog.Log (KLogLevel.Log, "Load MagicDefs Count:" + m_mapMagicDefs.Count);
		}

		//加载功法定义
		void InitGongDefs()
		{
			KLog.Log (KLogLevel.Log, "Load GongDefs");
			m_mapGongDefs.Clear ();
			string[] mags = Directory.GetFiles (GFileUtil.LocateFile("Settings/Practice/Gong"), "*.xml", SearchOption.AllDirectories);
			for (int i = 0; i < mags.Length; i++) {
				var note = GFileUtil.ReadTXT(mags[i].Replace("\\","/"));
				if (note.Length == 0) {
					continue;
				}
				try {
					XmlSerializer serializer = new XmlSerializer (typeof(GongDefs));
					GongDefs ss = (GongDefs)serializer.Deserialize (new StringReader (note));
					foreach (var p in ss.Gongs) {
						m_mapGongDefs.Add (p.Name, p);
						// Each stage's Necks list is sorted by ascending Location once, at load.
						// Stages with no Necks are left alone.
						foreach (var stage in p.Stages) {
							if (stage.Necks== null) {
								continue;
							}
							stage.Necks.Sort ((n1,n2)=>n1.Location.CompareTo(n2.Location));
						}
					}
				} catch (Exception err) {
					KLog.Err (mags[i] + "\n" + err.ToString ());
				}
			}
			KLog.Log (KLogLevel.Log, "Load GongDefs Count:" + m_mapGongDefs.Count);
		}

		public string RandomUnLockGong()
		{
			// The enumerator is advanced max times to reach a random starting entry. With max = 2
			// and three gongs, the loop below checks the 2nd, 3rd and then the 1st gong.
			var itor=m_mapGongDefs.GetEnumerator ();
			int max = World.RandomRange (1, m_mapGongDefs.Count+1);
			for (int i = 0; i < max; i++) {
				itor.MoveNext ();
			}

			//最多遍历N次
			for (int i = 0; i < m_mapGongDefs.Count; i++) {
				var e=itor.Current;
				// Returns the first gong that is not in SchoolMgr.Instance.GongList. If every gong
				// is listed, the loop ends after Count checks and the method returns null.
				if (!SchoolMgr.Instance.GongList.Contains (e.Key)) {
					return e.Key;
				}
				// At the end of the map, a new enumerator is created and stepped once so that
				// Current points at the first entry again.
				if (!itor.MoveNext ()) {
					itor = m_mapGongDefs.GetEnumerator ();
					itor.MoveNext ();
				}
			}
			return null;
		}

		//为NPC解锁所有术法
		public void UnLockAllMagic(Npc npc)
		{
			foreach (var item in m_mapMagicDefs)
			{
				// Adds every magic by its key. The definitions are not resolved here.
				npc.PropertyMgr.Practice.AddMagic(item.Key);
			}
		}

		void InitDan()
		{
			// A new dictionary is assigned instead of clearing the old one. Any caller still
			// holding the previous dictionary keeps its old contents.
			DanFormulaDefs = new Dictionary<string, DanFormulaDef> ();

			KLog.Log (KLogLevel.Log, "Load DanFormulaDefs");
			string[] defs = Directory.GetFiles (GFileUtil.LocateFile("Settings/Practice/DanFormula"), "*.xml", SearchOption.AllDirectories);
			for (int i = 0; i < defs.Length; i++) {
				var note = GFileUtil.ReadTXT(defs[i].Replace("\\","/"));
				if (note.Length == 0) {
					continue;
				}
				try {
					XmlSerializer serializer = new XmlSerializer (typeof(DanFormulaDefs));
					// Here DanFormulaDefs is the XML root type. On the next lines the same
					// identifier refers to this class's dictionary property.
					DanFormulaDefs ss = (DanFormulaDefs)serializer.Deserialize (new StringReader (note));
					foreach (var p in ss.DanFormulas) {
						DanFormulaDefs.Add (p.Name, p);
					}
				} catch (Exception err) {
					KLog.Err (defs[i] + "\n" + err.ToString ());
				}
			}
			KLog.Log (KLogLevel.Log, "Load DanFormulaDefs Count:" + DanFormulaDefs.Count);
		}

		public List<string> GetAllGongName()
		{
			var result= new List<string>();
			// Returns a new list, so changes made by the caller do not touch the map.
			result.AddRange (m_mapGongDefs.Keys);
			return result;
		}

		public GongDef GetGongDef(string name)
		{
			// A missing name fails the assertion.
			GException.G_Assert (m_mapGongDefs.ContainsKey (name), name);
			var ret = m_mapGongDefs [name];
			// On first access the definition is merged with its parent. The parent is resolved
			// recursively first, so for a chain A→B→C, C is merged with _Base, then B with C, then
			// A with B.
			if (!ret._Init) {
				var parent = GongDef._Base;
				if (!string.IsNullOrEmpty (ret.Parent)) {
					parent = GetGongDef (ret.Parent);
				}
				ret = GameUlt.InheritClass (ret, parent);
				ret._Init = true;
			}
			return ret;
		}

		public string RandomSpellName()
		{
			// Uses the same random-start, wrap-around scan as RandomUnLockGong. It returns the
			// first spell with a non-empty Template, or null if no spell has one.
			var itor=m_mapSpellDefs.GetEnumerator ();
			int max = World.RandomRange (1, m_mapSpellDefs.Count+1);
			for (int i = 0; i < max; i++) {
				itor.MoveNext ();
			}

			//最多遍历N次
			for (int i = 0; i < m_mapSpellDefs.Count; i++) {
				var e=itor.Current;
				if (!string.IsNullOrEmpty(e.Value.Template)) {
					return e.Key;
				}
				if (!itor.MoveNext ()) {
					itor = m_mapSpellDefs.GetEnumerator ();
					itor.MoveNext ();
				}
			}
			return null;
		}

		// 创建指定名称的符咒，name为空则，随机
		public ItemThing RandomSpellItem(string otname,string name, float p, float fixp=-1, int level=-1, bool notemp = false, int rate = 0)
		{
			string iname = string.Empty;
			if (string.IsNullOrEmpty (otname)) {
				// An empty otname picks a random spell level. The Lv2 and Lv3 paper names map to
				// indexes 1 and 2, and any other name maps to index 0.
				iname = ItemSpellNames [World.RandomRange (0, ItemSpellNames.Count)];
			} else if (otname == "Item_SpellPaperLv2") {
				iname = ItemSpellNames [1];
			} else if (otname == "Item_SpellPaperLv3") {
				iname = ItemSpellNames [2];
			} else {
				iname = ItemSpellNames [0];
			}

			// 当指定等级时，使用指定等级符咒
			if (level >= 0) {
				// A level of 0 or more overrides the paper choice, so it must be 0, 1 or 2.
				iname= ItemSpellNames[level];
			}
			var iret=ItemRandomMachine.RandomItem (iname);
			if (string.IsNullOrEmpty(name)) {
				// For a random spell, quality is fixp if that is positive, otherwise a random
				// value from 0.1 to 0.7. fixp is then reset to -1 so it gets recomputed below. For
				// a named spell, quality is p and the caller's fixp is kept.
				iret.SetQuality (fixp > 0 ? fixp : World.RandomRange (0.1f, 0.7f));
				fixp = -1;
			} else {
				iret.SetQuality (p);
			}
            
		    if (fixp == -1)
		    {
		        // The multiplier comes from the rate. With rate 0 and iret.Rate 2, fixp = 0.5 + 2
		        // × 0.25 = 1.0.
		        fixp = 0.5f + (rate > 0 ? rate : iret.Rate) * 0.25f;
            }
            
			if (!string.IsNullOrEmpty(name)) { // 手写符咒
				var mdef= GetSpellDef(name);
				if (notemp) {
					// A forged spell keeps 60% of the multiplier, so 1.0 becomes 0.6. Its name and
					// description are also marked as forged.
					fixp *= 0.6f;
				}
				foreach (var e in mdef.Effects) {
					// Each effect's AddV and AddP are scaled by p × fixp. For example, AddV 10
					// with p 0.8 and fixp 0.75 adds 6.
					iret.AddEquiptData (e.Name, e.AddV * p * fixp, e.AddP * p * fixp);
				}
				iret.SetName ((notemp ? "伪造的" : string.Empty) + mdef.DisplayName);
				iret.SetDesc (mdef.Desc + (notemp ? "\n但似乎是伪造的，效果大打折扣。" : string.Empty));
				return iret;
			} else { // 随机符咒
				// Seeding with (int)p means the same integer p always gives the same number of
				// random properties, 1 or 2. Random.Next's upper bound is exclusive.
				var mrand = new System.Random((int)p);
				for (int i = mrand.Next (1, 3), j = 0; j < i; j++) {
					var m = PropertyMgr.Instance.RandomProperty ((int)p);
					float q = iret.GetQuality ();
					float qt = 1;
					// A piecewise curve maps quality to a factor: 0–0.5 becomes 0–0.2, 0.5–0.7
					// becomes 0.2–0.4, and 0.7–1 becomes 0.4–1. For example, q = 0.6 gives 0.3. A
					// quality above 1 keeps the factor at 1.
					if (q <= 0.5)
						qt = Mathf.Lerp (0f, 0.2f, q / 0.5f);
					else if (q <= 0.7) 
						qt =  Mathf.Lerp(0.2f,0.4f,(q-0.5f)/0.2f);
					else if (q <= 1f)
						qt = Mathf.Lerp(0.4f,1f,(q-0.7f)/0.3f);

					// Random properties add only to the percentage part, scaled by a random value
					// from 0.7 to 1.3 and by fixp.
					iret.AddEquiptData (m, 0, qt * World.RandomRange (0.7f, 1.3f) * fixp);
				}
				iret.SetDesc ("一张随意为之但充满想象力的符咒，不知道会有什么神奇的效果。");
			}
			return iret;
		}

		public SpellDef GetSpellDef(string name)
		{
			// Resolves parents lazily in the same way as GetGongDef.
			GException.G_Assert (m_mapSpellDefs.ContainsKey (name), name);
			var ret = m_mapSpellDefs [name];
			if (!ret._Init) {
				var parent = SpellDef._Base;
				if (!string.IsNullOrEmpty (ret.Parent)) {
					parent = GetSpellDef (ret.Parent);
				}
				ret = GameUlt.InheritClass (ret, parent);
				ret._Init = true;
			}
			return ret;
		}

		public Texture2D GetSpellSimple(string name)
		{
			var ret = GetSpellDef (name);
			// On first request, the Template texture is loaded from Resources and reduced to a
			// 32-size simple texture. The result is cached on the definition, so Template must
			// name a Texture2D resource.
			if (ret.Simple == null) {
                ret.Simple = CompareTexture.GetSimple(Resources.Load<Texture2D>(ret.Template), 32);
			}
			return ret.Simple;
		}

		public MagicDef GetMagicDef(string name)
		{
			GException.G_Assert (m_mapMagicDefs.ContainsKey (name), name);
			var ret = m_mapMagicDefs [name];
			// Resolves parents lazily in the same way as GetGongDef.
			if (!ret._Init) {
				var parent = MagicDef._Base;
				if (!string.IsNullOrEmpty (ret.Parent)) {
					parent = GetMagicDef (ret.Parent);
				}
				ret = GameUlt.InheritClass (ret, parent);
				ret._Init = true;
			}
			return ret;
		}

		public DanFormulaDef GetDanFormulaDef(string name)
		{
			GException.G_Assert (DanFormulaDefs.ContainsKey (name), null);
			var ret = DanFormulaDefs [name];
			// Resolves parents lazily in the same way as GetGongDef.
			if (!ret._Init) {
				var parent = DanFormulaDef._Base;
				if (!string.IsNullOrEmpty (ret.Parent)) {
					parent = GetDanFormulaDef (ret.Parent);
				}
				ret = GameUlt.InheritClass (ret, parent);
				ret._Init = true;
			}
			return ret;
		}	

		public void AddMagicMood(MagicDef magic, Npc target, Npc caster)
		{
			// Good magic gives the target its TargetMood, or NiceThing1 if none is set. Bad magic
			// adds 4 dissatisfaction and VeryBad adds 10. Any other kind changes no mood.
			if (magic.Kind == g_emMagicKind.Good) {
				string moodName = "NiceThing1";
				if (!string.IsNullOrEmpty (magic.TargetMood)) {
					moodName = magic.TargetMood;
				}
				target.AddMood (moodName, string.Empty);
			}
			if (magic.Kind == g_emMagicKind.Bad) {
				target.AddMood ("TerribleThing1", string.Empty);
				target.AddDissatisfaction (4);
			}
			if (magic.Kind == g_emMagicKind.VeryBad) {
				target.AddMood ("TerribleThing1", string.Empty);
				target.AddDissatisfaction (10);
			}

			// CastFavour, if set, decides the favour change toward the caster. Otherwise Good
			// gives "BeMagicBood" and every other kind gives "BeMagicBad".
			if (!string.IsNullOrEmpty (magic.CastFavour)) {
				target.PropertyMgr.RelationData.AddFavour(caster, magic.CastFavour);
			} else {
				if (magic.Kind == g_emMagicKind.Good) {
					target.PropertyMgr.RelationData.AddFavour (caster, "BeMagicBood");
				} else {
					target.PropertyMgr.RelationData.AddFavour (caster, "BeMagicBad");
				}
			}
		}

		public void AddMagicLookMood(string magicname, Npc npc, Npc looker, Npc caster)
		{
			// A caster watching its own magic gets no reaction.
			if (looker == caster) {
				return;
			}
			var magic = GetMagicDef (magicname);
			// When there is no target, the watcher gets NiceThing2_1 for Good magic and
			// TerribleThing6 for any other kind.
			if (npc == null) {
				if (magic.Kind == g_emMagicKind.Good) {
					looker.AddMood ("NiceThing2_1", string.Empty);
				} else {
					looker.AddMood ("TerribleThing6", string.Empty);
				}
				return;
			}
			// When the target is not of the Wisdom race, only non-Good magic upsets the watcher,
			// and no favour or dissatisfaction is applied.
			if (npc.Race.RaceType != g_emNpcRaceType.Wisdom) {
				if (magic.Kind != g_emMagicKind.Good) {
					looker.AddMood ("TerribleThing6");
				}
				return;
			}

			string relationName = null;
			// The watcher's strongest relation to the target picks the mood tier. Family,
			// Fancy/Lover and Friend set isFavour; every other level falls to the default tier.
			g_emRelationLevel level= looker.PropertyMgr.RelationData.GetMaxRelationLevel (npc, out relationName);
			string moodName = string.Empty;
			int dissatisfaction = 0;
			bool isFavour = false;
			switch (level) {
			case g_emRelationLevel.Family1:
			case g_emRelationLevel.Family2:
				isFavour = true;
				if (magic.Kind == g_emMagicKind.Good) {
					moodName = "NiceThing5";
				} else {
					moodName = "TerribleThing5";
					dissatisfaction = 4;
				}
				break;
			case g_emRelationLevel.Fancy:
			case g_emRelationLevel.Lover:
				isFavour = true;
				if (magic.Kind == g_emMagicKind.Good) {
					moodName = "NiceThing4";
				} else {
					moodName = "TerribleThing4";
					dissatisfaction = 5;
				}
				break;
			case g_emRelationLevel.Friend:
				isFavour = true;
				if (magic.Kind == g_emMagicKind.Good) {
					moodName = "NiceThing3";
				} else {
					moodName = "TerribleThing3";
					dissatisfaction = 3;
				}
				break;
			default:
				if (magic.Kind == g_emMagicKind.Good) {
					moodName = "NiceThing2";
				} else {
					moodName = "TerribleThing2";
					dissatisfaction = 1;
				}
				break;
			}
			// If a relation exists, the label becomes the relation's display name followed by the
			// target's name, for example a family title plus the name.
			string relationName2 = npc.GetName();
			if (!string.IsNullOrEmpty (relationName)) {
				var def = NpcMgr.Instance.GetRelationDef (relationName);
				relationName2 = def.GetRelationName (looker, npc) + relationName2;
			}
			// Dissatisfaction is applied only for Bad (the tier value) and VeryBad (double the
			// tier value). A Lover watching VeryBad magic gets 10. Other non-Good kinds get only
			// the mood.
			if (magic.Kind == g_emMagicKind.Bad && dissatisfaction > 0) {
				looker.AddDissatisfaction (dissatisfaction);
			}
			if (magic.Kind == g_emMagicKind.VeryBad && dissatisfaction > 0) {
				looker.AddDissatisfaction (dissatisfaction*2);
			}
			// Favour toward the caster changes only for Family, Fancy, Lover and Friend watchers,
			// and only when the caster is known.
			if (isFavour && caster != null) {
				string name = string.Empty;
				if (magic.Kind == g_emMagicKind.Good) {
					name = "MagicGood";
				} else {
					name = "MagicBad";
				}
				looker.PropertyMgr.RelationData.AddFavour (caster, name, relationName2);
			}
			looker.AddMood (moodName, relationName2);
		}

		public override void Destroy ()
		{
			Instance = null;
		}
	}
}
