/*
 * When the modifier leaves an NPC whose IsPlayerThing is false, that NPC gets the
 * FLAG_ANIMAL_LEAVEMAP special flag; entering and stepping do nothing.
 */
using Newtonsoft.Json;

namespace ObnoVo.Modifier
{
    [JsonObject(MemberSerialization.OptIn)]
    public class Modifier_GodMonster : ModifierBase
    {
        protected override void OnEnter()
        {
        }

        protected override void OnLeave()
        {
            if (!Mgr.me.IsPlayerThing)
            {
                Mgr.me.AddSpecialFlag(g_emNpcSpecailFlag.FLAG_ANIMAL_LEAVEMAP);
            }
        }

        protected override void OnStep(float dt)
        {
        }
    }
}
