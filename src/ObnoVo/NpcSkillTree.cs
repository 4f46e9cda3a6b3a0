/*
 * Loads skill tree definitions from every XML file under Settings/Practice/Tree at construction
 * and indexes them by name and by their Gong. A definition inherits from its named parent, or from
 * a shared base, and GetDef merges that lazily on first request. The Gong index is built through
 * GetDef, so every tree's inheritance is resolved during Init.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ObnoVo
{
    public class NpcSkillTree
    {
        public Dictionary<string, NpcSkillTreeDef> m_mapNpcSkillTreeDefs = new Dictionary<string, NpcSkillTreeDef>();
        public Dictionary<string, List<String>> m_mapGong2Tree = new Dictionary<string, List<String>>();

        public NpcSkillTree()
        {
            Init();
        }

        /// <summary>
        /// Returns null when no tree lists that Gong.
        /// </summary>
        public List<String> GetGongTree(string name)
        {
            List<String> names = null;
            m_mapGong2Tree.TryGetValue(name, out names);

            return names;
        }

        /// <summary>
        /// Both maps are cleared first, so calling this again reloads everything from disk.
        /// </summary>
        public void Init()
        {
            m_mapNpcSkillTreeDefs.Clear();
            m_mapGong2Tree.Clear();

            var files = System.IO.Directory.GetFiles(GFileUtil.LocateFile("Settings/Practice/Tree"), "*.xml", System.IO.SearchOption.AllDirectories);

            for (int i = 0; i < files.Length; i++)
            {
                string content = GFileUtil.ReadTXT(files[i].Replace("\\", "/"), true);

                if (content.Length == 0)
                    continue;

                // A file that fails to parse, or that repeats a name already loaded so that Add
                // throws, is logged and the rest of its definitions are skipped. Definitions added
                // before the failure stay.
                try
                {
                    var serializer = new XmlSerializer(typeof(NpcSkillTreeDefs));
                    var defs = (NpcSkillTreeDefs)serializer.Deserialize(new System.IO.StringReader(content));
                    foreach (var d in defs.Defs)
                    {
                        m_mapNpcSkillTreeDefs.Add(d.Name, d);
                    }
                }
                catch (Exception e)
                {
                    KLog.Err(string.Format("{0}\n{1}\n{2}", files[i], e.Message, e.InnerException));
                }
            }

            foreach (var d in m_mapNpcSkillTreeDefs)
            {
                NpcSkillTreeDef def = GetDef(d.Key);

                List<String> names = null;
                if (!m_mapGong2Tree.TryGetValue(def.Gong, out names))
                {
                    names = new List<String>();
                    m_mapGong2Tree[def.Gong] = names;
                }

                names.Add(def.Name);
            }
        }

        /// <summary>
        /// Logs and returns null for unknown names. Parent chains resolve recursively, so a tree's
        /// parent is merged before the tree itself, and _Init marks the returned object as merged.
        /// </summary>
        public NpcSkillTreeDef GetDef(string name)
        {
            if (!m_mapNpcSkillTreeDefs.ContainsKey(name))
            {
                KLog.Err("cant find treedef:" + name);
                return null;
            }
            var def = m_mapNpcSkillTreeDefs[name];

            if (!def._Init)
            {
                NpcSkillTreeDef parent = NpcSkillTreeDef._Base;
                if (!string.IsNullOrEmpty(def.Parent))
                    parent = GetDef(def.Parent);

                def = GameUlt.InheritClass(def, parent);
                def._Init = true;
            }

            return def;
        }
    }
}
