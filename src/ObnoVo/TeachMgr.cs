/*
 * Tracks which of a fixed set of guided tasks the player has finished, through a singleton that
 * Init sets and Destroy clears. FinishTask records task ids, raises a task-update event, and fires
 * a game event once the finished count reaches the number of tasks. GetLevel turns progress into a
 * stage from 0 to 3. Save and Load carry the finished ids through SL_GAME.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
    public class TeachMgr : IManagerModule
    {
        public static TeachMgr Instance { get; private set; }

        /// <summary>
        /// Each id maps to a title and a description, in three groups of six: 1–6, 11–16 and 21–26.
        /// GetLevel depends on this layout.
        /// </summary>
        public Dictionary<int, string[]> Tasks = new Dictionary<int, string[]>
        {
            { 1, new [] { "积累木料", "建造材料加工点，并在材料加工点完成50份木料的制作" } },
            { 2, new [] { "有家可归", "建造一个房间，并为每个角色分配床铺" } },
            { 3, new [] { "开垦农田", "规划一片农田，并将作物设定为小麦。（灵土，沃土肥沃度较高，更适宜植物生长）" } },
            { 4, new [] { "获得水源", "建造水井，以获得干净的水源。" } },
            { 5, new [] { "粮食储备", "积累50份耐储存的食物（烤肉/面饼/果脯）" } },
            { 6, new [] { "修仙之始", "将一名弟子完成筑基，并晋升内门" } },
           
            { 11, new [] { "建立门派", "打开右下角的门派面板，建立自己的门派。" } },
            { 12, new [] { "灵药仙草", "规划一片药田，并将作物设定为灵仙草。" } },
            { 13, new [] { "风水堪舆", "建造观星台，并将一个房间的风水调整到吉或者大吉。" } },
            { 14, new [] { "突破瓶颈", "尝试突破瓶颈一次，不论成功与否。" } },
            { 15, new [] { "符箓绘制", "画一张轻身符，并给一个弟子装备" } },
            { 16, new [] { "初涉红尘", "完成秘闻太一石匣（秘闻触发后，通过历练，前往南屏村完成。）" } },

            { 21, new [] { "心境圆润", "将心境调整到圆润。（选择角色，通过屏幕下方的人物面板，切换至调心模式，角色会专心恢复心境。情绪会影响心境的最大值，想要良好的心境请先保证良好的情绪。）" } },
            { 22, new [] { "参玄悟妙", "积累2000点参悟点。（选择角色，通过屏幕下方的人物面板，切换至练功模式，角色会专心练功，加速参悟点的积累。）" } },
            { 23, new [] { "领悟道法", "参悟一次秘籍。（通过修炼面板-参悟进入参悟树来参悟秘籍。）" } },
            { 24, new [] { "法宝炼制", "建造炼宝台，并完成一次法宝炼制。" } },
            { 25, new [] { "开炉炼丹", "建造炼丹炉，并完成一次精元丹的炼制。" } },
            { 26, new [] { "结丹修士", "将一名修行者突破到结丹境界（选择角色，通过屏幕下方的人物面板，切换至练功模式，可以专攻修炼，以提高境界。）" } },
        };

        private List<int> Finished = new List<int>();

        public override void Init()
        {
            Instance = this;
        }

        public int GetLevel()
        {
            var val = 0;

            // A group counts only if all six of its ids are finished, and counting stops at the
            // first missing id. For example, if 1–6 are done but 12 is not, the result is 1, even
            // when all of 21–26 are done.
            for (var i = 0; i < 3; ++i)
            {
                for (var j = 1; j < 7; ++j)
                {
                    if (!CheckTask(i * 10 + j)) return val;
                }

                ++val;
            }

            return UnityEngine.Mathf.Clamp(val, 0, 3);
        }

        public bool CheckTask(int id)
        {
            return Finished.Contains(id);
        }

        public void FinishTask(int id)
        {
            // Progress is recorded only while World.Instance.NewBee is true. Repeated ids are
            // ignored, so the event fires once per task.
            if (!World.Instance.NewBee) return;
         
            if (Finished.Contains(id)) return;

            Finished.Add(id);

            EventMgr.Instance.EventTrigger(g_emEvent.TaskUpdate);

            // This compares counts, not ids, so it fires when the number of distinct finished ids
            // equals the size of Tasks.
            if (Finished.Count == Tasks.Count)
            {
                GameEventMgr.Instance.TriggerEvent(10026);
            }
        }


        public override void Save(SL_GAME data)
        {
            data.Teach = new SL_TEACH();

            data.Teach.Finished = Finished;

            base.Save(data);
        }

        public override IEnumerator Load(SL_GAME data)
        {
            // If the save has no teach data, the current list is kept.
            if (data.Teach != null && data.Teach.Finished != null)
            {
                Finished = data.Teach.Finished;
            }

            return base.Load(data);
        }

        public override void AfterLoad(SL_GAME data)
        {
        }

        public override void Destroy()
        {
            Instance = null;
        }
    }
}
