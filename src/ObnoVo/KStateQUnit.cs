/*
 * Tracks one step's run state for JSON saving. Opt-in serialization writes only the three marked
 * properties, and Enter resets them before AddTime adds up elapsed time.
 */
using Newtonsoft.Json;

namespace ObnoVo
{
    /// <summary>
    /// 状态单元：一个Job或Toil的运行状态，记录是否开始、是否结束与持续时间（游戏秒）
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class KStateQUnit
    {
        [JsonProperty]
        public bool IsFinished { get; set; }

        [JsonProperty]
        public float keeptime { get; private set; }

        [JsonProperty]
        public bool IsEntered { get; private set; }

        /// <summary>
        /// Restarting clears any earlier finish and any elapsed time.
        /// </summary>
        public void Enter()
        {
            IsEntered = true;
            IsFinished = false;
            keeptime = 0;
        }

        public void AddTime(float dt)
        {
            keeptime += dt;
        }
    }
}
