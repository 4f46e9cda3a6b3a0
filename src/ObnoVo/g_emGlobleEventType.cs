namespace ObnoVo
{
    /// <summary>
    /// 全局事件（GlobleEvent）
    /// </summary>
    public enum g_emGlobleEventType
    {
        /// <summary>
        /// Members number from 0 in order; inserting one shifts every later value.
        /// </summary>
        OpenWindow,//打开窗口 (Window)
        ModeQuit,//平台要求退出
        Fog_Open,//打开迷雾 (key, id)
    }
}
