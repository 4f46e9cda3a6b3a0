/*
 * Shadows another command for an npc carrying an item from it. It is never offered to npc search,
 * reports the linked command's grid position, and finishes when that command finishes. Finishing
 * it first also finishes the linked command. Only the link's id is saved; OnAfterLoad resolves it
 * and subscribes to its finish event again.
 */
using Newtonsoft.Json;

namespace ObnoVo
{
    /// <summary>
    /// Command中如果有包裹的物品, 那么当Npc在搬运这个物品时, 该Command终止的话,
    /// 该物品需要通过这个Command掉落(如Go2ItemPos, Go2Point, Go2Thing时)
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class CommandBagCarryItem : Command
    {
        [JsonProperty]
        private int LinkCMD;
        /// <summary>
        /// Runtime reference rebuilt from LinkCMD after load. It is cleared once the link has
        /// finished.
        /// </summary>
        private Command cmd;

        protected override bool CouldBeFind(Npc npc)
        {
            return false;
        }
        public override int GridKey
        {
            get
            {
                return cmd.GridKey;
            }
        }
        public override void OnAfterLoad()
        {
            cmd = CommandMgr.Instance.FindCommandByID(LinkCMD);
            cmd.EventOnFinished += OnLinkFinish;
        }
        /// <summary>
        /// Unsubscribes after finishing so the handler runs once, then clears both the reference
        /// and the saved id.
        /// </summary>
        void OnLinkFinish(bool b)
        {
            FinishCommand(b);
            cmd.EventOnFinished -= OnLinkFinish;
            cmd = null;//绑定的Command结束时, 该Command也结束 
            LinkCMD = 0;
        }
        protected override void OnInit(params object[] objs)
        {
            cmd = objs[0] as Command;
            LinkCMD = cmd.ID;

            cmd.EventOnFinished += OnLinkFinish;
        }
        /// <summary>
        /// Finishing propagates to the linked command only while the reference is still set.
        /// </summary>
        protected override void OnFinished(bool did)
        {
            if (cmd != null)
            {
                cmd.FinishCommand();
            }
        }
    }


}
