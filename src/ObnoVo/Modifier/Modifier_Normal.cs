/*
 * Adds no behaviour on enter, leave or step. ModifierDef._Base uses this class as its ClassName.
 */
using JsonConvert = Newtonsoft.Json.JsonConvert;
using JsonObjectAttribute = Newtonsoft.Json.JsonObjectAttribute;
using JsonPropertyAttribute = Newtonsoft.Json.JsonPropertyAttribute;
using MemberSerialization = Newtonsoft.Json.MemberSerialization;

namespace ObnoVo.Modifier
{
    [JsonObject(MemberSerialization.OptIn)]
    public class Modifier_Normal : ModifierBase
    {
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
