/*
 * Feeds work into the first task of a building's produce machine until the machine reports
 * completion or failure. Each step builds a work amount from the npc's efficiency, a kind-specific
 * speed property and the building's feng shui bonus. Cooking and dan refining also get a success
 * rate, and refining a yield; all of these go to ProduceMachine.Making. Refining also charges ling
 * on entry and shifts rate and yield by element relation. Leaving jumps the npc out and may cause
 * injury or dust. It grants skill experience from the accumulated Workload and counts refining
 * attempts. Story triggers mark start, success and failure.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

namespace ObnoVo {

    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class ToilMakeItem : ToilBase {
        /// <summary>
        /// Not serialized; saved as its ID in nP1 and looked up after loading.
        /// </summary>
        private BuildingThing Building;

        [JsonProperty]
        private g_emProduceKind kind;
        /// <summary>
        /// Work fed to the machine over all steps, kept across saves, and used on leave to scale
        /// skill experience.
        /// </summary>
        [JsonProperty]
        private float Workload;
        /// <summary>
        /// Rate of the dan's item definition, recorded on entry.
        /// </summary>
        [JsonProperty]
        private int DanRate;
        /// <summary>
        /// TolSecond of the last better-job search; not serialized, so it starts at 0.
        /// </summary>
        private float newjobT = 0;
        /// <summary>
        /// Failed refining drops one of these at random.
        /// </summary>
        private string[] FailDans = { "Item_Dan_Fail1", "Item_Dan_Fail2", "Item_Dan_Fail3", "Item_Dan_Fail4", "Item_Dan_Fail5" };

        public ToilMakeItem() { }

        public ToilMakeItem(BuildingThing b, g_emProduceKind k) {
            Building = b;
            kind = k;
        }

        protected override void OnGetSaveData(SaveLoad.SL_Toil data) {
            // Building is dereferenced, so it must be set when saving.
            data.nP1 = Building.ID;
        }

        protected override void OnAfterLoad(SaveLoad.SL_Toil data) {
            Building = ThingMgr.Instance.FindThingByID(TempLoadData.nP1) as BuildingThing;
        }

        protected override void OnEnterToil(KStateQUnit unit) {
            //扣减灵力
            if(kind == g_emProduceKind.RefiningDan) {
                // Reads the head of the produce list, which must not be empty.
                var task = Building.ProduceMachine.m_lisProduceList[0];
                var formula = PracticeMgr.Instance.GetDanFormulaDef(task.Param);
                var def = ThingMgr.Instance.GetDef(g_emThingType.Item, formula.ItemName);
                // Ling cost is 200 times the cube of the rate above 5, never below 200. For
                // example, Rate 5 costs 200, Rate 7 costs 200 × 2³ = 1600, and Rate 8 costs 5400.
                var ling = 200 * Mathf.Pow(Mathf.Max(1, def.Rate - 5), 3);
                DanRate = def.Rate;
                npc.AddLing(-ling);
                npc.PlayAnimation("chuangong1", true);
            }
        }

        protected override void OnStepToil(float dt, KStateQUnit unit) {

            //判断距离上次job开始有没有过了至少5游戏分钟，过了有高优先级工作强制跳出
            if(unit.keeptime > 48 && World.Instance.TolSecond - newjobT >= 5 ) {
                newjobT = World.Instance.TolSecond;
                var newjob =  npc.JobEngine.TryFindJob();
                if (newjob != null && newjob.BehavioursSort < Job.BehavioursSort) {
                    unit.IsFinished = true;
                    return;
                }
            }

            // Base rate of work, multiplied by the speed property for the kind. CutWood uses
            // CuttingSpeed, refining sums the base and added speed, and kinds with no case keep
            // plain efficiency.
            float p = npc.GetWorkEfficiency(Job);
            switch (kind) {
                case g_emProduceKind.Cooking:
                    p *= npc.GetProperty("CookingSpeed");
                    break;
                case g_emProduceKind.DrugProduct:
                    p *= npc.GetProperty("DrugProductSpeed");
                    break;
                case g_emProduceKind.Handwork:
                    p *= npc.GetProperty("HandworkSpeed");
                    break;
                case g_emProduceKind.Smithing:
                    p *= npc.GetProperty("SmithingSpeed");
                    break;
                case g_emProduceKind.StoneWork:
                    p *= npc.GetProperty("StoneWorkSpeed");
                    break;
                case g_emProduceKind.Sew:
                    p *= npc.GetProperty("TailoringSpeed");
                    break;
                case g_emProduceKind.CutWood:
                    p *= npc.GetProperty("CuttingSpeed");
                    break;
                case g_emProduceKind.RefiningDan:
                    p *= npc.GetProperty("DanMake_Speed") + npc.GetProperty("DanMake_SpeedAddV");
                    break;
            }

            // The feng shui table adds a fraction, for example 0.1 makes p 1.1 times larger.
            p *= 1 + GameDefine.BuildingFengshui2Efficiency[(int)Building.FengShui];

            // Stays 1 except for cooking and refining.
            float rate = 1;
            if (kind == g_emProduceKind.Cooking) {
                rate = npc.GetProperty("CookingSuccessChance");
                rate += GameDefine.BuildingFengshui2Success[(int)Building.FengShui];
            }

            float yield = 1;
            if (kind == g_emProduceKind.RefiningDan) {
                var task = Building.ProduceMachine.m_lisProduceList[0];
                var formula = PracticeMgr.Instance.GetDanFormulaDef(task.Param);
                // Replaces the earlier value: formula base plus npc bonuses plus feng shui.
                rate = formula.SuccessRate + npc.GetProperty("DanMake_SuccessRate") + npc.GetProperty("DanMake_SuccessRateAddV")
                            + GameDefine.BuildingFengshui2Success[(int)Building.FengShui];
                yield = npc.GetProperty("DanMake_Yield") + npc.GetProperty("DanMake_YieldAddP");

                var def = ThingMgr.Instance.GetDef(g_emThingType.Item, formula.ItemName);

                // Example: a base rate of 0.6 with yield 1 becomes 0.8 and 1.5 under Born, 0.4 and
                // 0.5 under Contrary, and 0.7 and 1.2 under Same. Other relations change nothing.
                switch (GameDefine.CheckElementRelation(def.ElementKind, Building.ElementKind)) {
                    case g_emElementRelation.Born:
                        rate += 0.2f;
                        yield *= 1.5f;
                        break;
                    case g_emElementRelation.Contrary:
                        rate -= 0.2f;
                        yield *= 0.5f;
                        break;
                    case g_emElementRelation.Same:
                        rate += 0.1f;
                        yield *= 1.2f;
                        break;
                }
            }

            Workload += p * dt;
            // Name captured before Making for the success and failure story triggers below.
            var ItemName = Building.ProduceMachine.GetTask(0).thingDef.ThingName;
            // The returned value is shown as progress: 1 or more means the item is finished, and
            // -1 means the attempt failed.
            var completed = Building.ProduceMachine.Making(p * dt, npc, kind, rate, yield);
            SetProgress(completed);
            //完成了工作
            if (completed >= 1) {
                NpcStory(kind, 1, ItemName);
                if (Building.View != null) {
                    Building.View.OnWorkFinished(true);
                }
                m_bDid = true;
                unit.IsFinished = true;
            }

            //工作失败
            if (completed == -1) {
                if (Building.View != null) {
                    Building.View.OnWorkFinished(false);
                }
                NpcStory(kind, 2, ItemName);
                //烹饪出错掉落出来的是黑暗料理
                if (kind == g_emProduceKind.Cooking) {
                    // The dropped meal has its ling removed by adding minus its LingV, and a fire
                    // starts at the building's key.
                    List<ItemThing> list = Building.map.DropItems("Item_HorribleMeal", null, 1, Building.Key, true);
                    if (list != null) {
                        foreach (var v in list) {
                            if (v != null) {
                                v.Author = npc.GetName();
                                v.AddLing(-v.LingV);
                            }
                        }

                    }
                    npc.map.Spread.AddFireAtKey(Building.Key, 1, true);
                }

                //炼丹出错产出垃圾
                if (kind == g_emProduceKind.RefiningDan) {
                    // A failed refining still grants 50 practice tree experience, and drops a
                    // random count of one random failure item credited to the npc.
                    npc.PropertyMgr.Practice.AddTreeExp(50, false);
                    List<ItemThing> list = Building.map.DropItems(FailDans[World.RandomRange(0, FailDans.Length)], null, World.RandomRange(1, 6), Building.Key, true);
                    if (list != null) {
                        foreach (var l in list) {
                            if (l != null) {
                                l.Author = npc.GetName();
                            }
                        }
                    }
                }

                m_bDid = true;
                unit.IsFinished = true;
            }
        }

        protected override void OnLeaveToil(KStateQUnit unit) {
            // Runs on every exit, including the early exit for a better job.
            npc.JumpOutFromBuilding();

            //锻造可能受伤
            if (kind == g_emProduceKind.Smithing && World.RandomRate(npc.GetProperty("SmithingInjuredChance"))) {
                Job.RandomDamage();
            }

            //生产时增加建筑灰尘度
            if (World.RandomRate(0.1f)) {
                ThingMgr.Instance.AddDust(Building.Key);
            }

            //增加技巧经验
            if (kind != g_emProduceKind.Cooking && kind != g_emProduceKind.RefiningDan) {
                float ec = 1;
                var wk = GameDefine.ProdeceLinkWork[kind];
                if (GameDefine.BehaviourLinkSkill.ContainsKey(wk)) {
                    var sk = GameDefine.BehaviourLinkSkill[wk];
                    switch (kind) {
                        case g_emProduceKind.DrugProduct: ec = npc.GetProperty("WorkKindEXPContent_Pharmacy"); break;
                        case g_emProduceKind.Handwork: ec = npc.GetProperty("WorkKindEXPContent_Make"); break;
                        case g_emProduceKind.Smithing: ec = npc.GetProperty("WorkKindEXPContent_Make"); break;
                        case g_emProduceKind.StoneWork: ec = npc.GetProperty("WorkKindEXPContent_StoneProcessing"); break;
                        case g_emProduceKind.Sew: ec = npc.GetProperty("WorkKindEXPContent_Make"); break;
                    }
                    npc.PropertyMgr.SkillData.AddSkillExp(sk, ec * Workload);
                }
            }

            if (kind == g_emProduceKind.RefiningDan) {
                // Counted on every exit from refining, successful or not.
                GameWatch.Instance.Achievement.AddCount(g_emAchievementCountKind.Dan_Count, 1);
                //如果炼丹失败没关闭则要处理
                if (!m_bDid && Building.View != null) {
                    Building.View.OnWorkFinished(false);
                }
            }

            Job.DoLoveJob();
        }

        public override string GetDesc() {
            switch (kind) {
                case g_emProduceKind.Cooking: return "烹饪";
                case g_emProduceKind.DrugProduct: return "制药";
                case g_emProduceKind.Handwork: return "手工制作";
                case g_emProduceKind.Smithing: return "锻造";
                case g_emProduceKind.StoneWork: return "切石";
                case g_emProduceKind.Sew: return "裁缝";
                case g_emProduceKind.RefiningDan: return "炼丹";
                default:
                    return "做东西";
            }
        }

        protected override void OnNpcStoryTrigger() {
            NpcStory(kind, 0, Building.ProduceMachine.GetTask(0).thingDef.ThingName);
        }

        //触发生物剧情
        void NpcStory(g_emProduceKind kind, int t /* 0:开始 1：成功 2：失败*/, string obj) {
            // Example: Smithing with t 2 gives "SmithingFailed", while t 0 uses the bare kind
            // name.
            string key = kind.ToString();
            if (t == 1) key += "Succeed";
            if (t == 2) key += "Failed";
            NpcMgr.Instance.TriggerNpcStory(key, npc, null, obj);
        }

        public override string GetToilKey() {
            // Cooking returns null; other kinds return their lowercased enum name, such as
            // "drugproduct".
            if (kind == g_emProduceKind.Cooking) {
                return null;
            }
            return kind.ToString().ToLower();
        }
    }
}
