/*
 * Replay record that adds or removes a production task on a building. It is stored as the building
 * ID, the task index and a remove flag, so playback can repeat the same call on the same building.
 */
using System.IO;
using UnityEngine;
using ObnoVo;

namespace ObnoVo
{
    //改变建筑生产状态
    public class ReplayCommandBuildingProduce : ReplayData
    {
        int m_nBuildingID;
        int m_nTaskIndex;
        bool m_bIsRemove;

        public ReplayCommandBuildingProduce()
        {
        }

        public ReplayCommandBuildingProduce(int id, int index, bool remove)
            : base(g_emReplayDataType.BuildingProduce)
        {
            m_nBuildingID = id;
            m_nTaskIndex = index;
            m_bIsRemove = remove;
        }

        public override void Do()
        {
            // The building is looked up by ID only when the command runs, so it only has to exist
            // at that frame. Removal passes true as the second argument to RemoveTask.
            BuildingThing building = ThingMgr.Instance.FindThingByID(m_nBuildingID) as BuildingThing;
            if (m_bIsRemove)
                building.ProduceMachine.RemoveTask(m_nTaskIndex, true);
            else
                building.ProduceMachine.AddTask(m_nTaskIndex);
        }

        protected override void OnRead(BinaryReader br)
        {
            m_nBuildingID = br.ReadInt32();
            m_nTaskIndex = br.ReadInt32();
            m_bIsRemove = br.ReadBoolean();
        }

        protected override void OnWrite(BinaryWriter bw)
        {
            bw.Write(m_nBuildingID);
            bw.Write(m_nTaskIndex);
            bw.Write(m_bIsRemove);
        }
    }
}
