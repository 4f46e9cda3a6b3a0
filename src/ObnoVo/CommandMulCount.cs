/*
 * Base for commands split into TotalCount units. A LockTool of that size tracks reserved units,
 * and DidCount tracks finished ones. FinishCount finishes the command once DidCount reaches
 * TotalCount, unless it is OnlyWorkOn.
 */
using Newtonsoft.Json;

namespace ObnoVo
{
    public abstract class CommandMulCount : Command
    {
        protected CommandMulCount():
            base()
        {
        }

        /// <summary>
        /// Example: TotalCount 5, 2 locked and 1 done gives NeedCount 3 and FreeCount 2.
        /// </summary>
        public int NeedCount { get { return TotalCount - m_cLock.LockCount; } }
        public int FreeCount { get { return TotalCount - m_cLock.LockCount - DidCount; } }

        [JsonProperty]
        public int DidCount { get; protected set; }
        [JsonProperty]
        public int TotalCount { get; protected set; }

        protected override void OnInit(params object[] objs)
        {
            if (objs.Length > 0)
                TotalCount = (int)objs[0];

            // A missing or zero first argument falls back to the owner lock's FreeCount.
            if (TotalCount == 0)
                TotalCount = OwnerThing.Lock.FreeCount;

            m_cLock = new LockTool(TotalCount, this);
        }

        protected override bool CheckRemoveAble()
        {
            return DidCount >= TotalCount && !OnlyWorkOn;
        }

        public bool FinishCount(int count)
        {
            DidCount += count;
            if(DidCount>=TotalCount && !OnlyWorkOn)
            {
                FinishCommand();
                return true;
            }
            return false;
        }
    }


}
