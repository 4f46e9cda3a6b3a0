using System.Collections;

namespace ObnoVo
{
    /// <summary>
    /// 教学模式：按顺序讲解教学文本(Teacher.txt中从TEACH_BEGIN起连续的ID)，讲解和遮罩引导时锁住地图操作
    /// </summary>
    public class TeachExMgr : IManagerModule
    {
        public static TeachExMgr Instance { get; private set; }
        const int TEACH_BEGIN = 20001;

        public bool IsLockInput { get; private set; }

        public override void Init()
        {
            Instance = this;
        }

        public void LockInput()
        {
            IsLockInput = true;
        }

        public void UnLockInput()
        {
            IsLockInput = false;
        }

        //开始教学
        public void Test()
        {
            GameWatch.Instance.StartMonoCoroutine(Teach());
        }

        IEnumerator Teach()
        {
            for (int id = TEACH_BEGIN; ; id++)
            {
                string txt = UILogicMgr.Instance.GetTeacherData(id);
                if (string.IsNullOrEmpty(txt) || Instance == null)
                    break;
                LockInput();
                yield return Wnd_TalkPanel.ShowTalk("教学", txt);
                UnLockInput();
            }
        }

        public override void Destroy()
        {
            UnLockInput();
            Instance = null;
        }
    }
}
