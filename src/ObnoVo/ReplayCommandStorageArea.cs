/*
 * Replay record of a storage area's excluded item labels. It stores the area ID and the label
 * list, and on playback replaces the area's exclusions with that list.
 */
using System.IO;
using System.Collections.Generic;
using System;
using UnityEngine;
using ObnoVo;

namespace ObnoVo
{
    //仓储添加过滤
    public class ReplayCommandStorageArea : ReplayData
    {
        AreaStorage area;
        List<g_emItemLable> labes = new List<g_emItemLable>();


        public ReplayCommandStorageArea()
        {
        }

        public ReplayCommandStorageArea(AreaStorage a, List<g_emItemLable> l)
            : base(g_emReplayDataType.StorageArea)
        {
            area = a;
            labes = l;
        }

        public override void Do()
        {
            // The whole set is replaced rather than merged, and CleanExcludeItems runs afterwards
            // so the area reacts to the new exclusions. A null list leaves the area untouched.
            if (labes != null)
            {
                area.ExcludeItemLable.Clear();
                foreach (var l in labes)
                    area.ExcludeItemLable.Add((int)l);
                area.CleanExcludeItems();
            }
        }

        protected override void OnRead(BinaryReader br)
        {
            area = AreaMgr.Instance.FindAreaByID(br.ReadInt32()) as AreaStorage;
            // Layout is the area ID, the label count, then one int per label. Labels read from the
            // stream are appended to the list created with the object.
            int count = br.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                labes.Add((g_emItemLable)br.ReadInt32());
            }
        }

        protected override void OnWrite(BinaryWriter bw)
        {
            bw.Write(area.ID);
            bw.Write(labes.Count);
            for (int i = 0; i < labes.Count; i++)
                bw.Write((int)labes[i]);
        }
    }
}
