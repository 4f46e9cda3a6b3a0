/*
 * Carries out a player's decision on a wandering NPC that is waiting for help, where that NPC owns
 * the command. The worker walks to the NPC and both talk for 5 to 20 seconds depending on the
 * decision. If the job completed, leaving applies the outcome: taking the NPC in, giving help,
 * driving it off, or trying to persuade a visitor to stay. The outcome changes the NPC's rank,
 * camp, flags, mood and the school's good score.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JobWalkerHelp:JobBase
    {
        [JsonProperty]
        private int helptype;
        public JobWalkerHelp()
        {

        }
      
        protected override void OnInit(params object[] objs) 
        { 
        }
        protected override bool OnCheckFaildCondition()
        {
            return true;
        }
        protected override List<ToilBase> GetToilList()
        {
            List<ToilBase> lis = new List<ToilBase>();

            // The walk uses a move lock and stops within 1 unit of the owner.
            lis.Add(ToilGoto.GotoThing(CMD.OwnerThing, g_emPathEndMode.Touch,0,true).SetMoveLock(true).SetMinDis(1f));
            string desc = "ksXL";
            float t = 5f;
            // Defaults are "ksXL" for 5 seconds. GiveHelp talks 10 seconds and KeepStay 20, and
            // Disciple and Kick only change the animation.
            switch((g_emWalkerCmd)CMD.def.Param)
            {
                case g_emWalkerCmd.Disciple:
                    desc = "kskd";
                    break;
                case g_emWalkerCmd.GiveHelp:
                    desc = "ksXL";
                    t = 10f;
                    break;
                case g_emWalkerCmd.Kick:
                    desc = "ksjujue";
                    break;
                case g_emWalkerCmd.KeepStay:
                    t = 20;
                    desc = "ksXL";
                    break;
            }
            lis.Add(new ToilFaceIdle(CMD.OwnerThing.ID, Worker.ID, t, "交流", true, "ksYH"));
            lis.Add(new ToilIdle(t, false, null, desc).SetFlag("Doing"));

            return lis;
        }

        protected override void OnEnterJob(KStateQUnit unit)
        {
            helptype = ((Npc)CMD.OwnerThing).CheckSpecialFlag(g_emNpcSpecailFlag.HelperType);

        }
        protected override void OnLeaveJob(KStateQUnit unit)
        {
            // Outcomes apply only when the job completed and a command exists. The command is
            // finished before its Param is read for the switch.
            if(Did && CMD !=null)
            {
                Npc owner = CMD.OwnerThing as Npc;
                CMD.FinishCommand();
                //工人
                switch ((g_emWalkerCmd)CMD.def.Param)
                {
                    case g_emWalkerCmd.Disciple:
                        // A helper type of 3 makes the owner a worker with a visitor modifier and
                        // the WaitHelping flag, scoring 2. Other types drop the visitor flag, join
                        // as a worker and score 1.
                        if (helptype == 3)
                        {
                            owner.AddModifier("SysVistorModifier", 1, false, 1).Duration = World.RandomRange(0.5f, 5f) * 600;//0.5-5天后到期
                            owner.SetCamp(ObnoVo.Fight.g_emFightCamp.Player);

                            // Rank Worker; the arguments differ from the else branch in the third
                            // flag.
                            owner.ChangeRank(g_emNpcRank.Worker,true,true,true);
                            owner.AddSpecialFlag(g_emNpcSpecailFlag.WaitHelping);
                            owner.view.fogunit.enabled = true;
                            SchoolMgr.Instance.GoodScore += 2;
                        }
                        else
                        {
                            owner.SetCamp(ObnoVo.Fight.g_emFightCamp.Player);

                            owner.SubSpecialFlag(g_emNpcSpecailFlag.FLAG_ISVISTOR);
                            owner.ChangeRank(g_emNpcRank.Worker, true, false, true);
                            owner.AddMood("JoinSchool");
                            SchoolMgr.Instance.GoodScore ++;

                            owner.view.fogunit.enabled = true;
                        }
                        // Notifies listeners that the owner changed so displays can refresh it.
                        EventMgr.Instance.EventTrigger(g_emEvent.ThingUpdate, owner);

                        break;
                    case g_emWalkerCmd.GiveHelp:
                        //给予物品
                        owner.JobEngine.InterruptJob("NotNeed");

                        SchoolMgr.Instance.GoodScore ++;
                        owner.AddMood("WalkerBeHelp");

                        SchoolMgr.Instance.AddSchoolData(g_emSchoolData.Help, 1);
                        break;
                    case g_emWalkerCmd.Kick:
                        // A visitor that is driven off becomes a Joiner in the Friend camp and is
                        // hidden from fog of war. Any other owner has its current job interrupted.
                        if (owner.IsVistor)
                        {
                            owner.ChangeRank(g_emNpcRank.Joiner, true, false, true);
                            owner.SetCamp(ObnoVo.Fight.g_emFightCamp.Friend);
                            if(owner.view != null)
                                owner.view.fogunit.enabled = false;
                        }
                        //离开
                        else
                        {
                            owner.JobEngine.InterruptJob("NotNeed");
                        }

                        owner.AddMood("WalkerBeKick");


                        break;
                    case g_emWalkerCmd.KeepStay:

                        //等级越高越难被说服
                        float suc = owner.PropertyMgr.Practice.LogicStage * owner.PropertyMgr.Practice.LogicStage * 25;
                        // A stage-0 owner would divide by zero, so the divisor becomes 1.
                        if (suc == 0) suc = 1;
                        float t = Worker.GetProperty("SocialContactBaseSuccess")*owner.PropertyMgr.MoodData.RealMoodValue / suc;

                        if (World.RandomRate(t))
                        {
                            owner.SubSpecialFlag(g_emNpcSpecailFlag.FLAG_ISVISTOR);

                            //升级
                            var md=owner.PropertyMgr.FindModifier("SysVistorModifier") as Modifier.Modifier_Vistor;
                            if(md!=null)
                                md.Join = true;
                            owner.RemoveModifier("SysVistorModifier");

                            // Disciples also unlock their gong for the school; everyone else is
                            // ranked as a worker.
                            if (owner.IsDisciple)
                            {
                                owner.ChangeRank(g_emNpcRank.Disciple, true, false, false);
                                SchoolMgr.Instance.UnLockGong(owner.PropertyMgr.Practice.Gong.Name,true);
                            }
                            else
                                owner.ChangeRank(g_emNpcRank.Worker, true, false, false);

                            owner.view.fogunit.enabled = true;
                            MsgMgr.Instance.AddMsg((int)g_emMsgCmd.Vistor_Accept, owner, null, 0, true, false);
                            owner.SetCamp(ObnoVo.Fight.g_emFightCamp.Player);

                            SchoolMgr.Instance.UpdateCount();
                            EventMgr.Instance.EventTrigger(g_emEvent.ThingUpdate, owner);

                            GameWatch.Instance.Achievement.AddCount(g_emAchievementCountKind.Persuade_Count);

                            EventMgr.Instance.EventTrigger(g_emEvent.UpdateSchool, null);
                        }
                        else
                        {
                            // A failed persuasion interrupts the owner's job only when it is no
                            // longer a visitor.
                            if(!owner.IsVistor)
                                owner.JobEngine.InterruptJob("NotNeed");
                            MsgMgr.Instance.AddMsg((int)g_emMsgCmd.Vistor_Reject, owner, null, 0, true, false);

                        }
                        break;
                }

                // Runs after every outcome once Did is set.
                owner.SubSpecialFlag(g_emNpcSpecailFlag.WaitHelping);
            }

        }
       
        protected override void OnToilFinish( ToilBase toil, g_emJobToilState state)
        {
        }
        protected override void OnToilBegin(ToilBase toil)
        {
            // Both sides show a talk bubble only when the "Doing" idle begins, not during the
            // walk.
            if(toil.Flag== "Doing")
            {
                if(Worker.view != null)
                    Worker.view.AddTalk(false);

                Npc owner = CMD.OwnerThing as Npc;
                if(owner!=null && owner.view != null)
                {
                    owner.view.AddTalk(false);
                }
            }
        }
        public override string GetDesc()
        {
            // Labels follow the command's Param; any other value uses the base description.
            switch ((g_emWalkerCmd)CMD.def.Param)
            {
                case g_emWalkerCmd.Disciple:
                    return "收留";
                case g_emWalkerCmd.GiveHelp:
                    return "提供帮助";
                case g_emWalkerCmd.Kick:
                    return "驱逐";
                case g_emWalkerCmd.KeepStay:
                    return "劝说留下";
            }
            return base.GetDesc();
        }
    }
}
