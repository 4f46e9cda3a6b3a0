/*
 * Records player commands to a replay file and plays them back frame by frame. While recording,
 * the file starts with a header holding the seed, a version and the save name, and each command is
 * then appended as its type, its frame number and its payload. While playing, Step reads records
 * one at a time and runs every record whose frame equals the world's current frame. Stop closes
 * the file and returns to the Stop state, and StartRecord only works from Stop.
 */
using System.IO;
using System;
using UnityEngine;
using ObnoVo;

namespace ObnoVo
{
    public class ReplayMgr : IManagerModule
    {
        //单例
        public static ReplayMgr Instance
        {
            get;
            private set;
        }
        //状态-没有使用、录制、演示
        public ReplayState State
        {
            get;
            private set;
        }
        //种子
        public int Seed
        {
            get;
            private set;
        }

        public ReplayHead Head
        {
            get;
            private set;
        }

        /// <summary>
        /// Always the current world, read fresh on each access.
        /// </summary>
        private World world
        {
            get { return WorldMgr.Instance.curWorld; }
        }

        private Stream m_cStream;
        private BinaryReader m_binReader;
        private BinaryWriter m_binWriter;

        /// <summary>
        /// The record already read but not yet run; null means the next record has not been read.
        /// </summary>
        private ReplayData NextCMD;

        //状态-没有使用、录制、演示
        public enum ReplayState
        {
            Stop,
            Recording,
            Playing,
        }

        //初始化
        public override void Init()
        {
            Instance = this;
            State = ReplayState.Stop;
        }

        //开始录制
        public void StartRecord()
        {
            // A second call while recording or playing is ignored.
            if (State != ReplayState.Stop)
                return;
            State = ReplayState.Recording;
            Directory.CreateDirectory(GFileUtil.LocateFile(string.Format("/replay")));
            // The local time text is made safe for a file name by replacing slashes and colons;
            // the exact name depends on the machine's date format.
            string t = DateTime.Now.ToLocalTime().ToString();
            t = t.Replace('/', '-');
            t = t.Replace(':', '_');
            DoCreate(GFileUtil.LocateFile(string.Format("/replay/replay-{0}.replay", t)));

            Head = new ReplayHead();
            // Version is written as 0. The seed comes from GameMain, so GameMain.Instance must
            // already exist.
            Head.SetParam(ReplayMgr.emHeadData.Seed, GameMain.Instance.Seed);
            Head.SetParam(ReplayMgr.emHeadData.Version, 0);
            Head.LoadFile = GameWatch.Instance.LoadFile;
            Head.Write(m_binWriter);
        }

        //开始播放
        public bool StartPlay(string name)
        {
            // Returns false when the file is missing or empty, and the state stays unchanged in
            // that case.
            if (!DoOpen(name))
                return false;
            State = ReplayState.Playing;

            Head = new ReplayHead();
            Head.Read(m_binReader);
            return true;
        }

        //开始播放时
        private bool DoOpen(string name)
        {
            // The name is passed without folder or extension: "run1" becomes /replay/run1.replay
            // before being passed to GFileUtil.LocateFile.
            name = GFileUtil.LocateFile(string.Format("/replay/{0}.replay", name));
            if (!File.Exists(name))
                return false;
            m_cStream = File.Open(name, FileMode.Open);
            if (m_cStream == null || m_cStream.Length == 0)
                return false;
            m_binReader = new BinaryReader(m_cStream);
            return true;
        }

        //录制时
        private void DoCreate(string path)
        {
            m_cStream = File.Open(path, FileMode.Create);
            m_binWriter = new BinaryWriter(m_cStream);
        }

        //录制（将数据记录在文件中）
        public void RecordCMD(ReplayData data)
        {
            // Ignored unless recording, so callers can record unconditionally. The type goes first
            // because MakeNext reads it to choose which class parses the rest.
            if (State != ReplayState.Recording)
                return;

            m_binWriter.Write((int)data.DataType);
            data.Write(m_binWriter);
        }

        //停止录制或播放
        public void Stop()
        {
            if (State == ReplayState.Stop)
                return;
            State = ReplayState.Stop;

            // Only one of the writer and the reader exists, depending on whether this was a
            // recording or a playback.
            if (m_binWriter != null)
            {
                m_binWriter.Close();
                m_binWriter = null;
            }
            if (m_binReader != null)
            {
                m_binReader.Close();
                m_binReader = null;
            }
            m_cStream.Close();
            m_cStream = null;
        }

        //每帧走逻辑
        public override void Step(float dt)
        {
            // Example: if the next record is stamped frame 120, nothing runs until
            // world.FrameCount reaches 120. Then that record and every following record stamped
            // 120 run in file order within this one step.
            if (State != ReplayState.Playing)
                return;

            if (NextCMD == null)
                MakeNext();

            // With no record left, because the file ended or the type was unknown, playback ends.
            if (NextCMD == null)
            {
                State = ReplayState.Stop;
                return;
            }

            while (NextCMD != null && NextCMD.FrameCount == world.FrameCount)
            {
                NextCMD.Do();
                MakeNext();
                if (NextCMD == null)
                    break;
            }
        }

        //取下一个命令
        private bool MakeNext()
        {
            // The record being replaced must not be stamped later than the current frame, which
            // means it was already due.
            GException.G_Assert(NextCMD == null || NextCMD.FrameCount <= world.FrameCount);

            NextCMD = null;
            // At the end of the stream the file is closed through Stop, and playback ends.
            if (m_binReader.BaseStream.Position >= m_binReader.BaseStream.Length)
            {
                Stop();
                return false;
            }

            // Each type value maps to the class that knows its payload layout. An unknown value
            // leaves NextCMD null and reads nothing more, so playback ends in Step.
            switch ((g_emReplayDataType)m_binReader.ReadInt32())
            {
                case g_emReplayDataType.MouseOnMap:
                    NextCMD = new ReplayCommandMouseOnMap();
                    break;
                case g_emReplayDataType.ChangeMode:
                    NextCMD = new ReplayCommandChangeMode();
                    break;
                case g_emReplayDataType.BuildingProduce:
                    NextCMD = new ReplayCommandBuildingProduce();
                    break;
                case g_emReplayDataType.ThingBnt:
                    NextCMD = new ReplayCommandThingBnt();
                    break;
                case g_emReplayDataType.NpcJob:
                    NextCMD = new ReplayCommandNpcJob();
                    break;
                case g_emReplayDataType.SchoolPlan:
                    NextCMD = new ReplayCommandSchoolPlan();
                    break;
                case g_emReplayDataType.PlantArea:
                    NextCMD = new ReplayCommandPlantArea();
                    break;
                case g_emReplayDataType.StorageArea:
                    NextCMD = new ReplayCommandStorageArea();
                    break;
            }
            if (NextCMD == null)
                return false;
            NextCMD.Read(m_binReader);
            return true;
        }

        //销毁
        public override void Destroy()
        {
            Stop();
            Instance = null;
        }

        //头
        public class ReplayHead
        {
            /// <summary>
            /// Sized by _count, so adding an entry before _count makes the header longer, and files
            /// written with a different count no longer line up.
            /// </summary>
            public int[] Params = new int[(uint)emHeadData._count];
            public string LoadFile = string.Empty;

            public int GetParam(emHeadData e)
            {
                return Params[(uint)e];
            }

            public void SetParam(emHeadData e, int value)
            {
                Params[(uint)e] = value;
            }

            /// <summary>
            /// Layout is each parameter as an int in enum order, then the save name as a string,
            /// with null written as empty.
            /// </summary>
            public void Write(BinaryWriter bw)
            {
                for (int i = 0; i < Params.Length; ++i)
                    bw.Write(Params[i]);
                bw.Write(LoadFile == null ? string.Empty : LoadFile);
            }

            public void Read(BinaryReader br)
            {
                for (int i = 0; i < Params.Length; ++i)
                    Params[i] = br.ReadInt32();
                LoadFile = br.ReadString();
            }
        }

        /// <summary>
        /// Indexes into Params; _count is the number of header entries, which is 2 here.
        /// </summary>
        public enum emHeadData : uint
        {
            Seed = 0,
            Version,
            _count,
        }
    }
}
