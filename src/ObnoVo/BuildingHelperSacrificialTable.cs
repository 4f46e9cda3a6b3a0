/*
 * When placed outside loading, adds a simple action command to the building with the given
 * arguments and marks it as a workspace command.
 */
namespace ObnoVo
{
    public class BuildingHelperSacrificialTable : BuildingHelperBase
    {
        public override void OnPutDown()
        {
            if (WorldMgr.Instance.IsLoading)
            {
                return;
            }
            Building.AddSimpleActionCommand(10, "ketou", "拜祖师", "Sacrificial").WorkSpace = true;
        }
    }
}
