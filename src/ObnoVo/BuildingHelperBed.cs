/*
 * When an NPC with no bed, or an invalid one, jumps in, it is given this bed if the building
 * reports a free owner slot.
 */
namespace ObnoVo
{
    public class BuildingHelperBed : BuildingHelperBase
    {
        public override void OnNpcJumpIn(Npc npc)
        {
            if (npc.MyBed == null || !npc.MyBed.IsValid)
            {
                if (Building.HaveFreeOwner())
                {
                    npc.SetBed(Building);
                }
            }
        }
    }
}
