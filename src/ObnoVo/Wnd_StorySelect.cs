/*
 * Shows a modal story dialog with a title, a growing description and a list of choice buttons.
 * Each call to Select builds a fresh window. A click passes the button's index to the callback. A
 * non-empty reply is appended to the description and the dialog rebuilds with one default button;
 * an empty or null reply closes and disposes it. Game time is paused on first show and resumed on
 * hide, and the buttons stay disabled for half a second after each rebuild.
 */
using FairyGUI;
using ObnoVo.UI.InGame;

namespace ObnoVo
{
    public class Wnd_StorySelect : Window
    {
        private ObnoVo.UI.InGame.UI_WindowStory UIInfo;
        private System.Func<int, string> CallBack;
        private System.Collections.Generic.List<string> selectlist;
        private System.Collections.Generic.List<string> tips;
        private string title;
        private string desc;
        /// <summary>
        /// Map key for the jump button; zero or less leaves the button doing nothing.
        /// </summary>
        private int targetkey;
        /// <summary>
        /// True while this window holds the game paused, so repeated rebuilds pause only once and
        /// OnHide resumes only what this window paused.
        /// </summary>
        private bool pause;
        private ObnoVo.Npc fromnpc;
        private ObnoVo.StoryLuaHelper storyluahelper;
        /// <summary>
        /// Seconds left before the choice buttons accept clicks; set to 0.5 on every rebuild and
        /// counted down in OnUpdate.
        /// </summary>
        private float wait;

        protected override void OnInit()
        {
            this.UIInfo = (ObnoVo.UI.InGame.UI_WindowStory)ObnoVo.UI.InGame.UI_WindowStory.CreateInstance();
            this.contentPane = (FairyGUI.GComponent)this.UIInfo;
            this.modal = true;
            this.UIInfo.m_jump.onClick.Add(delegate
            {
                if (this.targetkey > 0)
                {
                    MapCamera.Instance.LookKey(this.targetkey);
                }
            });
            this.UIInfo.m_selection.onClickItem.Add(delegate(FairyGUI.EventContext context)
            {
                // Button data holds the entry's position in selectlist, so the callback gets the
                // original list index even when empty entries produced no button.
                int index = (int)(context.data as FairyGUI.GObject).data;
                string str = null;
                if (this.CallBack != null)
                {
                    // The Lua global story points at this dialog's helper only while the callback
                    // runs, then is cleared again.
                    if (this.storyluahelper != null)
                    {
                        ObnoVo.LuaMgr.Instance.SetGlobal("story", this.storyluahelper);
                    }
                    str = this.CallBack(index);
                    if (this.storyluahelper != null)
                    {
                        ObnoVo.LuaMgr.Instance.SetGlobal("story", null);
                    }
                }
                if (string.IsNullOrEmpty(str))
                {
                    this.Close();
                }
                else
                {
                    // The reply is appended inside an orange font tag. Clearing CallBack and
                    // selectlist makes the rebuild show only the default button, and clicking that
                    // button then closes the window because there is no callback left to return
                    // text.
                    this.desc = this.desc + "\n\n<font color=#D06508>" + str + "</font>";
                    this.CallBack = null;
                    this.selectlist = null;
                    this.OnShowUpdate();
                }
            });
            this.UIInfo.m_playerinfo.onClick.Add(delegate
            {
                if (this.fromnpc != null)
                {
                    Wnd_NpcInfo.Instance.ShowOrUpdate(new object[]
                    {
                        this.fromnpc,
                        0
                    });
                    Wnd_NpcInfo.Instance.modal = true;
                    Wnd_NpcInfo.Instance.BringToFront();
                }
            });
            this.Center();
        }

        /// <summary>
        /// cb may be null, in which case any button click closes the dialog; a null or empty names
        /// list yields the single default button.
        /// </summary>
        public static ObnoVo.Wnd_StorySelect Select(string _title, string _desc, System.Func<int, string> cb = null, System.Collections.Generic.List<string> names = null, ObnoVo.StoryLuaHelper storyhelper = null, ObnoVo.Npc npc = null)
        {
            ObnoVo.Wnd_StorySelect Wnd_StorySelect = new ObnoVo.Wnd_StorySelect();
            Wnd_StorySelect.CallBack = cb;
            Wnd_StorySelect.selectlist = names;
            Wnd_StorySelect.title = _title;
            Wnd_StorySelect.desc = _desc;
            Wnd_StorySelect.storyluahelper = storyhelper;
            Wnd_StorySelect.fromnpc = npc;
            Wnd_StorySelect.ShowOrUpdate();
            return Wnd_StorySelect;
        }

        public void SetTarget(int key)
        {
            this.targetkey = key;
            this.UIInfo.m_jump.visible = true;
        }

        protected override void OnShowUpdate(params object[] objs)
        {
            if (!this.pause)
            {
                ObnoVo.MainManager.Instance.Pause(true);
                this.pause = true;
            }
            this.BringToFront();
            this.UIInfo.m_playerinfo.visible = this.fromnpc != null;
            this.UIInfo.m_frame.title = this.title;
            this.UIInfo.m_desc.text = this.desc;
            this.UIInfo.m_desc.scrollPane.ScrollDown(99999f, true);
            this.UIInfo.m_selection.RemoveChildrenToPool();
            if (this.selectlist == null || this.selectlist.Count == 0)
            {
                this.selectlist = new System.Collections.Generic.List<string>();
                this.selectlist.Add("知道了");
            }
            int num = 0;
            foreach (string selstr in this.selectlist)
            {
                // num counts every entry, empty ones included, so skipped strings still use up an
                // index: for names {"A", "", "B"} the buttons carry data 0 and 2.
                num++;
                if (!string.IsNullOrEmpty(selstr))
                {
                    ObnoVo.UI.InGame.UI_WndBnt_StorySelect UI_WndBnt_StorySelect = this.UIInfo.m_selection.AddItemFromPool() as ObnoVo.UI.InGame.UI_WndBnt_StorySelect;
                    UI_WndBnt_StorySelect.title = selstr;
                    UI_WndBnt_StorySelect.data = num - 1;
                }
            }
            this.UIInfo.m_selection.ResizeToFit(this.UIInfo.m_selection.numItems, 1);
            this.wait = 0.5f;
            GameWatch.Instance.PlayUIAudio("Sound/UI/Story");
        }

        protected override void OnUpdate()
        {
            if (this.UIInfo != null && this.isShowing)
            {
                if (this.wait > 0f)
                {
                    this.wait -= UnityEngine.Time.deltaTime;
                    this.UIInfo.m_selection.enabled = false;
                }
                else
                {
                    this.UIInfo.m_selection.enabled = true;
                }
                base.OnUpdate();
            }
        }

        protected override void OnHide()
        {
            if (this.pause)
            {
                ObnoVo.MainManager.Instance.Play(0f, true);
                this.pause = false;
            }
        }

        /// <summary>
        /// Disposes both the content and the window, so an instance returned by Select cannot be
        /// shown again; it also clears the modal flag that the player-info button sets on
        /// Wnd_NpcInfo.
        /// </summary>
        public void Close()
        {
            Wnd_NpcInfo.Instance.modal = false;
            this.storyluahelper = null;
            base.Hide();
            this.UIInfo.Dispose();
            this.Dispose();
        }
    }
}
