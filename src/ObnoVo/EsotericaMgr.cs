/*
 * Loads esoterica definitions and produces the per-game esoterica instances that NPCs learn. Init
 * reads a tab table of numeric templates, whose keys get a leading underscore, and then every XML
 * file of system definitions. RandomEsoterica builds an instance from a random template with a
 * generated name, level, experience and value. It stores the instance under a counter-based ID,
 * and GetSysEsoterica does the same lazily for system definitions. EsotericaFinish looks up an
 * instance's template through GetEsotericaTemplate and applies it to an NPC. Save and Load persist
 * the instance map together with the ID counter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;
using UnityEngine;
using ObnoVo.Fight;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
    public class EsotericaMgr : IManagerModule
    {
        /// <summary>
        /// System definitions keyed by Name; parent inheritance is resolved on first lookup in
        /// GetEsotericaDef, not at load time.
        /// </summary>
        private Dictionary<string, EsoteriacDef> m_mapSysEsoterica = new Dictionary<string, EsoteriacDef>();
        public static EsotericaMgr Instance
        {
            get;
            private set;
        }
        /// <summary>
        /// Counter for generated instance IDs: RandomEsoterica pre-increments it, so the first ID
        /// is 100001. Save and Load carry it, so new IDs continue after the restored ones.
        /// </summary>
        int MID = 100000;
        /// <summary>
        /// Name tables are opened on first use by RandomName or RandomEsoterica and then kept for
        /// later calls.
        /// </summary>
        KTabObject ElementPrefix;
        KTabObject GongPrefix;
        KTabObject StoryPrefix;
        KTabObject Suffix;
        KTabObject SkillSuffix;
        KTabObject SkillMid;
        /// <summary>
        /// Templates keyed by the underscore-prefixed ID built in InitTemplates; instance TIDs hold
        /// these keys.
        /// </summary>
        private Dictionary<string, EsotericaTemplateData> m_mapTemplates = new Dictionary<string, EsotericaTemplateData>();
        /// <summary>
        /// Template keys grouped by type, used by RandomTemplate when a type is requested.
        /// </summary>
        private Dictionary<g_emEsotericaType, List<string>> m_mapTemplateTypeLink = new Dictionary<g_emEsotericaType, List<string>>();
        /// <summary>
        /// Templates load before system definitions, and both must be loaded before any lookup or
        /// random generation.
        /// </summary>
        public override void Init()
        {
            Instance = this;
            InitTemplates();
            InitSystemEsoteriac();
        }

        /// <summary>
        /// System definitions win over templates of the same key. An ID found in neither makes the
        /// dictionary indexer throw KeyNotFoundException.
        /// </summary>
        public EsoteriacDef GetEsotericaTemplate(string ID)
        {
            EsoteriacDef data = GetEsotericaDef(ID);
            if (data == null)
            {
                data = m_mapTemplates[ID];
            }

            return data;
        }

        void InitTemplates()
        {
            var file = GFileUtil.LocateFile("Settings/Esoterica/EsotericaLables.txt");
            var src = GFileUtil.ReadTXT(file.Replace("\\", "/"));
            var ktab = KTabReader.OpenString(src, System.Text.Encoding.UTF8);
            // Data starts at row 3 and runs through the last row inclusive; rows with an empty ID
            // are skipped.
            for (var row = 3; row <= ktab.Row; row++)
            {
                // A row that fails to parse is logged with its row number and skipped, and loading
                // goes on with the next row.
                try
                {

                    EsotericaTemplateData tdata = new EsotericaTemplateData();

                    tdata.Name = ktab.GetValue<string>(row, "ID");
                    if (string.IsNullOrEmpty(tdata.Name))
                    {
                        continue;
                    }
                    tdata.Name = "_" + tdata.Name;
                    tdata.Type = ktab.GetValue<g_emEsotericaType>(row, "Type");
                    tdata.Kind = ktab.GetValue<g_emEsotericaUnitKind>(row, "Kind");
                    tdata.PName = ktab.GetValue<string>(row, "Name");
                    tdata.IsAddv = ktab.GetValue<int>(row, "IsAddV") > 0;
                    tdata.Desc = ktab.GetValue<string>(row, "Desc");
                    // MidName is comma-separated; each piece is a candidate middle part for
                    // RandomName.
                    tdata.MidNames = ktab.GetValue<string>(row, "MidName").Split(',');
                    tdata.GLevel = ktab.GetValue<g_emGongStageLevel>(row, "GLevel");
                    tdata._Init = true;


                    // Value holds floats separated by '|', e.g. "1|2.5" gives [1, 2.5]; when it is
                    // empty, Values stays unset.
                    string str = ktab.GetValue<string>(row, "Value");
                    if (!string.IsNullOrEmpty(str))
                    {
                        List<float> vs = new List<float>();
                        string[] strs = str.Split('|');
                        foreach (string s in strs)
                        {
                            vs.Add(float.Parse(s));
                        }
                        tdata.Values = vs;
                    }

                    // A repeated ID replaces the earlier template, but its key is appended to the
                    // type list again.
                    m_mapTemplates[tdata.Name] = tdata;

                    if (!m_mapTemplateTypeLink.ContainsKey(tdata.Type))
                    {
                        m_mapTemplateTypeLink[tdata.Type] = new List<string>();
                    }

                    m_mapTemplateTypeLink[tdata.Type].Add(tdata.Name);
                }
                catch (Exception e)
                {
                    KLog.Err(file + "\nROW:" + row + "\n" + e.ToString());
                }
            }

        }

        /// <summary>
        /// Reads every *.xml under Settings/Esoterica, including subfolders, as an EsoteriacDefs
        /// list; empty files are skipped.
        /// </summary>
        void InitSystemEsoteriac()
        {
            KLog.Log("Load EsoteriacDef");
            Instance = this;
            var path = GFileUtil.LocateFile("Settings/Esoterica");
            var files = Directory.GetFiles(path, "*.xml", SearchOption.AllDirectories);
            for (var i = 0; i < files.Length; i++)
            {
                var src = GFileUtil.ReadTXT(files[i].Replace("\\", "/"));
                if (src.Length == 0)
                {
                    continue;
                }
                // Dictionary.Add throws on a duplicate Name. The catch logs the file and drops the
                // rest of that file's definitions, while the ones added before it stay.
                try
                {
                    XmlSerializer s = new XmlSerializer(typeof(EsoteriacDefs));
                    EsoteriacDefs defs = (EsoteriacDefs)s.Deserialize(new StringReader(src));
                    foreach (EsoteriacDef ed in defs.datas)
                    {
                        m_mapSysEsoterica.Add(ed.Name, ed);
                    }
                }
                catch (Exception e)
                {
                    KLog.Err(files[i] + "\n" + e.ToString());
                }
            }

            KLog.Log("Load EsoteriacDef Count:" + m_mapSysEsoterica.Count);

        }
        /// <summary>
        /// Returns null for an unknown name. On first access a definition is passed with its parent
        /// to GameUlt.InheritClass and the result is marked _Init. The parent is itself looked up
        /// recursively up the Parent chain, and EsoteriacDef._Base is used when Parent is empty.
        /// </summary>
        public EsoteriacDef GetEsotericaDef(string name)
        {
            EsoteriacDef d = null;
            m_mapSysEsoterica.TryGetValue(name, out d);
            if (d != null && !d._Init)
            {
                EsoteriacDef parent = EsoteriacDef._Base;
                if (!string.IsNullOrEmpty(d.Parent))
                {
                    parent = GetEsotericaDef(d.Parent);
                }
                d = (EsoteriacDef)GameUlt.InheritClass(d, parent, null);
                d._Init = true;
            }
            return d;
        }
        /// <summary>
        /// With check set, the call does nothing if the NPC's practice list already contains id.
        /// Otherwise it looks up the instance and its template and applies the effect. When msg is
        /// set it also shows a player message, and it ends by raising EsotericaChanged.
        /// </summary>
        public void EsotericaFinish(Npc npc, string id, bool msg = true, bool check = true)
        {
            if (npc.PropertyMgr.Practice != null && check && npc.PropertyMgr.Practice.EsotericaList != null && npc.PropertyMgr.Practice.EsotericaList.Contains(id))
            {
                return;
            }
            EsotericaData d = GetEsoterica(id);
            EsoteriacDef data = GetEsotericaTemplate(d.TID);
            // For template-based esoterica, the school's FoundEsoterica counter rises only the
            // first time the instance becomes Learned, and any per-NPC experience on it is
            // cleared.
            if (!data.IsSysEsoteriac)
            {
                if (!d.Learned)
                {
                    SchoolMgr.Instance.AddSchoolData(g_emSchoolData.FoundEsoterica, 1);
                }
                d.Learned = true;
                if (d.NpcExp != null)
                {
                    d.NpcExp.Clear();
                }
            }

            //获取五行相克相生倍率
            float Rate = 1;
            // Elements whose value is above 6 get a multiplier from their relation to the NPC's
            // gong element: Born doubles, Contrary halves, anything else keeps 1. For example,
            // Value 10 under Born applies 20.
            if ((int)d.Element > 6)
            {
                g_emElementRelation r = GameDefine.CheckElementRelation(d.Element, npc.PropertyMgr.Practice.Gong.ElementKind);
                if (r == g_emElementRelation.Born)
                {
                    Rate = 2;
                }
                else if (r == g_emElementRelation.Contrary)
                {
                    Rate = 0.5f;
                }
                else if (r == g_emElementRelation.Same)
                {
                    Rate = 1;
                }
            }
            if (!data.IsSysEsoteriac)
            {
                EsotericaTemplateData ed = data as EsotericaTemplateData;
                // PName is read as a property name or parsed as an enum name for SkillExp, Flag
                // and FiveBase, and Enum.Parse throws if the name is not a member. Flag ignores
                // Value, FightSkill adds the skill named in SValue, and Dan and Spell learn under
                // the instance's own Name.
                switch (ed.Kind)
                {
                    case g_emEsotericaUnitKind.Property:
                        // IsAddv decides whether the scaled value goes into the first or the
                        // second numeric argument of ModifierProperty.
                        if (ed.IsAddv)
                        {
                            npc.PropertyMgr.ModifierProperty(ed.PName, d.Value * Rate, 0, 0, 0);
                        }
                        else
                        {
                            npc.PropertyMgr.ModifierProperty(ed.PName, 0, d.Value * Rate, 0, 0);
                        }
                        break;
                    case g_emEsotericaUnitKind.SkillExp:
                        g_emNpcSkillType e3 = (g_emNpcSkillType)Enum.Parse(typeof(g_emNpcSkillType), ed.PName);
                        npc.PropertyMgr.SkillData.AddSkillExp(e3, d.Value * Rate);
                        break;
                    case g_emEsotericaUnitKind.Flag:
                        g_emNpcSpecailFlag e4 = (g_emNpcSpecailFlag)Enum.Parse(typeof(g_emNpcSpecailFlag), ed.PName);
                        npc.AddSpecialFlag(e4, 1);
                        break;
                    case g_emEsotericaUnitKind.FiveBase:
                        g_emNpcBasePropertyType e6 = (g_emNpcBasePropertyType)Enum.Parse(typeof(g_emNpcBasePropertyType), ed.PName);
                        npc.PropertyMgr.BaseData.AddAddion(e6, d.Value * Rate);
                        break;
                    case g_emEsotericaUnitKind.FightSkill:
                        npc.FightBody.AddSkill(d.SValue, false);
                        break;
                    case g_emEsotericaUnitKind.Dan:
                        npc.PropertyMgr.Practice.LearnDanFormulas(d.Name);
                        break;
                    case g_emEsotericaUnitKind.Spell:
                        npc.PropertyMgr.Practice.LearnSpell(d.Name);
                        break;

                }
            }
            else
            {
                //宝贝
                if (msg)
                {
                    // This drop happens only when msg is set, for a player-owned NPC whose
                    // definition has MyTreasure above 0 and whose body part meets the checks
                    // below.
                    if (npc.IsPlayerThing && data.MyTreasure > 0)
                    {
                        if (npc != null && npc.AtG && npc.Sex == g_emNpcSex.Male && npc.PropertyMgr != null && npc.PropertyMgr.BodyData != null)
                        {
                            NpcBodyData.NpcBodyPart bei = npc.PropertyMgr.BodyData.GetPart("Genitals");
                            if (bei != null && bei.Integrity > 0)
                            {
                                ItemThing thing = ItemRandomMachine.RandomItem("Item_Baobeier", null, 0, 12, -1f, 1);

                                if (thing != null)
                                {
                                    thing.SetName(npc.GetName() + "的宝贝");
                                    thing.Rate = World.RandomRange(3, 10);
                                    npc.map.DropItem(thing, npc.Key, true, true, false, true, 5);
                                }
                            }
                        }
                    }
                }
                // Each reward list of the system definition is applied only when it is present; an
                // empty list does nothing.
                if (data.Skills != null)
                {
                    foreach (var skill in data.Skills)
                    {
                        npc.FightBody.AddSkill(skill, false);
                    }
                }
                if (data.Dans != null)
                {
                    foreach (var dan in data.Dans)
                    {
                        npc.PropertyMgr.Practice.LearnDanFormulas(dan);
                    }
                }
                if (data.Places != null)
                {
                    foreach (var place in data.Places)
                    {
                        PlacesMgr.Instance.UnLockPlace(place, 0);
                    }
                }
                if (data.Secrets != null)
                {
                    foreach (var sec in data.Secrets)
                    {
                        MapStoryMgr.Instance.AddSecret(sec, false);
                    }
                }
                if (data.Flags != null)
                {
                    foreach (var flag in data.Flags)
                    {
                        npc.AddSpecialFlag(flag, 1);
                    }
                }
                if (data.Magics != null)
                {
                    foreach (var magic in data.Magics)
                    {
                        npc.PropertyMgr.Practice.AddMagic(magic);
                    }
                }
                if (data.Spells != null)
                {
                    foreach (var spell in data.Spells)
                    {
                        npc.PropertyMgr.Practice.LearnSpell(spell);
                    }
                }
                if (data.Buildings != null)
                {
                    foreach (var b in data.Buildings)
                    {
                        SchoolMgr.Instance.UnLockBuilding(b);
                    }
                }
                if (!string.IsNullOrEmpty(data.Modifier))
                {
                    npc.AddModifier(data.Modifier, 1f, true, 1);
                }
            }
            // The message is shown only for player-owned NPCs with msg set. The event below is
            // raised on every call that gets past the early return.
            if (npc.IsPlayerThing && msg)
            {
                Wnd_Message.Show(string.Format("{0}习得[{1}]\n[color=#D06508]{2}[/color]", npc.GetName(), d.DisplayName, data.GetEffectDesc(d, null)), 1, null, true, "秘籍", 0, 0, string.Empty);
            }
            EventMgr.Instance.EventTrigger(g_emEvent.EsotericaChanged, npc);
        }

        /// <summary>
        /// False for an unknown id or when the NPC's gong stage level is below the instance's
        /// required GLevel, compared by enum order.
        /// </summary>
        public bool CanLearnEsoterica(string id, Npc npc)
        {
            EsotericaData d = GetEsoterica(id);
            if (d == null)
            {
                return false;
            }
            if (npc.PropertyMgr.Practice.GongStateLevel < d.GLevel)
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Returns null when no instance exists under id.
        /// </summary>
        public EsotericaData GetEsoterica(string id)
        {
            EsotericaData data = null;
            m_mapEsoterica.TryGetValue(id, out data);
            return data;
        }
        /// <summary>
        /// Only unlearned instances are removed; a learned one stays in the map. For a FightSkill
        /// template, the skill definition created for it, named by SValue, is removed as well.
        /// </summary>
        public void RemoveEsoterica(string id)
        {
            EsotericaData d = GetEsoterica(id);
            if (!d.Learned)
            {
                m_mapEsoterica.Remove(id);
                EsotericaTemplateData data = GetEsotericaTemplate(d.TID) as EsotericaTemplateData;
                if (data.Kind == g_emEsotericaUnitKind.FightSkill)
                {
                    //删除自定义武功
                    FightMgr.Instance.SkillTemplate.RemoveDef(d.SValue);
                }
            }
        }

        /// <summary>
        /// Rejection sampling: each draw is rounded up and redrawn until it lies in [min, max].
        /// With min 1 and max 12, a draw of 4.3 gives 5 and is kept, while 12.2 gives 13 and is
        /// drawn again.
        /// </summary>
        int RandomNumberInNormalDistribution(float a, float b, float min, float max)
        {
            int rndom = Mathf.CeilToInt(World.RandomNumberInNormalDistribution(a, b));
            while (rndom < min || rndom > max)
            {
                rndom = Mathf.CeilToInt(World.RandomNumberInNormalDistribution(a, b));
            }
            return rndom;
        }
        /// <summary>
        /// All instances: generated ones keyed by their MID string and system ones keyed by
        /// definition name. Save writes out this map.
        /// </summary>
        Dictionary<string, EsotericaData> m_mapEsoterica = new Dictionary<string, EsotericaData>();


        public override void Save(SL_GAME data)
        {
            data.Esoterica = new SL_ESOTERICAL();
            foreach (var m in m_mapEsoterica)
            {
                data.Esoterica.Data.Add(m.Value);
            }
            data.Esoterica.ID = MID;
        }
        /// <summary>
        /// Restored instances are added with Add, so a name already in the map throws. MID is
        /// restored only when saved data is present.
        /// </summary>
        public override IEnumerator Load(SL_GAME data)
        {
            if (data.Esoterica != null && data.Esoterica.Data != null)
            {
                foreach (var d in data.Esoterica.Data)
                {
                    m_mapEsoterica.Add(d.Name, d);
                }
                MID = data.Esoterica.ID;
            }

            return base.Load(data);
        }

        public override void AfterLoad(SL_GAME data)
        {
        }
        /// <summary>
        /// With no type, the key enumerator is advanced rndom times and the key it stops on is
        /// returned; rndom 1 gives the first key. With a type, a random key is taken from that
        /// type's list, and a type with no templates throws KeyNotFoundException.
        /// </summary>
        EsotericaTemplateData RandomTemplate(g_emEsotericaType t = g_emEsotericaType.None)
        {
            if (t == g_emEsotericaType.None)
            {
                int rndom = World.RandomRange(1, m_mapTemplates.Keys.Count + 1);
                var iti = m_mapTemplates.Keys.GetEnumerator();
                for (var i = 0; i < rndom; i++)
                {
                    iti.MoveNext();
                }
                return m_mapTemplates[iti.Current];
            }
            else
            {
                List<string> names = m_mapTemplateTypeLink[t];
                return m_mapTemplates[names[World.RandomRange(0, names.Count)]];
            }
        }


        string RandomName(g_emElementKind element, int glevel, g_emEsotericaType type, string[] midnames, g_emEsotericaUnitKind eskind)
        {
            string name = string.Empty;
            // A prefix is added only from gong level 4 up. The dice lower bound is 2 when there is
            // no element, so the element prefix is never chosen then.
            if (glevel >= 4)
            {
                //摇骰子，1.元素，2.门派，3.故事
                var dice = World.RandomRange(element == g_emElementKind.None ? 2 : 1, 4);
                switch (dice)
                {
                    case 1:
                        {
                            if (ElementPrefix == null)
                            {
                                ElementPrefix = KTabReader.Open("Settings/Display/EsotericaName/ElementPrefix.txt");
                            }
                            var s = ElementPrefix.GetValue<string>((int)element, 1).Split(',');
                            // The lower bound of 1 means comma field 0 of a prefix or suffix cell
                            // is never picked.
                            name = s[World.RandomRange(1, s.Length)];
                        }
                        break;
                    case 2:
                        {
                            if (GongPrefix == null)
                            {
                                GongPrefix = KTabReader.Open("Settings/Display/EsotericaName/GongPrefix.txt");
                            }
                            // Maps level to a table row, e.g. level 4 gives floor(4.5/3) = 1,
                            // level 9 gives floor(9.5/3) = 3 and level 12 gives floor(12.5/3) = 4,
                            // clamped to 1..4.
                            int iDan = Mathf.Clamp(Mathf.FloorToInt((glevel + 0.5f) / 3), 1, 4);
                            var s = GongPrefix.GetValue<string>(iDan, 1).Split(',');
                            name = s[World.RandomRange(1, s.Length)];
                        }
                        break;
                    case 3:
                        {
                            if (StoryPrefix == null)
                            {
                                StoryPrefix = KTabReader.Open("Settings/Display/EsotericaName/StoryPrefix.txt");
                            }

                            var s = StoryPrefix.GetValue<string>(1, 1).Split(',');
                            name = s[World.RandomRange(1, s.Length)];
                            // Fills the story template's [FNAME], [LNAME] and [NAME] placeholders
                            // from a random human given name and family name of a random sex.
                            g_emNpcSex sex = (g_emNpcSex)World.RandomRange(1, 3);
                            var fn = NpcMgr.Instance.GetRandomPrefixName("Human", sex);
                            var ln = NpcMgr.Instance.GetRandomSuffixName("Human", sex);
                            name = name.Replace("[FNAME]", fn);
                            name = name.Replace("[LNAME]", ln);
                            name = name.Replace("[NAME]", fn + ln);
                        }
                        break;
                }
            }
            string mn = string.Empty;
            if (midnames != null)
            {
                // Unlike prefixes and suffixes, middle names are picked from index 0 upward.
                mn = midnames[World.RandomRange(0, midnames.Length)];
            }
            string sufix = string.Empty;
            // A suffix is added only on an 80% roll. Fight skills use SkillSuffix, and other kinds
            // use the Suffix row for (int)type + 1.
            if (World.RandomRate(0.8f))
            {
                if (eskind == g_emEsotericaUnitKind.FightSkill)
                {
                    if (SkillSuffix == null)
                    {
                        SkillSuffix = KTabReader.Open("Settings/Display/EsotericaName/SkillSuffix.txt");
                    }
                    var s = SkillSuffix.GetValue<string>(1, 1).Split(',');
                    sufix = s[World.RandomRange(1, s.Length)];
                }
                else
                {
                    if (Suffix == null)
                    {
                        Suffix = KTabReader.Open("Settings/Display/EsotericaName/Suffix.txt");
                    }
                    if (World.RandomRate(0.3f))
                        type = g_emEsotericaType.None;//30%概率使用通用
                    var s = Suffix.GetValue<string>((int)type + 1, 1).Split(',');
                    sufix = s[World.RandomRange(1, s.Length)];
                }
            }
            // Prefix, middle and suffix are joined directly, and any of them may be empty.
            return name + mn + sufix;
        }

        /// <summary>
        /// Returns the existing instance, or creates a learned IsSys instance copied from the
        /// system definition and caches it under the definition name. An unknown name asserts and
        /// returns null.
        /// </summary>
        public EsotericaData GetSysEsoterica(string name)
        {
            EsotericaData d = GetEsoterica(name);
            if (d != null)
            {
                return d;
            }
            else
            {
                EsoteriacDef def = GetEsotericaDef(name);
                if (def == null)
                {
                    GException.G_Assert(false, name);
                    return null;
                }
                d = new EsotericaData();
                d.Name = name;
                d.IsSys = true;
                d.Element = def.Element;
                d.Exp = def.Exp;
                d.Difficulty = def.Difficulty;
                d.LvL = def.Level;
                d.GLevel = def.GLevel;
                d.Learned = true;
                d.TID = name;
                d.DisplayName = def.DisplayName;
                m_mapEsoterica[d.Name] = d;

            }
            return d;
        }
        public EsotericaData RandomEsoterica(int glevel, g_emEsotericaType type = g_emEsotericaType.None)
        {
            EsotericaData esotericaData = new EsotericaData();

            // The pre-incremented counter becomes the instance Name and, at the end, its map key.
            esotericaData.Name = (++MID).ToString();
            EsotericaTemplateData t = RandomTemplate(type);
            esotericaData.Element = (g_emElementKind)World.RandomRange(1, 6);
            int elv = 0;

            // A template with a fixed stage level derives the numeric level from it. Otherwise the
            // level is drawn around the requested glevel with spread 2, kept within 1..12, and the
            // stage level is derived from it.
            if (t.GLevel != g_emGongStageLevel.None)
            {
                esotericaData.GLevel = t.GLevel;
                elv = GameDefine.RandomGLevelFromGongLevel(esotericaData.GLevel);
            }
            else
            {
                elv = RandomNumberInNormalDistribution(glevel, 2, 1, 12);
                esotericaData.GLevel = GameDefine.GetGongStageLevel(elv);
            }


            //随机战斗技能
            if (t.Kind == g_emEsotericaUnitKind.FightSkill)
            {
                // A fresh fight skill definition is generated at this level, and its element
                // overrides the random element chosen above.
                var skill = FightMgr.Instance.SkillTemplate.RandomNewDef(elv);
                esotericaData.SValue = skill.Name;
                esotericaData.DisplayName = skill.DisplayName;
                esotericaData.Element = skill.Element;

                //1-飞行伤害，2-范围伤害，3-单体灵宝，4-范围灵宝，5-单体技能，6-群体技能
                int it = 0;
                // Beyond the codes listed above, Health gives 7 or 8 and Sheild gives 9 or 10 by
                // radius; any other kind leaves it at 0. The code selects the SkillMid row.
                if (skill.Kind == g_emFightSkillKind.Damage)
                {
                    if (skill.Shape == g_emSkillShape.Missile)
                    {
                        it = 1;
                    }
                    else
                    {
                        it = 2;
                    }
                }
                else if (skill.Kind == g_emFightSkillKind.Fabao)
                {
                    if (skill.Radius == 0)
                    {
                        it = 3;
                    }
                    else
                    {
                        it = 4;
                    }
                }
                else if (skill.Kind == g_emFightSkillKind.Skill)
                {
                    if (skill.Radius == 0)
                    {
                        it = 5;
                    }
                    else
                    {
                        it = 6;
                    }
                }
                else if (skill.Kind == g_emFightSkillKind.Health)
                {
                    if (skill.Radius == 0)
                    {
                        it = 7;
                    }
                    else
                    {
                        it = 8;
                    }
                }
                else if (skill.Kind == g_emFightSkillKind.Sheild)
                {
                    if (skill.Radius == 0)
                    {
                        it = 9;
                    }
                    else
                    {
                        it = 10;
                    }
                }
                if (SkillMid == null)
                {
                    SkillMid = KTabReader.Open("Settings/Display/EsotericaName/SkillMid.txt");
                }
                var s = SkillMid.GetValue<string>(it, 1).Split(',');
                // RandomName picks middle names from index 0, so copying field 1 over field 0
                // keeps the first field out and gives the second field two chances.
                s[0] = s[1];

                esotericaData.DisplayName = RandomName(esotericaData.Element, elv, t.Type, s, t.Kind);
            }

            // For example, at level 3 the multiplier comes from RandomRange(5, 25), so a draw of
            // 10 gives 5000 experience.
            esotericaData.Exp = 500 * World.RandomRange(5, 5 * elv + 10);
            // Levels 1–3 give difficulty 1, 4–6 give 2, and 7 and above give 3.
            esotericaData.Difficulty = Mathf.Clamp(Mathf.CeilToInt(elv / 3f), 1, 3);
            esotericaData.TID = t.Name;
            if (t.Kind != g_emEsotericaUnitKind.FightSkill)
            {
                esotericaData.DisplayName = RandomName(esotericaData.Element, elv, t.Type, t.MidNames, t.Kind);
            }
            // The level cap rises with elv: 12 for levels 1–4, 15 for 5–8, 16 for 9 and up, else
            // 7. A draw in that range is mapped through EsotericaRandomLevel to a value level, and
            // the template value there is varied by up to ±30%. For example, a base value of 10
            // with +0.2 gives 12.
            if (t.Kind == g_emEsotericaUnitKind.Property
                || t.Kind == g_emEsotericaUnitKind.SkillExp
                || t.Kind == g_emEsotericaUnitKind.FiveBase)
            {
                //数值型技能随机上下30%
                //根据人物等级选择加成大致范围
                int maxLv = 7;
                if (elv >= 9)
                {
                    maxLv = 16;
                }
                else
                    if (elv >= 5)
                {
                    maxLv = 15;
                }
                else
                    if (elv >= 1)
                {
                    maxLv = 12;
                }

                int mapR = World.RandomRange(0, maxLv + 1);
                int myLV = GameDefine.GetValueByMap<int>(GameDefine.EsotericaRandomLevel, mapR);
                esotericaData.Value = t.GetValue(myLV) * (1 + World.RandomRange(-0.3f, 0.3f));
                esotericaData.LvL = myLV;
            }
            else if (t.Kind == g_emEsotericaUnitKind.FightSkill)
            {
                // Fight skills carry no numeric value, and other non-numeric kinds get 1.
                esotericaData.Value = 0;
            }
            else
            {
                esotericaData.Value = 1;
            }
            m_mapEsoterica[MID.ToString()] = esotericaData;
            return esotericaData;
        }


        public override void Destroy()
        {
            Instance = null;
        }
    }

}
