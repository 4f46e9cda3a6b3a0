/*
 * On the first step after loading has finished, sets the view's title to the school's name, then
 * never again.
 */
namespace ObnoVo
{
    public class BuildingHelperGate : BuildingHelperBase
    {
        private bool title;

        public override void OnStep(float dt)
        {
            if (title || WorldMgr.Instance.IsLoading)
            {
                return;
            }
            title = true;
            Building.View.SendViewMessage("SetTitle", SchoolMgr.Instance.Name);
        }
    }
}
