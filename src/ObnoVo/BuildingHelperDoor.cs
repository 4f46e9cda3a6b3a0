/*
 * Switches a working door between open and closed sprites as NPCs enter and leave. While open,
 * SetLightObstacle and SetMissileObstacle are passed true, and closing passes false. isopen turns
 * repeated enters or leaves into no-ops. A roof whose definition has SpringFlag above 0 replaces
 * the plain texture with the Door_SpringFestival one.
 */
namespace ObnoVo
{
    public class BuildingHelperDoor : BuildingHelperBase
    {
        /// <summary>
        /// Direction captured when the door opened; OnNpcLeave reads this rather than the current
        /// Dir, so closing picks the sprite that matches the opening.
        /// </summary>
        g_emThingDir olddir;
        bool isopen = false;

        public override void OnNpcEnter(Npc npc)
        {
            if (Building.BuildingState == g_emBuildingState.Working)
            {
                if (isopen)
                {
                    return;
                }
                olddir = Building.Dir;
                // A right-facing door shows the plain or festive texture when opened, and any
                // other direction shows the base path with a _Right suffix.
                if (Building.Dir == g_emThingDir.Right)
                {
                    ThingDef roof = ThingMgr.Instance.GetDef(g_emThingType.Building, Building.RoofDef);
                    if (roof != null && roof.Building.SpringFlag > 0)
                    {
                        Building.View.ChangeSpr(ThingMgr.Instance.GetDef(g_emThingType.Building, "Door_SpringFestival").TexPath);
                    }
                    else
                    {
                        Building.View.ChangeSpr(Building.def.TexPath);
                    }
                }
                else
                {
                    Building.View.ChangeSpr(Building.View.GetBaseSprPath(Building.def.TexPath) + "_Right", false);
                }

                Building.SetLightObstacle(true);
                Building.SetMissileObstacle(true);
                isopen = true;
            }
        }

        /// <summary>
        /// Only during loading, the sprite is reset to the plain or festive texture; placement
        /// outside loading leaves it unchanged.
        /// </summary>
        public override void OnPutDown()
        {
            base.OnPutDown();
            if (WorldMgr.Instance.IsLoading)
            {
                ThingDef roof = ThingMgr.Instance.GetDef(g_emThingType.Building, Building.RoofDef);
                if (roof != null && roof.Building.SpringFlag > 0)
                {
                    Building.View.ChangeSpr(ThingMgr.Instance.GetDef(g_emThingType.Building, "Door_SpringFestival").TexPath);
                }
                else
                {
                    Building.View.ChangeSpr(Building.def.TexPath);
                }
            }
        }

        public override void OnNpcLeave(Npc npc)
        {
            if (Building.BuildingState == g_emBuildingState.Working)
            {
                if (!isopen)
                {
                    return;
                }
                // Closing mirrors opening: a door opened while facing right gets the _Right sprite
                // back, and others get the plain or festive texture.
                if (olddir == g_emThingDir.Right)
                {
                    Building.View.ChangeSpr(Building.View.GetBaseSprPath(Building.def.TexPath) + "_Right", false);
                }
                else
                {
                    ThingDef roof = ThingMgr.Instance.GetDef(g_emThingType.Building, Building.RoofDef);
                    if (roof != null && roof.Building.SpringFlag > 0)
                    {
                        Building.View.ChangeSpr(ThingMgr.Instance.GetDef(g_emThingType.Building, "Door_SpringFestival").TexPath);
                    }
                    else
                    {
                        Building.View.ChangeSpr(Building.def.TexPath);
                    }
                }

                Building.SetLightObstacle(false);
                Building.SetMissileObstacle(false);
                isopen = false;
            }
        }
    }
}
