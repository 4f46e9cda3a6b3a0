/*
 * Lazily built singleton that loads every XML file under Settings/Npc/Funs, including subfolders,
 * into FunDefs keyed by Name. Each def is then merged with its parent chain, or with FunDef._Base
 * when it has no parent. CreateFun builds the runtime FunBase, or a subclass named by the def's
 * Class.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace ObnoVo
{
    /// <summary>
    /// 娱乐定义(Settings/Npc/Funs)，人物从中选择消遣
    /// </summary>
    public class FunDefine
    {
        static FunDefine sInstance;
        public static FunDefine Instance
        {
            get
            {
                if (sInstance == null)
                    sInstance = new FunDefine();
                return sInstance;
            }
        }

        public Dictionary<string, FunDef> FunDefs = new Dictionary<string, FunDef>();

        FunDefine()
        {
            string[] files = Directory.GetFiles(GFileUtil.LocateFile("Settings/Npc/Funs"), "*.xml", SearchOption.AllDirectories);
            for (int i = 0; i < files.Length; i++)
            {
                string xml = GFileUtil.ReadTXT(files[i].Replace("\\", "/"), true);
                // Empty files are skipped without an error.
                if (xml.Length == 0)
                    continue;
                try
                {
                    XmlSerializer xs = new XmlSerializer(typeof(FunDefs));
                    FunDefs defs = (FunDefs)xs.Deserialize(new StringReader(xml));
                    foreach (FunDef d in defs.Funs)
                        FunDefs.Add(d.Name, d);
                }
                catch (Exception e)
                {
                    KLog.Err(files[i] + "\n" + e.ToString());
                }
            }
            List<string> names = new List<string>(FunDefs.Keys);
            foreach (string name in names)
                FunDefs[name] = GetDef(name);
        }

        /// <summary>
        /// Recursive: the parent is resolved before InheritClass merges it into the child, and
        /// _Init marks the result so it is not merged again.
        /// </summary>
        FunDef GetDef(string name)
        {
            FunDef def = FunDefs[name];
            if (!def._Init)
            {
                FunDef parent = FunDef._Base;
                if (!string.IsNullOrEmpty(def.Parent))
                    parent = GetDef(def.Parent);
                def = GameUlt.InheritClass<FunDef>(def, parent);
                def._Init = true;
            }
            return def;
        }

        //按定义的Class创建，缺省为FunBase
        public FunBase CreateFun(string name)
        {
            // The name must be a loaded key, or the indexer throws KeyNotFoundException.
            FunDef def = FunDefs[name];
            FunBase fun = null;
            if (!string.IsNullOrEmpty(def.Class))
            {
                // Class is resolved inside the ObnoVo namespace. An unknown type or one not
                // derived from FunBase falls back to FunBase, and Activator needs a parameterless
                // constructor.
                Type t = Type.GetType("ObnoVo." + def.Class);
                if (t != null && typeof(FunBase).IsAssignableFrom(t))
                    fun = (FunBase)Activator.CreateInstance(t);
            }
            if (fun == null)
                fun = new FunBase();
            fun.FunDef = def;
            return fun;
        }
    }
}
