/*
 * On leave, unless Join is set, makes the owner (Mgr.me) a Joiner in the Friend camp, clears its
 * bed and turns off its fog unit when it has a view; enter and step do nothing.
 */
using Newtonsoft.Json;
using ObnoVo.Fight;

namespace ObnoVo.Modifier
{
    [JsonObject(MemberSerialization.OptIn)]
    public class Modifier_Vistor : ModifierBase
    {
        [JsonProperty]
        public bool Join;

        protected override void OnEnter()
        {
        }

        protected override void OnLeave()
        {
            if (Join)
            {
                return;
            }
            Mgr.me.ChangeRank(g_emNpcRank.Joiner);
            Mgr.me.SetCamp(g_emFightCamp.Friend);
            Mgr.me.SetBed(null);
            if (Mgr.me.view != null)
            {
                Mgr.me.view.fogunit.enabled = false;
            }
        }

        protected override void OnStep(float dt)
        {
        }
    }
}
