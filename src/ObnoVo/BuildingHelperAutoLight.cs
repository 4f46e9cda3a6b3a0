/*
 * Switches a working building's sprite to its work texture when sunlight at its tile is below 55,
 * and back to the default texture at 55 or above. A flag records the current choice, so ChangeSpr
 * is only called when crossing the threshold.
 */
namespace ObnoVo
{
    public class BuildingHelperAutoLight : BuildingHelperBase
    {
        private bool on = false;

        public override void OnStep(float dt)
        {
            if (Building == null || Building.BuildingState != g_emBuildingState.Working || World.Instance == null || Building.View == null)
            {
                return;
            }
            float sun = World.Instance.map.GetSunLight(Building.Key);
            if (sun < 55)
            {
                if (!on)
                {
                    Building.View.ChangeSpr(Building.def.Building.WorkTexPath);
                    on = true;
                }
            }
            else
            {
                if (on)
                {
                    Building.View.ChangeSpr(Building.def.GetTexPath());
                    on = false;
                }
            }
        }
    }
}
