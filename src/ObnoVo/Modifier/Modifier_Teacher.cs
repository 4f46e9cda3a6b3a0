/*
 * Makes the owner (Mgr.me) strike back at whoever hits a player NPC, and advances the TeachFlag
 * special flag as buildings and a room appear. The FightBodyBeHit handler is registered on enter
 * and again after load, and it is removed on leave. Leaving turns the owner into a friendly Joiner
 * and starts a talk and game event that depend on whether it died.
 */
using Newtonsoft.Json;
using ObnoVo.Fight;
using System;
using System.Collections;
using System.Collections.Generic;

namespace ObnoVo.Modifier
{
    [JsonObject(MemberSerialization.OptIn)]
    public class Modifier_Teacher : ModifierBase
    {
        /// <summary>
        /// Registers again for a modifier rebuilt from a save, so it answers hits just as it does
        /// after OnEnter.
        /// </summary>
        protected override void OnAfterLoad()
        {
            EventMgr.Instance.RegisterEvent(g_emEvent.FightBodyBeHit, OnFightBodyBeHit);
        }

        private void OnFightBodyBeHit(Thing t, object[] objs)
        {
            // Ignores the hit while the owner or the hit thing is missing or the owner can't act,
            // while the owner has no fight body or is already fighting, and when the hit thing is
            // not a player NPC.
            if (Mgr.me == null || t == null || !Mgr.me.CanDoAction)
            {
                return;
            }
            if (Mgr.me.FightBody == null || Mgr.me.FightBody.IsFighting)
            {
                return;
            }
            if (t.ThingType != g_emThingType.Npc)
            {
                return;
            }
            if (!(t as Npc).IsPlayerThing)
            {
                return;
            }

            // The attacker is read from the third event argument; an attacker that isn't an Npc is
            // ignored.
            Npc atker = objs[2] as Npc;
            if (atker != null)
            {
                Mgr.me.FightWith(atker);
                return;
            }
        }

        protected override void OnEnter()
        {
            EventMgr.Instance.RegisterEvent(g_emEvent.FightBodyBeHit, OnFightBodyBeHit);
        }

        protected override void OnLeave()
        {
            EventMgr.Instance.RemoveEvent(g_emEvent.FightBodyBeHit, OnFightBodyBeHit);

            Mgr.me.ChangeRank(g_emNpcRank.Joiner);
            Mgr.me.SetCamp(g_emFightCamp.Friend);
            Mgr.me.SetBed(null);
            if (Mgr.me.view != null)
            {
                Mgr.me.view.fogunit.enabled = false;
            }
            // The death state is read here and passed to the coroutine, which picks the talk text
            // and the triggered game event from it.
            GameWatch.Instance.StartMonoCoroutine(TeacherLeave(Mgr.me.IsDeath));
        }

        public System.Collections.IEnumerator TeacherLeave(bool die)
        {
            if (!die)
            {
                yield return Wnd_TalkPanel.ShowTalk("神秘修行者",
                UILogicMgr.Instance.GetTeacherData(10004), null);
                GameEventMgr.Instance.TriggerEvent(10025);
            }
            else
            {
                yield return Wnd_TalkPanel.ShowTalk("神秘修行者",
                UILogicMgr.Instance.GetTeacherData(10006), null);
                GameEventMgr.Instance.TriggerEvent(10030);
                GameWatch.Instance.BuryingPoint(BuryingPointType.KillVIP, 1);//记录拜访者死亡次数
            }
        }

        protected override void OnStep(float dt)
        {
            // TeachFlag stages: below 2 waits for a Bonfire, below 3 for a MaterialWorkPlace,
            // below 4 for a Room area, and 4 or more means done.
            int k = Math.Abs(Mgr.me.CheckSpecialFlag(g_emNpcSpecailFlag.TeachFlag));
            if (k >= 4)
            {
                return;
            }

            if (k < 2)//如果第一步没完成
            {
                if (Mgr.me.world.Warehouse.GetBuildingCount("Bonfire") > 0)
                {
                    Mgr.me.SetSpecialFlag(g_emNpcSpecailFlag.TeachFlag, 2);
                    k = 2;
                }
            }

            // Each check tests only its own threshold, so several stages can pass in one step, and
            // a workplace that exists without a bonfire still sets 3.
            if (k < 3)
            {
                if (Mgr.me.world.Warehouse.GetBuildingCount("MaterialWorkPlace") > 0)
                {
                    Mgr.me.SetSpecialFlag(g_emNpcSpecailFlag.TeachFlag, 3);
                    k = 3;
                }
            }

            if (k < 4)
            {
                if (AreaMgr.Instance.CheckArea(a => a.def.Name == "Room"))
                {
                    Mgr.me.SetSpecialFlag(g_emNpcSpecailFlag.TeachFlag, 4);
                    k = 4;
                }
            }
        }
    }
}
