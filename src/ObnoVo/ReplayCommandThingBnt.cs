/*
 * Replay record of a press on a thing's UI action button. It stores the selected thing and area as
 * IDs, the selection sort, and the button's position in that sort's button list. On playback it
 * calls Act on the same button, taken from the fight list when the fight flag is set.
 */
using System.IO;
using System.Collections.Generic;
using System;
using UnityEngine;
using ObnoVo;

namespace ObnoVo
{
    //对Thing的UI按钮进行操作
    public class ReplayCommandThingBnt : ReplayData
    {
        Thing thing;
        AreaBase area;
        int index;
        g_emSelectThingSort thingsort;
        bool fightbnt;

        public ReplayCommandThingBnt()
        {
        }

        public ReplayCommandThingBnt(Thing t, AreaBase a, g_emSelectThingSort sort, int i,bool _fightbnt = false)
            : base(g_emReplayDataType.ThingBnt)
        {
            thing = t;
            area = a;
            thingsort = sort;
            index = i;
            fightbnt = _fightbnt;
        }

        public override void Do()
        {
            // Any exception from the lookup or the action, such as an unknown sort key or an index
            // out of range, is logged and swallowed, so playback continues with the next record.
            try
            {
                if (false == fightbnt)
                {
                    List<ThingUIActionBntBase> buttons = ThingUICommandDefine.sThingUICommands[thingsort];
                    buttons[index].Act(thing, area);
                }
                else
                {
                    List<ThingUIActionBntBase> buttons = ThingUICommandDefine.sThingUIFightCommands[thingsort];
                    buttons[index].Act(thing, area);
                }
            }
            catch (Exception e)
            {
                KLog.Err(e.ToString());
            }
        }

        protected override void OnRead(BinaryReader br)
        {
            int id = br.ReadInt32();
            int aid = br.ReadInt32();
            thingsort = (g_emSelectThingSort)br.ReadInt32();
            index = br.ReadInt32();
            fightbnt = br.ReadBoolean();
            // An ID of -1 stands for no thing or no area, matching OnWrite. Every field is read
            // from the stream before any lookup.
            if (id != -1)
                thing = ThingMgr.Instance.FindThingByID(id);
            if (aid != -1)
                area = AreaMgr.Instance.FindAreaByID(aid);
        }

        protected override void OnWrite(BinaryWriter bw)
        {
            if (thing != null)
                bw.Write(thing.ID);
            else
                bw.Write(-1);
            if (area != null)
                bw.Write(area.ID);
            else
                bw.Write(-1);
            bw.Write((int)thingsort);
            bw.Write(index);
            bw.Write(fightbnt);
        }
    }
}
