/*
 * Defines XML-loaded property definitions and computes NPC property values from them.
 * PropertyDataBase turns a level into a weighted bonus, either linearly or from a comma-separated
 * list. PropertyDef holds a base value, lists of modifiers and bounds, where int.MinValue or
 * float.MinValue marks a field as unset so that parent or _Base inheritance can fill it.
 * PropertyMgr loads every definition at Init and resolves inheritance lazily in GetDef.
 * GetProperty combines an NPC's five base stats, body functions, skills, other properties, mood,
 * practice stage and luck into one clamped value; other methods build display and debug strings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using System.Xml.Serialization;

namespace ObnoVo
{
	#region
	//属性增益基类
	public class PropertyDataBase
	{
		//升级基础值
		[XmlAttribute]public float Base;
		//升级增幅
		[XmlAttribute]public float Addion;
		//权重
		[XmlAttribute]public float Weight=1f;
		//升级表达式 用'，'隔开
		[XmlText]public string ValueTxt;
		//缓存的升级数组
		[XmlIgnore]float[] Values;

		// 获取等级的加成值
		public float GetValue(int level)
		{
			// Without a list, the value is linear: Base 1, Addion 0.1, Weight 2 and level 3 give
			// (1 + 0.3) × 2 = 2.6.
			if (string.IsNullOrEmpty (ValueTxt)) {
				return (Base + level * Addion)*Weight;
			}
			//独立的升级值
			if (Values == null) {
				// The list is parsed once and then cached. An entry that is not a number throws.
				string[] ts = ValueTxt.Split (',');
				Values = new float[ts.Length];
				for (int i = 0; i < ts.Length; i++) {
					Values [i] = float.Parse (ts [i]);
				}
			}
			// Levels past the end of the list use the last entry. With "0.5,0.8,1", level 5
			// returns 1 × Weight.
			if (level >= Values.Length) {
				return Values [Values.Length - 1]*Weight;
			} else {
				return Values [level]*Weight;	
			}
		}
	}

	//技能增益
	public class PropertySkillData:PropertyDataBase
	{
		[XmlAttribute]public g_emNpcSkillType Name;
	}

	//五维增益
	public class PropertyFiveBaseData:PropertyDataBase
	{
		[XmlAttribute]public g_emNpcBasePropertyType Name;
	}

	//功能值增益
	public class PropertyFunctionData:PropertyDataBase
	{
		[XmlAttribute]public g_emNpcBasePropertyType Name;
	}

	//属性增益
	public class PropertyPropertyData:PropertyDataBase
	{
		[XmlAttribute]public string Name;
	}
	#endregion
	/// <summary>
	/// Fields left at int.MinValue or float.MinValue count as unset until inheritance from Parent
	/// or _Base fills them.
	/// </summary>
	public class PropertyDef
	{
		[XmlIgnore]public bool _Init;
		[XmlAttribute]public string Parent;
		[XmlAttribute]public string Name;
		public string DisplayName;
		public string DisplayValue;
		public string Desc;

		public float BaseValue;
		public string BaseValueS;
		[XmlArrayItemAttribute("li")]
		public List<PropertySkillData> Skills;
		[XmlArrayItemAttribute("li")]
		public List<PropertyFiveBaseData> FiveBase;
		[XmlArrayItemAttribute("li")]
		public List<PropertyFunctionData> Functions;
		[XmlArrayItemAttribute("li")]
		public List<PropertyPropertyData> Properties;
		[XmlArrayItemAttribute("li")]
		public List<PropertyPropertyData> ParallelProperties;
		public PropertyDataBase MoodWeight;
		public PropertyDataBase PracticeStage;
		//-2147483648 = null
		public int ShowInUI=int.MinValue;
		public int GenerateRandom=int.MinValue;
		/// <summary>
		/// Added after the base value has been multiplied by all modifiers, before basep and basev
		/// are applied.
		/// </summary>
		public float AddValue=float.MinValue;
		public float LuckWeight=float.MinValue;
		public float MinValue=float.MinValue;
		public float MaxValue=float.MinValue;
		//永久默认属性定义
		public static PropertyDef _Base=new PropertyDef(){GenerateRandom=0,
			DisplayValue="{0}",
			ShowInUI=0,AddValue=0, LuckWeight=0, MinValue=-100000,MaxValue=100000,_Init=true};
	}
    // 属性定义集列表
	[XmlRoot("Properties")]
	public class PropertyDefs
	{
		/// <summary>
		/// Matches XML shaped as Properties &gt; List &gt; Property.
		/// </summary>
		[XmlArray("List"),XmlArrayItem("Property")]
		public List<PropertyDef> Defs;
	}

	public class PropertyMgr : IManagerModule
	{
		public static PropertyMgr Instance{ get; private set; }
		public Dictionary<string, PropertyDef> m_mapProperties = new Dictionary<string, PropertyDef>();

		//可用于随机生成符咒的属性值列表
		List<string> lisRandomlist = new List<string>();
		public override void Init ()
		{
			Instance = this;
			m_mapProperties.Clear ();
			// Each .xml file under Settings/Property is deserialized. A parse error, or a
			// duplicate Name thrown by Add, logs the file and skips the rest of that file.
			string[] defs = Directory.GetFiles (GFileUtil.LocateFile("Settings/Property"), "*.xml", SearchOption.AllDirectories);
			for (int i = 0; i < defs.Length; i++) {
				var note = GFileUtil.ReadTXT(defs[i].Replace("\\","/"));
				if (note.Length == 0) {
					continue;
				}
				try {
					XmlSerializer serializer = new XmlSerializer (typeof(PropertyDefs));
					PropertyDefs ss = (PropertyDefs)serializer.Deserialize (new StringReader (note));
					foreach (var p in ss.Defs) {
						m_mapProperties.Add (p.Name,p);
						// GenerateRandom is read before inheritance, so only a positive value
						// written in the XML itself puts the property into the random list.
						if (p.GenerateRandom > 0) {
							lisRandomlist.Add (p.Name);
						}
					}
				} catch (Exception err) {
					KLog.Err (defs[i]+"\n"+err.Message+"\n"+err.InnerException);
				}
			}
			KLog.Log (KLogLevel.Log, "Load Properties Count:" + m_mapProperties.Count);
		}

		public PropertyDef GetDef(string name)
		{
			GException.G_Assert (m_mapProperties.ContainsKey (name), name);
			var ret = m_mapProperties [name];
			// Parents are resolved recursively on first access, in the same way as in PracticeMgr.
			if (!ret._Init) {
				var parent = PropertyDef._Base;
				if (!string.IsNullOrEmpty (ret.Parent)) {
					parent = GetDef (ret.Parent);
				}
				ret = GameUlt.InheritClass (ret, parent);
				ret._Init = true;
			}
			return ret;
		}

		//影响属性的状态
		public string GetPropertyEffectDesc(string name, Npc npc, bool notitile = false)
		{
			string desc = string.Empty;
			PropertyDef def = GetDef (name);
			if (def.Functions != null) {
				for (int i = 0; i < def.Functions.Count; i++) {
					// The header is added once, before the first function, unless notitile is set.
					// Functions at 0.99 or below are listed in red with a minus sign.
					if (!notitile && desc == string.Empty) {
						desc = "\n[color=#9e6404]受以下状态影响:[/color]";
					}
					var fun = def.Functions [i];
					var v = npc.PropertyMgr.GetBodyFunction (fun.Name);
					if (v <= 0.99f) {
						//显示成红色
						desc+=string.Format("\n <font color='#FF0000'>-{0}</font>",GameDefine.GetBasePropertyName(fun.Name));
					} else {
						//黑色
						desc+=string.Format("\n {0}",GameDefine.GetBasePropertyName(fun.Name));
					}
				}
			}

			// 情绪影响
			if (def.MoodWeight != null) {
				PropertyDataBase moodw = def.MoodWeight;
				// The weight is shown as a percentage, so 0.5 displays as "50%".
				desc +=string.Format("\n情绪影响:\n {0:N0}%",moodw.Weight*100f);
			}

			// 境界影响
			if(def.PracticeStage!=null){
				PropertyDataBase practiceStage = def.PracticeStage;
				desc += string.Format ("\n境界影响:\n {0:N0}%", practiceStage.Weight * 100f);
			}
			return desc;
		}

		/// <summary>
		/// Gets the property addtion desc.把加成属性列出来
		/// </summary>
		/// <param name="name">Name.</param>
		/// <param name="npc">Npc.</param>
		/// <param name="addv">Addition Addtion数字</param>
		/// <param name="addp">Addition Addtion百分比</param>
		/// <param name="baddv">Base Addition数字</param>
		/// <param name="baddp">Base Addition百分比</param>
		public string GetPropertyAddtionDesc(string name, Npc npc,float addv=0, float addp=0,float baddv=0, float baddp=0)
		{
			var def = GetDef (name);

			// 属性基础自定义
			if (addp != 0 && name.EndsWith ("AddP")) {
				return string.Format ("{2}{1}  {0}",
					string.IsNullOrEmpty (def.DisplayName) ? def.Name : def.DisplayName,
					string.Format (def.DisplayValue, addp),
					addp >= 0 ? "+" : string.Empty
				);
			}

			// Otherwise, any percentage or base modifier is turned into the absolute change in the
			// final value. For example, with base 10, addv 2 and addp 0.1 and no existing data,
			// the change is (10 + 2) × 1.1 − 10 = 3.2. With existing data, the change is the new
			// combined value minus the old one.
			if (addp != 0 || baddv != 0 || baddp != 0) { // 计算百分比时候使用// 基础属性乘以（基础属性增幅+1）
				float basev = 0;
				if (!string.IsNullOrEmpty (def.BaseValueS)) {
					basev = npc.PropertyMgr.GetBaseProperty (def.BaseValueS); //获取基础属性
				} else {
					basev = def.BaseValue;
				}
				var oldd=npc.PropertyMgr.GetGetPropertyData (name);
				if (oldd == null) {
					addv = ((basev + baddv) * (1 + baddp) + addv) * (1 + addp) - basev;
				} else { //移除旧的
					float oldv = ((basev + oldd.basev) * (1 + oldd.basep) + oldd.addv) * (1 + oldd.addp);
					addv = ((basev + baddv + oldd.basev) * (1 + baddp + oldd.basep) + oldd.addv + addv) * (1 + oldd.addp + addp) - oldv;
				}
			}

			// DisplayValue is the format string for the number. Values of zero or more get a "+"
			// prefix.
			return string.Format ("{2}{1}  {0}", 
				string.IsNullOrEmpty (def.DisplayName) ? def.Name : def.DisplayName, 
				string.Format (def.DisplayValue, addv), 
				addv >= 0 ? "+" : string.Empty
			);
		}

		/// <summary>
		/// 返回最终属性值：
		/// ((基础值 * 各项影响系数 + AddValue) * (1 + basep) + basev) * (1 + addp) + addv，限制在MinValue与MaxValue之间
		/// </summary>
		/// <returns>The property.</returns>
		/// <param name="name">Name.</param>
		/// <param name="npc">Npc.</param>
		/// <param name="addv">Addv.</param>
		/// <param name="addp">Addp.</param>
		public float GetProperty(string name, Npc npc, float addv=0, float addp=0, float basev=0, float basep=0)
		{
			// With a null NPC or manager, the method returns 0 and no clamping is applied.
			if (npc == null) {
				return 0;
			}
			var mgr = npc.PropertyMgr;
			if (mgr == null) {
				return 0;
			}
			var def = GetDef (name);
			float basePropertyVal = 0;
			if (!string.IsNullOrEmpty (def.BaseValueS)) {
				basePropertyVal = mgr.GetBaseProperty (def.BaseValueS); //获取基础属性
			} else {
				basePropertyVal = def.BaseValue;
			}
			float totalPropertyVal = 1;

			// 计算五维属性影响
			if (def.FiveBase != null) {
				// Each group starts at 1 and adds GetValue − Weight per entry, so an entry whose
				// value equals its weight changes nothing. The groups are multiplied together. For
				// example, Weight 1 with GetValue 1.2 gives 1.2.
				float val = 1;
				for (int i = 0; i < def.FiveBase.Count; i++) {
					PropertyFiveBaseData fiveb = def.FiveBase [i];
					float tv = mgr.BaseData.GetValue (fiveb.Name);
					val += fiveb.GetValue ((int)tv);
					val -= fiveb.Weight;
				}
				totalPropertyVal *= val;
			}

            // 计算身体功能影响 * 影响属性权重系数
			if(def.Functions!=null){
				float val = 1;
				for (int i = 0; i < def.Functions.Count; i++) {
					PropertyFunctionData func = def.Functions [i];
					float v = mgr.GetBodyFunction (func.Name);
					if(func.Name==g_emNpcBasePropertyType.Pain){
						// Pain is divided by the NPC's PainTolerance before weighting. A function
						// at 0.8 with weight 0.5 gives 1 + 0.4 − 0.5 = 0.9.
						v /= mgr.GetProperty ("PainTolerance");
					}
					val += v * func.Weight;
					val -= func.Weight;
				}
				totalPropertyVal *= val;
			}

            // 计算技能影响
			if(def.Skills!=null){
				float val = 1;
				for (int i = 0; i < def.Skills.Count; i++) {
					PropertySkillData skill = def.Skills [i];
					int max = mgr.SkillData.GetSkillLevel (skill.Name);
					val += skill.GetValue (max);
					val -= skill.Weight;
				}
				totalPropertyVal *= val;
			}

            // 计算同级最终属性影响
			if(def.Properties!=null){
				float val = 1;
				for (int i = 0; i < def.Properties.Count; i++) {
					PropertyPropertyData skill = def.Properties [i];
					// Each listed property is read from the NPC's own manager and contributes
					// relative to its weight.
					val += mgr.GetProperty (skill.Name) * skill.Weight;
					val -= skill.Weight;
				}
				totalPropertyVal *= val;
			}

			// 计算Npc属性值乘以权重属性
			if(def.ParallelProperties!=null){
				for (int i = 0; i < def.ParallelProperties.Count; i++) {
					PropertyPropertyData skill = def.ParallelProperties [i];
					// Parallel properties multiply the total directly by value × weight, with no
					// offset from 1.
					totalPropertyVal *= mgr.GetProperty (skill.Name) * skill.Weight;
				}
			}

			// 心情的影响
			if (def.MoodWeight != null) {
				PropertyDataBase moodw = def.MoodWeight;
                // The mood value is truncated to an integer level.
                totalPropertyVal *= moodw.GetValue((int)npc.PropertyMgr.MoodData.RealMoodValue);
            }

			//境界
			if(def.PracticeStage!=null){
				PropertyDataBase practiceStage = def.PracticeStage;
				totalPropertyVal *= practiceStage.GetValue(npc.PropertyMgr.Practice.LogicStage);
			}

			//幸运影响属性
			// v属性*(1-|幸运权重|)+mgr.BaseData.GetValue(g_emNpcBasePropertyType.Luck, null)/10*幸运权重
			if (def.LuckWeight != 0) {
				// Luck blending: with LuckWeight 0.2, a total of 1 and luck 50, the result is 0.8
				// + 50 / 10 × 0.2 = 1.8. A negative weight subtracts the luck part.
				totalPropertyVal *= 1 - Mathf.Abs (def.LuckWeight);
				totalPropertyVal += mgr.BaseData.GetValue (g_emNpcBasePropertyType.Luck, null) / 10 * def.LuckWeight;
			}

			// Base 5, total 1.2, AddValue 1 and no other arguments give 7, which is then clamped
			// to [MinValue, MaxValue].
			return Mathf.Clamp (((basePropertyVal * totalPropertyVal + def.AddValue) 
				* (1 + basep) + basev ) 
				* (1 + addp) + addv, 
				def.MinValue, def.MaxValue);
		}

		public string RandomProperty(int seed = 0)
		{
		    // A non-zero seed starts from System.Random(seed) and skips a few values. The loop
		    // bound is re-drawn from World.RandomRange on every pass, so the same seed can give
		    // different names. With an empty list, the seeded path throws when indexing.
		    if (seed != 0)
		    {
                var rand =new System.Random(seed);
                for (int i = 0; i < World.RandomRange(0, 3); i++) {
                    rand.Next();
                }
                return lisRandomlist[rand.Next(0, lisRandomlist.Count)];
            }
            else {
                // Seed 0 uses World's random source.
                return lisRandomlist[World.RandomRange(0, lisRandomlist.Count)];
            }
		}

		public string GetNpcPropertyDebug(Npc npc)
		{
			var mgr = npc.PropertyMgr;
			string ret = string.Empty;
			// Produces one "name:value" line per loaded property.
			foreach (var pd in m_mapProperties) {
				float v = mgr.GetProperty (pd.Key);
				ret += string.Format ("{0}:{1}\n", pd.Key, v);
			}
			return ret;
		}

	    public override void Destroy ()
		{
			Instance = null;
		}
	}
}
