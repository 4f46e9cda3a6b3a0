/*
 * The settings window lets the player set music volume, voice volume, UI scale and the autosave
 * interval in minutes. Each slider maps to a stored fraction from 0 to 1 by dividing its value by
 * its max, and OnShowUpdate converts back by multiplying. Music, voice and autosave changes go to
 * GameWatch as soon as a slider moves. UI scale is applied only when the window hides, and the
 * global data is saved at the same time.
 */
using FairyGUI;
using ObnoVo.UI.InGame;
using UnityEngine;

namespace ObnoVo
{
    //系统设置：音乐、语音音量，界面缩放，自动存档间隔
    public class Wnd_Setting : Window
    {
        private static Wnd_Setting s_Instance;
        /// <summary>
        /// The window is built on first read. The setter can replace or clear it, so the next read
        /// builds a fresh one.
        /// </summary>
        public static Wnd_Setting Instance
        {
            get
            {
                if (s_Instance == null)
                    s_Instance = new Wnd_Setting();
                return s_Instance;
            }
            set
            {
                s_Instance = value;
            }
        }
        private UI_WindowSetting UIInfo;

        protected override void OnInit()
        {
            UIInfo = UI_WindowSetting.CreateInstance();
            this.contentPane = UIInfo;
            closeButton = UIInfo.m_frame.m_n5.asButton;
            this.modal = true;
            UIInfo.m_frame.title = "系统设置";
            UIInfo.m_n92.text = "音乐";
            UIInfo.m_n94.text = "语音";
            UIInfo.m_n97.text = "界面缩放";
            UIInfo.m_n115.text = "自动存档(分钟)";
            UIInfo.m_music.onChanged.Add(() =>
            {
                // The slider position becomes a fraction of its max. For example, a value of 30 on
                // a max of 100 sends 0.3.
                GameWatch.Instance.ChangeMusicVolume((float)(UIInfo.m_music.value / UIInfo.m_music.max));
            });
            UIInfo.m_voice.onChanged.Add(() =>
            {
                GameWatch.Instance.ChangeVoiceVolume((float)(UIInfo.m_voice.value / UIInfo.m_voice.max));
            });
            UIInfo.m_save.onChanged.Add(() =>
            {
                // The value is truncated to an int and raised to at least 1. A slider at 0 sends
                // 1, and 2.7 sends 2.
                GameWatch.Instance.ChangeSaveTime(Mathf.Max(1, (int)UIInfo.m_save.value));
            });
            Center();
        }

        protected override void OnShowUpdate(params object[] objs)
        {
            // This reverses the onChanged conversion. The stored fraction, or 0.5 if none is
            // stored, is multiplied by max, so a max of 100 shows 50.
            UIInfo.m_music.value = GlobleDataMgr.Instance.GetFloat("Music", 0.5f) * UIInfo.m_music.max;
            UIInfo.m_voice.value = GlobleDataMgr.Instance.GetFloat("Voice", 0.5f) * UIInfo.m_voice.max;
            // UI scale is read from PlayerPrefs under its own key, while music and voice come from
            // GlobleDataMgr.
            UIInfo.m_uiscale.value = PlayerPrefs.GetFloat("UIScale2", 0.5f) * UIInfo.m_uiscale.max;
            UIInfo.m_save.value = GameWatch.Instance.GetAutoSaveTime();
            BringToFront();
        }

        //界面缩放在关闭时应用，拖动时不改变界面
        protected override void OnHide()
        {
            GameWatch.Instance.ChangeUIScale((float)(UIInfo.m_uiscale.value / UIInfo.m_uiscale.max));
            GlobleDataMgr.SaveData();
        }
    }
}
