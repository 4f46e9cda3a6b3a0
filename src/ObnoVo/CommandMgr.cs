/*
 * Holds every live Command in two indexes: one by command type name, and one by owner thing ID and
 * then by type name. Init loads the type definitions from XML. AddCommand builds a command from a
 * definition, gives it the next ID, applies the Single and SingleInKind rules, and files it in
 * both indexes. Finishing a command does not take it out of the indexes; only Step removes
 * commands, and only those that are flagged or invalid.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace ObnoVo
{
    public class CommandMgr : IManagerModule
    {
        public static CommandMgr Instance { get; private set; }
        /// <summary>
        /// Next command ID. It starts at 100000, MakeNewCommand advances it, and it is saved and
        /// restored with the commands so new IDs continue after a load.
        /// </summary>
        int sID = 100000;

        public override bool PauseUpdate
        {
            get { return true; }
        }

        Dictionary<string, CommandTypeDef> m_mapCMDTypes = new Dictionary<string, CommandTypeDef>();

        /// <summary>
        /// 实物对应的命令集合
        /// </summary>
        Dictionary<int, Dictionary<string, List<Command>>> m_mapThingCommands = new Dictionary<int, Dictionary<string, List<Command>>>();

        /// <summary>
        /// 按类型保存的集合
        /// </summary>
        Dictionary<string, List<Command>> m_mapCommands = new Dictionary<string, List<Command>>();

        /// <summary>
        /// Scratch list that Step fills and then clears, so the per-type lists are not changed
        /// while they are being enumerated.
        /// </summary>
        List<Command> lisRemoves = new List<Command>();

        /// <summary>
        /// Reads every .xml under Settings/CommandDef, including subfolders. An empty file is
        /// skipped. A parse error or a repeated type Name (Dictionary.Add throws) is logged with
        /// the file path, loading moves on to the next file, and types already added from that file
        /// are kept.
        /// </summary>
        public override void Init()
        {
            Instance = this;
            string[] xmls = Directory.GetFiles(GFileUtil.LocateFile("Settings/CommandDef"), "*.xml", SearchOption.AllDirectories);

            for (int i = 0; i < xmls.Length; i++)
            {
                try
                {
                    string txt = GFileUtil.ReadTXT(xmls[i].Replace("\\", "/"));
                    if (txt.Length == 0)
                        continue;

                    var sSerializer = new XmlSerializer(typeof(CommandTypeDefs));
                    var retCD = sSerializer.Deserialize(new StringReader(txt)) as CommandTypeDefs;

                    foreach (var tType in retCD.types)
                        m_mapCMDTypes.Add(tType.Name, tType);
                }
                catch (Exception ex)
                {
                    KLog.Err(xmls[i] + "\n" + ex.ToString());
                }
            }

            KLog.Log(KLogLevel.LOG, "Load CMDTypes Count:" + m_mapCMDTypes.Count);
        }

        /// <summary>
        /// Flattens the per-type lists into one save list alongside the ID counter. The per-thing
        /// index is not stored, because loading rebuilds it from each command's m_nOwnerID.
        /// </summary>
        public SaveLoad.SL_CMDs GetSaveData()
        {
            var sl = new SaveLoad.SL_CMDs();
            sl.id = this.sID;

            foreach (var kPair in m_mapCommands)
            {
                foreach (var tCmd in kPair.Value)
                    sl.CMDs.Add(tCmd);
            }

            return sl;
        }

        /// <summary>
        /// Restores the counter and files each saved command through the private AddCommand. That
        /// path skips nulls and commands without a CommandType, and does not reapply the Single
        /// rules or assign new IDs.
        /// </summary>
        public void LoadSaveData(SaveLoad.SL_CMDs tdata)
        {
            sID = tdata.id;

            foreach (var cmd in tdata.CMDs)
                AddCommand(cmd as Command);
        }

        /// <summary>
        /// A command whose OnAfterLoad throws is logged and finished with false, and the pass goes
        /// on. The command is not taken out of the indexes here.
        /// </summary>
        public void AfterLoad()
        {
            foreach (var kPair in m_mapCommands)
            {
                foreach (var cmd in kPair.Value)
                {
                    try
                    {
                        cmd.OnAfterLoad();
                    }
                    catch (Exception e)
                    {
                        KLog.Err(e.ToString());
                        cmd.FinishCommand(false);
                    }
                }
            }
        }

        public void AfterLoad2()
        {
            foreach (var kPair in m_mapCommands)
            {
                foreach (var cmd in kPair.Value)
                {
                    try
                    {
                        cmd.OnAfterLoad2();
                    }
                    catch (Exception e)
                    {
                        KLog.Err(e.ToString());
                        cmd.FinishCommand(false);
                    }
                }
            }
        }

        /// <summary>
        /// Load-time filing. Every command goes into the type index, but only commands with a
        /// nonzero m_nOwnerID go into the owner index.
        /// </summary>
        void AddCommand(Command cmd)
        {
            if (cmd == null || string.IsNullOrEmpty(cmd.CommandType))
                return;

            if (!m_mapCommands.ContainsKey(cmd.CommandType))
                m_mapCommands[cmd.CommandType] = new List<Command>();
            m_mapCommands[cmd.CommandType].Add(cmd);

            if (cmd.m_nOwnerID != 0)
            {
                int thingid = cmd.m_nOwnerID;
                if (!m_mapThingCommands.ContainsKey(thingid))
                    m_mapThingCommands[thingid] = new Dictionary<string, List<Command>>();
                var dic = m_mapThingCommands[thingid];

                if (!dic.ContainsKey(cmd.CommandType))
                    dic[cmd.CommandType] = new List<Command>();
                dic[cmd.CommandType].Add(cmd);
            }
        }


        public CommandTypeDef GetDef(string classname)
        {
            GException.G_Assert(m_mapCMDTypes.ContainsKey(classname));
            return m_mapCMDTypes[classname];
        }

        /// <summary>
        /// Resolves the definition's Class inside the ObnoVo namespace, ignoring case. Type.GetType
        /// with throwOnError set throws if no such class exists.
        /// </summary>
        Command MakeNewCommand(string classname)
        {
            GException.G_Assert(m_mapCMDTypes.ContainsKey(classname), classname);
            CommandTypeDef type = m_mapCMDTypes[classname];

            var clz = System.Type.GetType("ObnoVo." + type.Class, true, true);

            Command tmpCmd = (Command)Activator.CreateInstance(clz);
            tmpCmd.CommandType = classname;
            tmpCmd.ID = sID++;
            tmpCmd.InitParam(type);
            return tmpCmd;
        }

        /// <summary>
        /// Returns null for an invalid thing. Init runs before the Single checks, so a refused
        /// command has already used up an ID and been initialised before it is dropped.
        /// </summary>
        public Command AddCommand(string type, Thing thing, params object[] objs)
        {
            if (!thing.IsValid)
                return null;

            Command cmd = MakeNewCommand(type);
            cmd.Init(thing, objs);

            if (!m_mapThingCommands.ContainsKey(thing.ID))
                m_mapThingCommands[thing.ID] = new Dictionary<string, List<Command>>();
            var dic = m_mapThingCommands[thing.ID];
            if (!dic.ContainsKey(type))
                dic[type] = new List<Command>();

            // Single: only the first command of this type on the thing is checked. If that command
            // is valid and not OnlyWorkOn, it is finished and the new one is added beside it. If
            // it is OnlyWorkOn, the new command is refused.
            if (cmd.def.Single > 0)
            {
                if (dic[type].Count > 0)
                {
                    Command cmdEx = dic[type][0];
                    if (cmdEx.IsValid())
                    {
                        if (!dic[type][0].OnlyWorkOn)
                            dic[type][0].FinishCommand(true);
                        else
                            return null;
                    }
                }
            }
            // SingleInKind: finishes every command on this thing whose definition Kind matches the
            // new one, across all types, including one that was already finished just above.
            if (cmd.def.SingleInKind > 0)
            {
                foreach (var kPair in dic)
                {
                    for (int i = 0; i < kPair.Value.Count; ++i)
                    {
                        var tCmd = kPair.Value[i];
                        if (tCmd.def.Kind == cmd.def.Kind)
                            tCmd.FinishCommand(true);
                    }
                }
            }

            dic[type].Add(cmd);

            if (!m_mapCommands.ContainsKey(type))
                m_mapCommands[type] = new List<Command>();
            m_mapCommands[type].Add(cmd);

            cmd.SetIcon();

            return cmd;
        }

        /// <summary>
        /// 删除实物身上的CMD
        /// </summary>
        public void RemoveCommandByThing(Thing t, string type = null, bool debug = false)
        {
            // Finishes all of the thing's commands when type is null or empty, otherwise only that
            // type. A thing or type with no entry does nothing. The commands stay indexed until
            // Step removes them.
            Dictionary<string, List<Command>> dic = null;
            if (!m_mapThingCommands.TryGetValue(t.ID, out dic) || dic == null)
                return;
            if (string.IsNullOrEmpty(type))
            {
                foreach (KeyValuePair<string, List<Command>> kPair in dic)
                {
                    if (kPair.Value != null)
                    {
                        foreach (var cmd in kPair.Value)
                            cmd.FinishCommand(true, debug);
                    }
                }
            }
            else
            {
                List<Command> list = null;
                if (!dic.TryGetValue(type, out list) || list == null)
                    return;

                foreach (Command cmd in list)
                    cmd.FinishCommand(true, debug);
            }
        }


        /// <summary>
        /// Linear search through every type list. An ID of zero or less returns null at once.
        /// </summary>
        public Command FindCommandByID(int id, int thingid = 0)
        {
            if (id <= 0)
                return null;

            foreach (KeyValuePair<string, List<Command>> kPair in m_mapCommands)
            {
                Command tCmd = kPair.Value.Find(c=>c.ID==id);
                if (tCmd != null)
                    return tCmd;

            }

            return null;
        }

        /// <summary>
        /// 实物身上有没有对应的命令
        /// </summary>
        public List<Command> CheckCommand(string type, Thing t, bool checkcount = false)
        {
            // Unless checkcount is set, a thing that isn't Actable yields null. The returned list
            // is the index's own list, so changing it changes the index.
            if(!checkcount)
            {
                if(!t.Actable)
                    return null;
            }

            Dictionary<string, List<Command>> chk;
            if (!m_mapThingCommands.TryGetValue(t.ID, out chk))
                return null;
            List<Command> cmd;
            if (!chk.TryGetValue(type, out cmd))
                return null;

            return cmd;
        }

        public Dictionary<string, List<Command>> GetCommandsAtThing(Thing t)
        {
            Dictionary<string, List<Command>> chk;
            if (!m_mapThingCommands.TryGetValue(t.ID, out chk))
                return null;

            return chk;
        }


        /// <summary>
        /// 找实物上的命令
        /// </summary>
        public Command FindCommandAtThing(string type, Thing t, Npc npc)
        {
            // Returns the first command in list order that the NPC passes with CheckCouldBeFind
            // and that isn't ActDisable.
            List<Command> chk = CheckCommand(type, t);
            if (chk == null || !t.Actable)
                return null;

            for (int i=0; i<chk.Count; ++i)
            {
                Command cmd = chk[i];
                if (cmd == null || !cmd.CheckCouldBeFind(npc) || cmd.ActDisable)
                    continue;
                return cmd;
            }

            return null;
        }

        /// <summary>
        /// 找一定范围内的命令
        /// </summary>
        public List<Command> FindCommandList(string type, int key, int R, Npc npc, int count = 0, Func<Command, bool> con = null, bool checkstory = true)
        {

            // Returns null when the type was never filed, and an empty list when nothing passed
            // the filters.
            List<Command> cmds = new List<Command>();
            if (!m_mapCommands.TryGetValue(type, out cmds))
                return null;

            List<Command> fires = new List<Command>();
            for (int i = 0; i < cmds.Count; ++i)
            {
                Command cmd = cmds[i];
                // Skips null, invalid and ActDisable commands. Also skips commands whose owner
                // isn't Actable (unless DisCheckAct is set) or, when checkstory is true, has a
                // nonzero StoryCMD.
                if (cmd == null || !cmd.IsValid() || cmd.ActDisable || (cmd.OwnerThing != null && (!cmd.DisCheckAct && !cmd.OwnerThing.Actable || (checkstory && cmd.OwnerThing.StoryCMD != 0))))
                    continue;
                int sqrR = GridMgr.Inst.sqrDistance(key, cmd.OwnerThing.Key);
                if (sqrR > R * R)
                    continue;
                if (cmd.OwnerThing != null)
                {
                    sqrR -= (cmd.OwnerThing.Priority - 1) * 10000;
                }

                if (con == null || con(cmd))
                {

                    if (cmd.CheckCouldBeFind(npc))
                    {
                        fires.Add(cmd);

                        // A positive count caps the result; for example, count 3 stops the search
                        // at the third accepted command. Zero or less collects every match, kept
                        // in list order.
                        if(count>0)
                        {
                            if(--count<=0)
                                return fires;
                        }
                    }
                }
            }

            return fires;
        }


        public bool HasCommand(string type)
        {
            List<Command> cmds = new List<Command>();
            if (!m_mapCommands.TryGetValue(type, out cmds))
                return false;
            return cmds.Count > 0;
        }

        /// <summary>
        /// Picks the lowest score within squared distance R*R. The score is the squared distance,
        /// minus 10,000,000 for each owner Priority above 1, plus sqraddtion(cmd), minus 1,000,000
        /// for each command Priority. For example, distance 5 with owner Priority 2 scores 25 -
        /// 10,000,000. A command at distance 0 with owner Priority 1 and command Priority 3 scores
        /// -3,000,000, so the first one wins.
        /// </summary>
        public Command FindCommand(string type, int key, int R, Npc npc, Func<Command, bool> con = null, Func<Command, int> sqraddtion = null, bool mustplayerthing = false, bool nocheckcould = false, bool checkstory = true, bool tryfind = false)
        {
            List<Command> cmds = new List<Command>();
            if (!m_mapCommands.TryGetValue(type, out cmds))
                return null;

            float minSQR = float.MaxValue;
            Command bestCmd = null;
            int furthertry = 0;
            for (int i = 0; i < cmds.Count; ++i)
            {
                Command cmd = cmds[i];
                if (cmd == null || !cmd.IsValid() || (cmd.OwnerThing != null && (!cmd.DisCheckAct && !cmd.OwnerThing.Actable || (checkstory && cmd.OwnerThing.StoryCMD > 0))))
                    continue;
                if (mustplayerthing && !cmd.OwnerThing.IsPlayerThing)
                    continue;
                int sqrR = GridMgr.Inst.sqrDistance(key, cmd.OwnerThing.Key);
                if (sqrR > R * R)
                    continue;
                if (cmd.OwnerThing != null)
                {
                    sqrR -= (cmd.OwnerThing.Priority - 1) * 10000000;
                }
                if (sqraddtion != null)
                    sqrR += sqraddtion(cmd);
                sqrR -= cmd.Priority * 1000000;
                // The con filter and CheckCouldBeFind (unless nocheckcould is set) run only for a
                // candidate that beats the best score so far. On a tie, the earlier command is
                // kept.
                if (sqrR < minSQR)
                {
                    if (con == null || con(cmd))
                    {
                        if (nocheckcould || cmd.CheckCouldBeFind(npc))
                        {
                            minSQR = sqrR;
                            bestCmd = cmd;
                            ++furthertry;
                        }
                    }
                }
                // Stops after the 101st accepted improvement and returns the best command found up
                // to that point.
                if (furthertry > 100)
                    break;
            }
            return bestCmd;
        }

        /// <summary>
        /// Collects commands flagged m_bDebugRemove, or invalid and not OnlyWorkOn, and finishes
        /// any that are not yet finished. DoRemove runs afterwards because it changes the lists
        /// being enumerated.
        /// </summary>
        public override void Step(float dt)
        {
            foreach (var kPair in m_mapCommands)
            {
                foreach (var cmd in kPair.Value)
                {
                    if (cmd.m_bDebugRemove || (!cmd.IsValid() && !cmd.OnlyWorkOn))
                    {
                        if (!cmd.m_bFinished)
                            cmd.FinishCommand(true);

                        lisRemoves.Add(cmd);
                    }

                }
            }

            for (int i = 0; i < lisRemoves.Count; ++i)
                DoRemove(lisRemoves[i]);

            lisRemoves.Clear();

        }


        /// <summary>
        /// Adds to the CMD space thing at this grid key, creating that thing if there is none. If
        /// CheckCommandSingle returns a command for this name, nothing is added and null is
        /// returned.
        /// </summary>
        public Command AddSingleCMD(string name, int key, params object[] objs)
        {
            SpaceThing cmdthing = World.Instance.map.Things.GetThingAtGrid(key, g_emThingType.CMD) as SpaceThing;
            if (cmdthing != null)
            {
                Command acmd = cmdthing.CheckCommandSingle(name);
                if (acmd != null)
                    return null;
            }

            if (cmdthing == null)
                cmdthing = ThingMgr.Instance.AddCMDThing(key, WorldMgr.Instance.curWorld.map);

            Command cmd = cmdthing.AddSpaceCommand(name, objs);

            return cmd;
        }

        /// <summary>
        /// Removes an emptied type list and then an emptied thing entry, so a thing keeps an
        /// owner-index key only while it has commands listed. ThingHaveCommand relies on this.
        /// </summary>
        void DoRemove(Command cmd)
        {
            if (cmd.OwnerThing != null && m_mapThingCommands.ContainsKey(cmd.OwnerThing.ID) && m_mapThingCommands[cmd.OwnerThing.ID].ContainsKey(cmd.CommandType))
            {
                m_mapThingCommands[cmd.OwnerThing.ID][cmd.CommandType].Remove(cmd);
                if (m_mapThingCommands[cmd.OwnerThing.ID][cmd.CommandType].Count == 0)
                {
                    m_mapThingCommands[cmd.OwnerThing.ID].Remove(cmd.CommandType);
                    if (m_mapThingCommands[cmd.OwnerThing.ID].Count == 0)
                        m_mapThingCommands.Remove(cmd.OwnerThing.ID);
                }
            }


            if (m_mapCommands.ContainsKey(cmd.CommandType))
                m_mapCommands[cmd.CommandType].Remove(cmd);
        }


        /// <summary>
        /// A thing with no locks and a Count of zero has its commands finished first. They stay
        /// filed until the next Step, so this same call can still return true.
        /// </summary>
        public bool ThingHaveCommand(Thing t)
        {
            if (t.Lock.LockCount == 0 && t.Count == 0)
                RemoveCommandByThing(t);
            return m_mapThingCommands.ContainsKey(t.ID);
        }


        public string GetDebugLog()
        {
            string ret = "CMDS:" + "\n";
            foreach (var kPair in m_mapCommands)
            { 
                string key = kPair.Key;
                ret += key + ":" + "\n";
                foreach (var tCmd in kPair.Value)
                    ret += tCmd.GetDebugLog() + "\n";
            }
            return ret;
        }

        public override void Destroy()
        {
            Instance = null;
        }
    }
}
