/*
 * Builds the UI action buttons for an NPC's magic abilities and caches one per magic name. The
 * constructor wires the base delegates: a button is valid only for a living, non-corpse,
 * player-owned NPC, and it is enabled only when the NPC can pay the ling, remaining-age and
 * practice-stage costs. When a command string is given, pressing the button toggles that command
 * on the NPC, and the pressed state and target position are read from the pending command.
 * GetBntData reads the magic definition from PracticeMgr and makes DoAct either enter
 * area-selection mode or add the command at once.
 */
using UnityEngine;
using System.Collections.Generic;
using ObnoVo;
using System;
public class NpcMagicBnt : ThingUIActionBntBase
{
    public NpcMagicBnt(string cmd = null, float ling = 0, float age = 0, float gong = 0) : base()
    {
        CMD = cmd;
        CostLing = ling;
        CostAge = age;
        CostGong = gong;
        IsVaild = CheckVaild;
        IsEnable = CheckEnable;
        // Both branches call DoAct when the button is pressed, and they read the field at press
        // time, so the DoAct that GetBntData assigns after construction is the one that runs.
        if (!string.IsNullOrEmpty(CMD))
        {
            Act = CMDAct;
            IsActed = CMDIsActed;
            GetTargetPos = CMDPos;
        }
        else
        {
            Act = (t, a) => DoAct(t, a);
        }
    }
    bool CheckVaild(Thing t, AreaBase a)
    {
        // Assumes t is an Npc.
        Npc npc = t as Npc;
        if (npc.IsDeath || npc.IsCorpse || !npc.IsPlayerThing)
        {
            return false;
        }
        return true;
    }
    bool CheckEnable(Thing t, AreaBase a)
    {
        Npc npc = t as Npc;
        Command command = npc.CheckCommandSingle(CMD);
        // An already queued command keeps the button enabled whatever the costs, so the player can
        // press it again to cancel.
        if (command != null)
        {
            return true;
        }
        // Remaining age is MaxAge minus Age: with MaxAge 100, Age 95 and CostAge 10, 5 < 10
        // disables the button.
        if (npc.LingV < CostLing || (npc.MaxAge - npc.Age) < CostAge || npc.PropertyMgr.Practice.StageValue < CostGong || !npc.CanDoMagic())
        {
            return false;
        }
        return OnCheckEnable(t, a);
    }
    void CMDAct(Thing t, AreaBase a)
    {
        Npc npc = t as Npc;
        Command command = npc.CheckCommandSingle(CMD);
        // Pressing the button toggles it: with no pending command it runs DoAct, otherwise it
        // removes the pending command.
        if (command == null)
        {
            DoAct(t, a);
        }
        else
        {
            npc.RemoveCommand(CMD, false);
        }
    }
    bool CMDIsActed(Thing t, AreaBase a)
    {
        Npc npc = t as Npc;
        return npc.CheckCommandSingle(CMD) != null;
    }
    Vector3 CMDPos(Thing t, AreaBase a)
    {
        Npc npc = t as Npc;
        Command command = npc.CheckCommandSingle(CMD);
        if (command == null)
        {
            // Falls back to the origin when no command is pending.
            return Vector3.zero;
        }
        return command.Pos;
    }
    public float CostLing;
    public float CostAge;
    public float CostGong;
    public string CMD;
    //自定义 Bnt 行为
    public System.Action<Thing, AreaBase> DoAct = (t, a) => { };

    //自定义的 排除不需要的 Bnt
    public Func<Thing, AreaBase, bool> OnCheckEnable = (t, a) => { return true; };
    /// <summary>
    /// One button is cached per magic name and shared by every NPC, so all per-NPC state comes from
    /// the Thing argument.
    /// </summary>
    static Dictionary<string, NpcMagicBnt> sMagicData = new Dictionary<string, NpcMagicBnt>();
    //根据神通生成对应的 Bnt
    public static NpcMagicBnt GetBntData(string magic)
    {
        NpcMagicBnt bnt = null;
        if(sMagicData.TryGetValue(magic,out bnt))
        {
            return bnt;
        }
        var demandDef = PracticeMgr.Instance.GetMagicDef(magic);
        bnt = new NpcMagicBnt(demandDef.CMD, demandDef.CostLing, demandDef.CostAge, demandDef.CostGong);
        // The button is stored in the cache before its display fields and delegates are filled in.
        sMagicData[magic] = bnt;
        bnt.Name = demandDef.DisplayName;
        bnt.Desc = demandDef.Desc;
        bnt.Icon = demandDef.Icon;
        bnt.DoAct = (t, a) =>
        {
            // Magic with a selection type hands the command, check flag and magic name to the
            // individual-command UI mode so the player can pick an area.
            if(demandDef.SelectType != g_emAreaSelectType.None)
            {
                var tmpData = new UIMainMenuListDef_Data()
                {
                    Icon = "res/ui/flag"
                };
                UILogicMgr.Instance.ChangeMode(g_emUILogicMode.IndividualCommand, tmpData, t, demandDef.SelectType, demandDef.CMD, demandDef.CheckFlag,magic);
            }
            else
            {
                Npc npc = t as Npc;
                // Any existing copy of the command is removed first, and the new command records
                // the magic name in WorkParam3.
                npc.RemoveCommand(demandDef.CMD, false);
                var cmd = npc.AddCommand(demandDef.CMD, npc);
                cmd.WorkParam3 = magic;
            }
        };
        // With an enable flag set, the button is disabled while the NPC carries that special flag.
        if (demandDef.EnableFlag != g_emNpcSpecailFlag.None)
        {
            bnt.OnCheckEnable = (t, a) =>
            {
                Npc npc = t as Npc;
                return !npc.HasSpecialFlag(demandDef.EnableFlag);
            };
        }
        return bnt;
    }
}
