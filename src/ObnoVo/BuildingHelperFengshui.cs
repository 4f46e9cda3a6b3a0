/*
 * Turns the world's fengshui on when placed and off when picked up; NPC jump-in and jump-out do
 * nothing.
 */
namespace ObnoVo
{
    public class BuildingHelperFengshui : BuildingHelperBase
    {
        public override void OnPutDown()
        {
            World.Instance.OpenFengshui();
        }

        public override void OnPickUp()
        {
            World.Instance.CloseFengshui();
        }

        public override void OnNpcJumpIn(Npc npc)
        {
        }

        public override void OnNpcJumpOut(Npc npc)
        {
        }
    }
}
