/*
 * A singleton tutorial run as a coroutine on GameWatch, started by Test. Lessons are read in order
 * by consecutive IDs from TEACH_BEGIN until one has no text. Each lesson locks input while its
 * text shows, then masks every named control it finds in the main window, then waits until all its
 * wait conditions hold. Destroy unlocks input and clears Instance, which the coroutine checks so
 * that it stops early.
 */
using System;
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

        /// <summary>
        /// Lets map input handling be blocked while a lesson text shows.
        /// </summary>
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

        //每课：讲解文本，遮罩依次指向要点的控件，等到要做的事完成(新手任务完成、下了指令或划了区域)再讲下一课
        IEnumerator Teach()
        {
            // The loop has no upper bound. It stops at the first ID without text, or when this
            // manager is no longer Instance.
            for (int id = TEACH_BEGIN; ; id++)
            {
                string txt = UILogicMgr.Instance.GetTeacherData(id);
                if (string.IsNullOrEmpty(txt) || Instance != this)
                    break;
                UILogicMgr.TeachData lesson = UILogicMgr.Instance.GetTeacher(id);
                LockInput();
                yield return Wnd_Teach.ShowTeach(0, txt);
                UnLockInput();
                // Point lists control names separated by '|'. Names with no visible match are
                // skipped, and no lookup happens once the manager is gone.
                foreach (string name in (lesson.Point ?? "").Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    FairyGUI.GObject obj = Instance == this ? FindObject(Wnd_GameMain.Instance.contentPane, name) : null;
                    if (obj != null)
                        yield return Wnd_TeachMash.LockObjectWait(obj);
                }
                string[] waits = (lesson.Wait ?? "").Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                // An empty wait list passes TrueForAll at once, so the next lesson starts right
                // away.
                yield return new UnityEngine.WaitUntil(() => Instance != this || Array.TrueForAll(waits, Done));
            }
        }

        static bool Done(string wait)
        {
            // A numeric wait is a task ID. Anything else passes when a command with that name
            // exists or an area with that def name exists.
            int task;
            if (int.TryParse(wait, out task))
                return TeachMgr.Instance.CheckTask(task);
            return CommandMgr.Instance.HasCommand(wait) || AreaMgr.Instance.CheckArea(a => a.def.Name == wait);
        }

        //界面中名字或标题相符的可见控件
        static FairyGUI.GObject FindObject(FairyGUI.GComponent com, string name)
        {
            // Depth-first search. An invisible control is skipped together with all its children,
            // and a button matches by name or by title.
            for (int i = 0; i < com.numChildren; i++)
            {
                FairyGUI.GObject obj = com.GetChildAt(i);
                if (!obj.visible)
                    continue;
                if (obj.name == name || (obj is FairyGUI.GButton && ((FairyGUI.GButton)obj).title == name))
                    return obj;
                FairyGUI.GObject child = obj is FairyGUI.GComponent ? FindObject((FairyGUI.GComponent)obj, name) : null;
                if (child != null)
                    return child;
            }
            return null;
        }

        public override void Destroy()
        {
            // Unlocking here keeps input from staying blocked if the tutorial ends mid-lesson.
            UnLockInput();
            Instance = null;
        }
    }
}
