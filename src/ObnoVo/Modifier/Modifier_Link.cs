/*
 * Chains NPCs through their "SysNewYearLink" modifiers: Link holds the ID of the next NPC and
 * Follow holds the ID of the NPC before it. SetLink writes both ends of one link, and GetLastLink
 * walks the chain forward from the owner (Mgr.me).
 */
using Newtonsoft.Json;

namespace ObnoVo.Modifier
{
    [JsonObject(MemberSerialization.OptIn)]
    public class Modifier_Link : ModifierBase
    {
        [JsonProperty]
        public int Link;
        [JsonProperty]
        public int Follow;

        /// <summary>
        /// Resolves Link and resets it to 0 when the NPC is missing, invalid, not AtG or dead, so
        /// later GetLastLink calls stop at the owner without a lookup.
        /// </summary>
        public Npc GetLink()
        {
            Npc npc = ThingMgr.Instance.FindThingByID(Link) as Npc;
            if (npc == null || !npc.IsValid || !npc.AtG || npc.IsDeath)
            {
                Link = 0;
                return null;
            }
            return npc;
        }

        public void SetLink(Npc npc)
        {
            if (npc == null || !npc.IsValid || !npc.AtG || npc.IsDeath)
            {
                return;
            }
            Link = npc.ID;
            // The target must carry its own "SysNewYearLink" modifier, which records the owner as
            // its follower.
            Modifier_Link ml =  npc.PropertyMgr.FindModifier("SysNewYearLink") as Modifier_Link;
            ml.Follow = Mgr.me.ID;
        }

        public Npc GetLastLink()
        {
            Npc npc = Mgr.me;
            // With no link, the owner is its own chain end.
            if (Link <= 0)
            {
                return npc;
            }
            Npc linkNpc = GetLink();
            if (linkNpc == null)
            {
                return npc;
            }
            Modifier_Link ml = linkNpc.PropertyMgr.FindModifier("SysNewYearLink") as Modifier_Link;

            // Each pass moves ml to the link modifier of the next NPC; the walk stops at the first
            // modifier whose target no longer resolves.
            while (ml != null && ml.GetLink() != null)
            {
                ml = ml.GetLink().PropertyMgr.FindModifier("SysNewYearLink") as Modifier_Link;
            }

            return ml == null ? linkNpc : ml.Mgr.me;
        }

        protected override void OnEnter()
        {
        }

        protected override void OnLeave()
        {
        }

        protected override void OnStep(float dt)
        {
            
        }
    }
}
