/*
 * Now and then spawns an "Item_Shit" item, sets its Author to the owner's (Mgr.me) name and drops
 * it on the owner's map at the owner's Key.
 */
using JsonConvert = Newtonsoft.Json.JsonConvert;
using JsonObjectAttribute = Newtonsoft.Json.JsonObjectAttribute;
using JsonPropertyAttribute = Newtonsoft.Json.JsonPropertyAttribute;
using MemberSerialization = Newtonsoft.Json.MemberSerialization;
using UnityEngine;

namespace ObnoVo.Modifier
{
    [JsonObject(MemberSerialization.OptIn)]
    public class Modifier_Item_Laxative : ModifierBase
    {
        [JsonProperty]
        private float t;

        protected override void OnEnter()
        {
        }

        protected override void OnLeave()
        {
        }

        protected override void OnStep(float dt)
        {
            t += dt;
            // The limit is rerolled between 30 and 150 on every step, so the drop comes when the
            // serialized timer passes any one roll, often sooner than a single fixed roll would
            // allow.
            if (t >= World.RandomRange(30,150))
            {
                t = 0f;
                ItemThing thing = ThingMgr.Instance.AddItemThing(0, "Item_Shit", Mgr.me.map);
                thing.Author = Mgr.me.GetName();
                Mgr.me.map.DropItem(thing, Mgr.me.Key);
            }
        }
    }
}
