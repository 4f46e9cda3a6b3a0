/*
 * Replay record that sets which plant a planting area grows, stored as the area ID and the plant
 * name.
 */
using System.IO;
using UnityEngine;
using ObnoVo;

namespace ObnoVo
{
    //改变种植区种植意向
    public class ReplayCommandPlantArea : ReplayData
    {
        AreaPlant area;
        string name;

        public ReplayCommandPlantArea()
        {
        }

        public ReplayCommandPlantArea(AreaPlant a, string n)
            : base(g_emReplayDataType.PlantArea)
        {
            area = a;
            name = n;
        }

        public override void Do()
        {
            area.PlantName = name;
        }

        protected override void OnRead(BinaryReader br)
        {
            // The area is looked up when the record is read, not when it runs, so it must already
            // exist then.
            area = AreaMgr.Instance.FindAreaByID(br.ReadInt32()) as AreaPlant;
            name = br.ReadString();
        }

        protected override void OnWrite(BinaryWriter bw)
        {
            bw.Write(area.ID);
            bw.Write(name);
        }
    }
}
