/*
 * A formation building with four states. OpenCMD from Close queues a simple action command and
 * waits in WaitOpen; from WaitClose, it finishes the pending close command and goes straight to
 * Open. CloseCMD mirrors this from Open and WaitOpen. Open and Close perform the switch and notify
 * the view. While open, OnStep closes the formation after 60 of non-fighting time and casts fabao
 * from the bag in rounds. State, FireDt and CMDID are saved in nP1, fP1 and nP2.
 */
using ObnoVo.Fight;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
    public class BuildingHelperZhen : BuildingHelperBase
    {
        /// <summary>
        /// OpenCMD and CloseCMD compare states by order, Close &lt; WaitClose &lt; Open &lt;
        /// WaitOpen, so reordering these members changes their behaviour.
        /// </summary>
        public enum ZhenState
        {
            Close,
            WaitClose,
            Open,
            WaitOpen,
        }
        public ZhenState State { get; private set; }

        /// <summary>
        /// Time accumulated toward the next casting round; saved and restored.
        /// </summary>
        private float FireDt = 0;
        /// <summary>
        /// Non-fighting time while open, reset only by Close, so the 60 limit counts total idle
        /// time rather than one unbroken stretch. It is not saved and restarts at 0 after loading.
        /// </summary>
        private float BackDt = 0;
        /// <summary>
        /// ID of the queued open or close command; Open and Close set it back to 0.
        /// </summary>
        private int CMDID = 0;

        public override void OnGetSaveData(SL_Building data)
        {
            data.nP1 = (int)State;
            data.fP1 = FireDt;
            data.nP2 = CMDID;
        }

        public override void OnLoadSaveData(SL_Building data)
        {
            FireDt = data.fP1;
            State = (ZhenState)data.nP1;
            CMDID = data.nP2;
        }

        public override void OnAfterLoad(SL_Building data)
        {
        }

        public void OpenCMD()
        {
            if (State >= ZhenState.Open)
            {
                return;
            }
            if (State == ZhenState.Close)
            {
                CommandSimpleAction cmd = Building.AddSimpleActionCommand(4, "assemble", "开启阵法", "ZhenOpen", 0, null, 1, null, "ZhenAction");
                CMDID = cmd.ID;
                State = ZhenState.WaitOpen;
            }
            else
            {
                // Cancelling a pending close finishes its queued command through CommandMgr if it
                // still exists, then opens directly.
                if (CMDID > 0)
                {
                    CommandSimpleAction cmd = CommandMgr.Instance.FindCommandByID(CMDID) as CommandSimpleAction;
                    if (cmd != null)
                    {
                        cmd.FinishCommand(true, false);
                    }
                }
                State = ZhenState.Open;
            }
        }

        public void CloseCMD()
        {
            if (State <= ZhenState.WaitClose)
            {
                return;
            }
            if (State == ZhenState.Open)
            {
                CommandSimpleAction cmd = Building.AddSimpleActionCommand(2, "assemble", "关闭阵法", "ZhenClose", 0, null, 1, null, "ZhenAction");
                CMDID = cmd.ID;
                State = ZhenState.WaitClose;
            }
            else
            {
                // Cancelling a pending open finishes its queued command the same way, then closes
                // directly.
                if (CMDID > 0)
                {
                    CommandSimpleAction cmd = CommandMgr.Instance.FindCommandByID(CMDID) as CommandSimpleAction;
                    if (cmd != null)
                    {
                        cmd.FinishCommand(true, false);
                    }
                }
                State = ZhenState.Close;
            }
        }

        /// <summary>
        /// OnStep(5) adds 5 to FireDt, so opening from a fresh state casts a round of 5 attempts
        /// immediately and also counts 5 toward BackDt if no fight is found.
        /// </summary>
        public void Open()
        {
            State = ZhenState.Open;
            CMDID = 0;
            Building.View.SendViewMessage("OpenZhen", null);
            OnStep(5);
        }

        /// <summary>
        /// Recalls fabao, resets BackDt and finishes any pending command before telling the view to
        /// close.
        /// </summary>
        public void Close()
        {
            Building.FightBody.RecallFaBao(false);
            State = ZhenState.Close;
            BackDt = 0;
            if (CMDID > 0)
            {
                CommandSimpleAction cmd = CommandMgr.Instance.FindCommandByID(CMDID) as CommandSimpleAction;
                if (cmd != null)
                {
                    cmd.FinishCommand(true, false);
                }
                CMDID = 0;
            }
            Building.View.SendViewMessage("CloseZhen", null);
        }

        public override void OnStep(float dt)
        {
            if (State == ZhenState.Open)
            {
                bool fighting = FightingCheck();
                if (!fighting)
                {
                    BackDt += dt;
                    if (BackDt >= 60)
                    {
                        Close();
                    }
                }
                // Rechecked because Close above may just have changed the state.
                if (State == ZhenState.Open)
                {
                    FireDt += dt;
                    if(FireDt >= 1)
                    {
                        // One attempt per whole or partial unit of accumulated time: FireDt 2.3
                        // gives 3 attempts, and FireDt is then set back to 0.
                        int loop = UnityEngine.Mathf.CeilToInt(FireDt / 1);
                        for (int i = 0; i < loop; i++)
                        {
                            ItemThing fabao = CheckFabao();
                            if(fabao != null)
                            {
                                FabaoBase FB = Building.FightBody.CastFaboFromBag(fabao, g_emFaBaoMode.Zhen);
                                // The fabao just cast is topped up to its MaxLing through the
                                // returned FabaoBase.
                                if (fabao.LingV < fabao.MaxLing)
                                {
                                    FB.AddLing(fabao.MaxLing - fabao.LingV);
                                }
                            }
                        }
                        FireDt = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first fabao in the bag that is not fighting. It returns null when there is
        /// none, or when 15 fighting fabao are counted, even if a free one was seen earlier.
        /// </summary>
        private ItemThing CheckFabao()
        {
            int count = 0;
            ItemThing item = null;
            foreach (var fab in Building.Bag.m_lisItems)
            {
                if (!fab.IsFaBao)
                {
                    continue;
                }
                if (fab.Fabao.IsFighting)
                {
                    count++;
                    if (count >= 15)
                    {
                        return null;
                    }
                }
                else
                {
                    if (item == null)
                    {
                        item = fab;
                    }
                }
            }
            return item;
        }

        /// <summary>
        /// Reports fighting only if some enemy body is non-null, has an Npc in Normal health
        /// flagged IsDisciple, and has a living, valid bound thing.
        /// </summary>
        private bool FightingCheck()
        {
            var es = FightMgr.Instance.GetFightBodys(g_emFightCamp.Enemy);
            if (es != null)
            {
                foreach (var item in es)
                {
                    if (item == null || item.Npc == null || item.Npc.HealthState != g_emNpcHealthState.Normal || item.BindThing.IsDeath || !item.BindThing.IsValid)
                    {
                        continue;
                    }
                    if (item.Npc.IsDisciple)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
