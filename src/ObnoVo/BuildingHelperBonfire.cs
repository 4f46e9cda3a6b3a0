/*
 * Ties the fire's visuals and world effects to the drive state. Placement outside loading and
 * drive end call SetLight and SetHeat with true, turn the view's light off and put the fire out.
 * Drive begin does the reverse and shows the fire.
 */
namespace ObnoVo
{
    public class BuildingHelperBonfire : BuildingHelperBase
    {
        public override void OnPutDown()
        {
            if (WorldMgr.Instance.IsLoading)
            {
                return;
            }
            Building.SetLight(true);
            Building.SetHeat(true);
            if (Building.View != null)
            {
                Building.View.TrunOffLight();
            }
        }

        public override void OnPickUp()
        {
        }

        public override void OnDirveBegin()
        {
            Building.SetLight(false);
            Building.SetHeat(false);
            Building.View.TrunOnLight();
            Building.View.SendViewMessage("TurnFire", true);

            // The hot-free point is added only in summer, but OnDriveEnd removes it in every
            // season.
            if (Building.world.Weather.GetSeason() == g_emSeason.Summer)
            {
                Building.map.AddHotFreePoint(Building.Key);
            }
        }

        public override void OnDriveEnd()
        {
            Building.SetLight(true);
            Building.SetHeat(true);
            Building.View.TrunOffLight();
            Building.View.SendViewMessage("TurnFire", false);
            Building.map.RemoveHotFreePoint(Building.Key);
        }
    }
}
