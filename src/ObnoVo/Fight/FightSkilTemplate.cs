#if SERVER
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using ObnoVo.SaveLoad;

namespace ObnoVo.Fight
{

    public class FightSkilTemplate
    {
        private Dictionary<string, FightSkillDef> m_mapTemplates = new Dictionary<string, FightSkillDef>();
        private Dictionary<string, FightSkillDef> m_mapSkillDefs = new Dictionary<string, FightSkillDef>();
        private Dictionary<string, int> m_mapSkillDefIndex = new Dictionary<string, int>();
        public FightSkilTemplate()
        {
        }

        public void Init()
        {
            KLog.Log(KLogLevel.Log, "Load SkillTemplate");

            string[] files = Directory.GetFiles(GFileUtil.LocateFile("Settings/Fight/FightSkillTemplate"), "*.xml",
                   SearchOption.AllDirectories);
            foreach (var file in files)
            {
                string xml = GFileUtil.ReadTXT(file.Replace("\\", "/"));
                if (xml.Length == 0) continue;
                XmlSerializer ser = new XmlSerializer(typeof(FightSkillTemplateDefs));
                FightSkillTemplateDefs temps =
                    (FightSkillTemplateDefs)ser.Deserialize(new StringReader(xml));
                foreach (var d in temps.Skills)
                {
                    m_mapTemplates.Add(d.Name, d);
                }
            }
            KLog.Log(KLogLevel.Log, "Load SkillTemplate Count:"+ m_mapTemplates.Count);
        }

        public void Save(SL_GAME data)
        {
            data.Skill = new SL_SKILL();
            data.Skill.SkillDefs = m_mapSkillDefs;
            data.Skill.SkillDefIndex = m_mapSkillDefIndex;
        }

        public System.Collections.IEnumerator Load(SL_GAME data)
        {
            m_mapSkillDefs = data.Skill.SkillDefs;
            m_mapSkillDefIndex = data.Skill.SkillDefIndex;
            yield break;
        }

        public void AfterLoad(SL_GAME data)
        {
        }

        public FightSkillDef GetBaseDef(string name)
        {
            FightSkillDef def = null;
            if (!m_mapTemplates.TryGetValue(name, out def))
                return null;
            if (!def._Init)
            {
                FightSkillDef parent = FightSkillDef._Base;
                if (!string.IsNullOrEmpty(def.Parent))
                {
                    parent = GetBaseDef(def.Parent);
                }
                def = GameUlt.InheritClass<FightSkillDef>(def, parent);
                def._Init = true;
            }
            return def;
        }
        public FightSkillDef RandomNewDef(int Glevel=1)
        {
            FightSkillDef def = SkillRandomMechine.RandomSkill(Glevel);
            int id = 0;
            if(!m_mapSkillDefIndex.TryGetValue(def.Parent, out id))
            {
                m_mapSkillDefIndex[def.Parent] = 0;
            }
            m_mapSkillDefIndex[def.Parent] += 1;
            id += 1;
            def.Name = string.Format("{0}-{1}", def.Parent, id);
            m_mapSkillDefs[def.Name] = def;
            return def;
        }
        public FightSkillDef GetDef(string name)
        {
            FightSkillDef def = null;
            if (m_mapSkillDefs.TryGetValue(name, out def))
            {
                return def;
            }
            return GetBaseDef(name);
        }
        public void RemoveDef(string name)
        {
            m_mapSkillDefs.Remove(name);
        }
        public void Destroy()
        {
        }
    }
}
#endif
