/*
 * Splits a count off an item stack into the npc's hand, optionally moves it into the bag, then
 * waits 0.2 seconds of keeptime before succeeding. The item is saved as its ID in nP1 and looked
 * up after loading.
 */
using Newtonsoft.Json;
using ObnoVo;

namespace ObnoVo
{
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class ToilPickUp : ToilBase
    {
        [JsonProperty]
        int pickcount = 0;
        [JsonProperty]
        int trypick = 0;
        [JsonProperty]
        bool bag;
        [JsonProperty]
        bool ccmd;

        /// <summary>
        /// Not serialized; restored from nP1 in OnAfterLoad.
        /// </summary>
        ItemThing item;

        public ToilPickUp()  { }

        public ToilPickUp(ItemThing _item, int count = 0, int trymore = 0, bool tobag = false, bool notsplitcmd = false)
        {
            // A count of 0 takes every free unit of the stack as it stands at construction.
            pickcount = count;
            if (pickcount == 0) {
                pickcount = _item.FreeCount;
            }
            item = _item;
            trypick = trymore;
            ccmd = notsplitcmd;
            bag = tobag;
        }

        public override string ToilAnimation {
            get {
                if (item != null && item.AtG) {
                    return "gain";
                }
                return null;
            }
        }

        protected override void OnGetSaveData(SaveLoad.SL_Toil data)
        {
            if (item != null) {
                data.nP1 = item.ID;
            }
        }

        protected override void OnAfterLoad(SaveLoad.SL_Toil data)
        {
            // A missing item is logged and left null, and OnEnterToil dereferences it.
            item = ThingMgr.Instance.FindThingByID(data.nP1) as ItemThing;
            if(item == null) {
                KLog.Err("ToilPickUp OnAfterLoad");
            }
        }

        protected override void OnEnterToil(KStateQUnit unit)
        {
            npc.view.Face2Pos(item.ViewPos);

            if (trypick > 0)
            {
                // The extra amount is capped by what remains free beyond pickcount. Example:
                // FreeCount 10, pickcount 6 and trypick 5 give trypick 4 and pickcount 10.
                if (item.FreeCount - pickcount < trypick)
                {
                    trypick = item.FreeCount - pickcount;
                }

                pickcount += trypick;
            }

            // The split flag is the inverse of ccmd, so notsplitcmd true passes false.
            var pickitem = item.Split(pickcount, !ccmd);
            GetActor().PickItem(pickitem);
            if (bag) {
                GetActor().MoveItemInHand2Bag();
            }
        }

        protected override void OnStepToil(float dt, KStateQUnit unit)
        {
            // Progress runs from 0 to 1 over 0.2 seconds.
            SetProgress(unit.keeptime / 0.2f);
            if (unit.keeptime >= 0.2f)
            {
                unit.IsFinished = true;
                m_bDid = true;
            }
        }

        public override string GetDesc() {
            return "拾取";
        }

    }
}
