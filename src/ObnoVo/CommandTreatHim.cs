/*
 * Treatment command with the owner npc as patient. CouldBeFind refuses patients that are corpses,
 * have CorpseTime above zero, are fighting or are flagged magic. It then scans the patient's
 * damaged parts for a treatable damage and a drug the finder can get, first from its bag and then
 * from the map. The chosen damage ID and drug item are written to WorkParam0 and WorkParam1 as a
 * side effect of the check.
 */
using Newtonsoft.Json;
using System;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class CommandTreatHim : Command
    {

        public CommandTreatHim()
        {

        }
        protected override bool CouldBeFind(Npc npc)
        {
            bool vret = base.CouldBeFind(npc);
            if (vret == false)
            {
                return false;
            }
            
            var vPatient = this.OwnerThing as Npc;
            if (vPatient.IsCorpse || vPatient.CorpseTime>0 || vPatient.FightBody.IsFighting || vPatient.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_MAGIC)||vPatient.FightBody.IsFighting)
            {
                return false;
            }
            int vKey = npc.map.CheckPath(npc, vPatient.Key, g_emPathEndMode.Touch);
            // Only a path result of exactly 0 rejects here.
            if (vKey == 0)
            {
                return false;
            }

            //匹配患者
            vret = false;
            ItemThing vDrugItem = null;
            NpcBodyData.NpcDamage vNpcDamage = null;
            foreach (var key in vPatient.PropertyMgr.BodyData.DamageParts)
            {
                foreach (var vDamage in key.Damages)
                {
                    // A damage counts only if its def has a nonzero TreatConstant, no treatment is
                    // running on it, its label is None, and its part keeps some integrity.
                    if (vDamage.def.TreatConstant == 0)
                    {
                        continue;
                    }
                    if (vDamage.TreatDuration > 0)
                    {
                        continue;
                    }
                    if (vDamage.def.Lable != g_emDamageLable.None)
                    {
                        continue;
                    }
                    if (vDamage.Part.Integrity <= 0)
                    {
                        continue;
                    }

                    // A drug fits if it has drug data and either lists no parts or lists Any or
                    // this part's kind. The map search below uses the same rule.
                    vDrugItem = npc.Bag.FindItemByTag("Drug", true, 0, 9999, (arg) =>
                    {
                        if (arg.def.Item.Drug == null)
                        {
                            return false;
                        }
                        if (arg.def.Item.Drug.Parts == null)
                        {
                            return true;
                        }
                        if (arg.def.Item.Drug.Parts.Contains(g_emBodyPartKind.Any) || arg.def.Item.Drug.Parts.Contains(key.def.Kind))
                        {
                            return true;
                        }
                        return false;
                    });
                    if (vDrugItem == null)
                    {
                        vDrugItem = npc.map.Things.FindItem(npc, 9999, null, 0, true, "Drug", 0, 9999, (arg) =>
                        {
                            if (arg.def.Item.Drug == null)
                            {
                                return false;
                            }
                            if (arg.def.Item.Drug.Parts == null)
                            {
                                return true;
                            }
                            if (arg.def.Item.Drug.Parts.Contains(g_emBodyPartKind.Any) || arg.def.Item.Drug.Parts.Contains(key.def.Kind))
                            {
                                return true;
                            }
                            return false;
                        }, true);
                    }
                    if (vDrugItem == null)
                    {
                        continue;
                    }

                    // Within one part, later matches overwrite earlier ones, so the last treatable
                    // damage with a drug is chosen. The outer loop stops after the first part that
                    // had any match.
                    vNpcDamage = vDamage;
                    vret = true;
                }
                if (vret)
                {
                    break;
                }
            }
            if (vNpcDamage != null)
            {
                this.WorkParam0 = vNpcDamage.ID;
            }
            // On failure no search returned a drug, so WorkParam1 is set to null while WorkParam0
            // keeps its old value.
            this.WorkParam1 = vDrugItem;
            if (vret == false)
            {
                return false;
            }
            return true;
        }


    }
}
