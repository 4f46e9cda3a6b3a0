/*
 * Marks Things as inside a life area: IsInAreaLife is set when a Thing enters one of this area's
 * cells and cleared when it leaves. NPC entry and Show add no behaviour of their own.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class AreaLife : AreaBase
    {
        public AreaLife() : base((string)null)
        {
        }

        protected override void OnInit(AreaTypeDef def)
        {
        }
        protected override void OnThingEnter(int key, Thing thing)
        {
            thing.IsInAreaLife = true;
        }
        protected override void OnThingLeave(int key, Thing thing)
        {
            thing.IsInAreaLife = false;
        }

        /// <summary>
        /// The empty body means an NPC entering takes no action here.
        /// </summary>
        protected override void OnNpcEnter(int key, Npc thing)
        {
        }
        public override void Show(bool show, bool clean = true)
        {
            base.Show(show, clean);
        }
    }
}
