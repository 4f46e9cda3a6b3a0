/*
 * Area with no space def, so AddGrid creates no SpaceThing; Building holds its owner.
 */
using Newtonsoft.Json;

namespace ObnoVo
{
    /// <summary>
    /// 建筑的工作位区域：标记建筑的工作格子，不存档，建筑放下时重建
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class AreaBuildingWorkSpace : AreaBase
    {
        public BuildingThing Building;

        public AreaBuildingWorkSpace() : base(null)
        {
        }
    }
}
