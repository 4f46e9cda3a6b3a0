/*
 * Holds the current state unit and an index, as one saved queue state.
 */
namespace ObnoVo
{
    /// <summary>
    /// 状态队列：当前状态单元与队列中的位置，作为SL_Job/SL_Toil的State保存
    /// </summary>
    public class KStateQ
    {
        public KStateQUnit CurState = new KStateQUnit();
        //Job中为当前Toil序号
        public int Index;
    }
}
