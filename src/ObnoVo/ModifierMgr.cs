/*
 * Loads modifier definitions from XML, resolves their inheritance when first requested, and
 * generates definitions for NPC features and experiences under "_F_" and "_E_" prefixed names. It
 * creates modifier instances by class name and keeps a registry of live modifiers under increasing
 * IDs. The registry and the next ID are written in Save and replaced in Load.
 */
using ObnoVo.Modifier;
using ObnoVo.SaveLoad;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace ObnoVo
{
    public class ModifierMgr : IManagerModule
    {
        /// <summary>
        /// Next ID to hand out. It starts at 1 because a modifier ID of 0 means not yet registered.
        /// </summary>
        private int MID = 1;
        /// <summary>
        /// Definitions by name, including generated feature and experience definitions added later.
        /// </summary>
        private Dictionary<string, ModifierDef> m_mapModifierDefs = new Dictionary<string, ModifierDef>();
        private Dictionary<int, ModifierBase> m_mapModifiers = new Dictionary<int, ModifierBase>();
        public ModifierMgr()
        {
        }
        public static ModifierMgr Instance { get; private set; }
        /// <summary>
        /// Reads every .xml file under Settings/Modifiers, including subfolders, and skips empty
        /// files. Each file is parsed on its own, so an error is logged and the remaining files
        /// still load.
        /// </summary>
        public override void Init()
        {
            ModifierMgr.Instance = this;
            string[] files = Directory.GetFiles(GFileUtil.LocateFile("Settings/Modifiers"), "*.xml", SearchOption.AllDirectories);
            for (int i = 0; i < files.Length; i++)
            {
                string path = files[i];
                string text = GFileUtil.ReadTXT(path.Replace("\\", "/"), true);
                if (text.Length != 0)
                {
                    try
                    {
                        XmlSerializer xmlSerializer = new XmlSerializer(typeof(ModifierDefs));
                        ModifierDefs modifierDefs = (ModifierDefs)xmlSerializer.Deserialize(new StringReader(text));
                        foreach (ModifierDef current in modifierDefs.Defs)
                        {
                            // Dictionary.Add throws on a duplicate name, so a repeated name in a
                            // file stops loading the rest of that file's definitions at that
                            // point.
                            this.m_mapModifierDefs.Add(current.Name, current);
                        }
                    }
                    catch (Exception ex)
                    {
                        KLog.Err(string.Concat(new object[]
                        {
                            files[i],
                            "\n",
                            ex.Message,
                            "\n",
                            ex.InnerException
                        }));
                    }
                }
            }
        }

        /// <summary>
        /// Asserts that the name exists. On the first request, the definition is merged with its
        /// Parent (resolved recursively through GetDef), or with ModifierDef._Base when no parent
        /// is named, and then marked _Init.
        /// </summary>
        public ModifierDef GetDef(string name)
        {
            GException.G_Assert(this.m_mapModifierDefs.ContainsKey(name), name);
            ModifierDef modifierDef = this.m_mapModifierDefs[name];
            if (!modifierDef._Init)
            {
                ModifierDef parent = ModifierDef._Base;
                if (!string.IsNullOrEmpty(modifierDef.Parent))
                {
                    parent = this.GetDef(modifierDef.Parent);
                }
                modifierDef = GameUlt.InheritClass<ModifierDef>(modifierDef, parent, null);
                modifierDef._Init = true;
            }
            return modifierDef;
        }
        /// <summary>
        /// Returns the cached "_F_" definition for this feature if one exists. Otherwise it builds
        /// one from FeatureModifierBase, sets the name and source feature, merges in the feature's
        /// own ModifierDef (as the child) when present, and caches the result.
        /// </summary>
        public ModifierDef GetDefFromFeature(NpcFeatureDef feature)
        {
            string name = "_F_" + feature.Name;
            ModifierDef result;
            if (this.m_mapModifierDefs.TryGetValue(name, out result))
            {
                return result;
            }
            result = new ModifierDef();
            result = GameUlt.InheritClass<ModifierDef>(result, this.GetDef("FeatureModifierBase"), null);
            result.Name = name;
            result.FromFeature = feature.Name;
            if (feature.ModifierDef != null)
            {
                result = GameUlt.InheritClass<ModifierDef>(feature.ModifierDef, result, null);
            }
            this.m_mapModifierDefs[name] = result;
            return result;
        }
        /// <summary>
        /// Same as the feature version, but uses the "_E_" prefix and ExperienceModifierBase.
        /// </summary>
        public ModifierDef GetDefFromExperience(NpcExperienceDef experience)
        {
            string name = "_E_" + experience.Name;
            ModifierDef result;
            if (this.m_mapModifierDefs.TryGetValue(name, out result))
            {
                return result;
            }
            result = new ModifierDef();
            result = GameUlt.InheritClass<ModifierDef>(result, this.GetDef("ExperienceModifierBase"), null);
            result.Name = name;
            result.FromExperience = experience.Name;
            if (experience.ModifierDef != null)
            {
                result = GameUlt.InheritClass<ModifierDef>(experience.ModifierDef, result, null);
            }
            this.m_mapModifierDefs[name] = result;
            return result;
        }

        public ModifierBase NewModifier(string name)
        {
            ModifierDef def = this.GetDef(name);
            // The class is looked up in ObnoVo.Modifier by the def's ClassName, ignoring case. A
            // name that does not resolve throws instead of returning null.
            Type type = Type.GetType("ObnoVo.Modifier." + def.ClassName, true, true);
            ModifierBase modifier = (ModifierBase)Activator.CreateInstance(type);
            modifier.Init(def);
            return modifier;
        }
        public ModifierBase NewModifier(NpcFeatureDef feature)
        {
            ModifierDef def = this.GetDefFromFeature(feature);
            Type type = Type.GetType("ObnoVo.Modifier." + def.ClassName, true, true);
            ModifierBase modifier = (ModifierBase)Activator.CreateInstance(type);
            modifier.Init(def);
            return modifier;
        }
        public ModifierBase NewModifier(NpcExperienceDef experience)
        {
            ModifierDef def = this.GetDefFromExperience(experience);
            Type type = Type.GetType("ObnoVo.Modifier." + def.ClassName, true, true);
            ModifierBase modifier = (ModifierBase)Activator.CreateInstance(type);
            modifier.Init(def);
            return modifier;
        }

        public override void Destroy()
        {
            ModifierMgr.Instance = null;
        }
        /// <summary>
        /// Only modifiers bound to an owner (Mgr set) are saved, together with the next ID so new
        /// IDs keep increasing after a load.
        /// </summary>
        public override void Save(SL_GAME data)
        {
            data.Modifier = new SL_MODIFIERS();
            data.Modifier.data = new Dictionary<int, ModifierBase>();
            foreach (KeyValuePair<int, ModifierBase> current in this.m_mapModifiers)
            {
                if (current.Value.Mgr != null)
                {
                    data.Modifier.data.Add(current.Key, current.Value);
                }
            }
            data.Modifier.id = this.MID;
        }
        /// <summary>
        /// Replaces the whole registry and the ID counter with the saved ones.
        /// </summary>
        public override IEnumerator Load(SL_GAME data)
        {
            this.m_mapModifiers = data.Modifier.data;
            this.MID = data.Modifier.id;
            yield break;
        }

        public override void AfterLoad(SL_GAME data)
        {
        }
        /// <summary>
        /// A positive ID means the modifier is already registered, so calling this twice keeps its
        /// first ID. Example: with MID 5, the modifier gets 5 and MID becomes 6.
        /// </summary>
        public void RegisterModifier(ModifierBase modifier)
        {
            if (modifier.ID > 0)
            {
                return;
            }
            modifier.ID = this.MID++;
            this.m_mapModifiers[modifier.ID] = modifier;
        }
        public void UnRegisterModifier(ModifierBase modifier)
        {
            if (modifier != null)
            {
                this.m_mapModifiers.Remove(modifier.ID);
            }
        }
        /// <summary>
        /// Returns null when no modifier has this ID.
        /// </summary>
        public ModifierBase FindByID(int id)
        {
            ModifierBase result;
            this.m_mapModifiers.TryGetValue(id, out result);
            return result;
        }
    }
}
