/*
 * Moves whatever the npc holds in hand into its bag and succeeds in the same entry call, with no
 * work during later steps.
 */
using Newtonsoft.Json;

namespace ObnoVo {
    /// <summary>
    /// 将物品从手持状态转移到背包中
    /// </summary>
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class ToilMoveItemToBag : ToilBase {
        
        public ToilMoveItemToBag() {
        }
        
        public ToilMoveItemToBag(BuildingThing _building) {
        }

        protected override void OnEnterToil(KStateQUnit unit) {
            npc.MoveItemInHand2Bag();
            unit.IsFinished = true;
            m_bDid = true;
        }
    }
}
