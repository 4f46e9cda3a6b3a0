/*
 * Replay record of a UI logic mode change. It captures the mode and up to three arguments as one
 * int and two strings, writes them in a fixed order, and on playback calls UILogicMgr.ChangeMode
 * with the arguments that mode expects.
 */
using System.IO;
using UnityEngine;
using ObnoVo;

namespace ObnoVo
{
    //更改模式
    public class ReplayCommandChangeMode : ReplayData
    {
        g_emUILogicMode Mode;
        int nP1;
        string szP1 = string.Empty;
        string szP2 = string.Empty;

        public ReplayCommandChangeMode()
        {
        }

        public ReplayCommandChangeMode(g_emUILogicMode m, params object[] objs)
            : base(g_emReplayDataType.ChangeMode)
        {
            Mode = m;
            // Command and Area modes require an int in objs[0], or the unboxing cast throws. In
            // Build mode, objs[0] is a name string, objs[1] a ThingDef kept by its name and
            // objs[2] a Thing kept by its ID. Missing or null extras leave the empty-string and
            // zero defaults.
            if (Mode == g_emUILogicMode.Command || Mode == g_emUILogicMode.Area)
                nP1 = (int)objs[0];
            if (Mode == g_emUILogicMode.Build && objs.Length > 0)
            {
                szP1 = (string)objs[0];
                if (objs.Length > 1 && objs[1] != null)
                    szP2 = (objs[1] as ThingDef).Name;
                if (objs.Length > 2 && objs[2] != null)
                    nP1 = (objs[2] as Thing).ID;
            }
        }

        public override void Do()
        {
            if (Mode == g_emUILogicMode.Build && szP1 != string.Empty)
            {
                Thing relyThing = null;
                // An ID of zero or less means there is no thing to rely on. The def name is
                // resolved as an Item def at playback time.
                if (nP1 > 0)
                    relyThing = ThingMgr.Instance.FindThingByID(nP1);
                ThingDef def = null;
                if (!string.IsNullOrEmpty(szP2))
                    def = ThingMgr.Instance.GetDef(g_emThingType.Item, szP2);

                UILogicMgr.Instance.ChangeMode(Mode, null, szP1, def, relyThing);
            }
            else if (Mode == g_emUILogicMode.Build)
                UILogicMgr.Instance.ChangeMode(Mode);
            else
                UILogicMgr.Instance.ChangeMode(Mode, null, nP1);
        }

        protected override void OnRead(BinaryReader br)
        {
            // All four fields are always stored, even the ones the mode does not use, so every
            // record of this type has the same layout.
            Mode = (g_emUILogicMode)br.ReadInt32();
            nP1 = br.ReadInt32();
            szP1 = br.ReadString();
            szP2 = br.ReadString();
        }

        protected override void OnWrite(BinaryWriter bw)
        {
            bw.Write((int)Mode);
            bw.Write(nP1);
            bw.Write(szP1);
            bw.Write(szP2);
        }
    }
}
