/*
 * A disciple-owned farm area that keeps AreaPlant's behaviour but uses its own tile ID, sets
 * IsDisciple on construction and gives itself its own default name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace ObnoVo
{
    /// <summary>
    /// 弟子药田
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class AreaDisciplePlant : AreaPlant
    {
        protected override int TiledID => -38;

        public AreaDisciplePlant()
        {
            IsDisciple = true;
        }

        protected override void OnInit(AreaTypeDef def)
        {
            if (string.IsNullOrEmpty(Name))
            {
                Name = "药田";
            }
            HasHUD = true;
        }
    }
}
