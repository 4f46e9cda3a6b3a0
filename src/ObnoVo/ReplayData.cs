/*
 * Base of every replay record. It stamps the record with the world frame it was created on, and
 * Write and Read put that frame ahead of each subclass's own payload.
 */
using System.IO;
using UnityEngine;

namespace ObnoVo
{
    //Replay数据类型（资料类）
    public abstract class ReplayData
    {
        public g_emReplayDataType DataType
        {
            get;
            private set;
        }

        public int FrameCount
        {
            get;
            private set;
        }

        public ReplayData()
        {
        }

        /// <summary>
        /// Constructor used when recording. The parameterless constructor is used when reading,
        /// where FrameCount comes from the stream and DataType keeps its default because ReplayMgr
        /// reads the type itself.
        /// </summary>
        public ReplayData(g_emReplayDataType type)
        {
            DataType = type;
            FrameCount = WorldMgr.Instance.curWorld.FrameCount;
        }

        /// <summary>
        /// By default every record is accepted; subclasses may override this.
        /// </summary>
        public virtual bool Check()
        {
            return true;
        }

        public void Write(BinaryWriter bw)
        {
            bw.Write(FrameCount);
            OnWrite(bw);
        }

        public void Read(BinaryReader br)
        {
            FrameCount = br.ReadInt32();
            OnRead(br);
        }
        
        protected abstract void OnWrite(BinaryWriter bw);
        protected abstract void OnRead(BinaryReader br);
        public abstract void Do();
    }
}
