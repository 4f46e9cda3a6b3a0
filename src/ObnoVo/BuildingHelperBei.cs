/*
 * On the first step after loading has finished, sends the building's ExDesc to the view as its
 * title if it is non-empty, then never again.
 */
namespace ObnoVo
{
    public class BuildingHelperBei : BuildingHelperBase
    {
        bool title;
        public override void OnStep(float dt)
        {
            if (title || WorldMgr.Instance.IsLoading)
            {
                return;
            }
            title = true;
            if (!string.IsNullOrEmpty(Building.ExDesc))
            {
                Building.View.SendViewMessage("SetTitle", Building.ExDesc);
            }
        }
    }
}
