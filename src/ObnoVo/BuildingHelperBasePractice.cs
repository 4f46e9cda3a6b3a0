/*
 * Counts NPCs jumping in across all instances through static fields. When the count returns to 0
 * after a jump-out, the shared nextbegin and ani values are reset.
 */
namespace ObnoVo
{
    public class BuildingHelperBasePractice : BuildingHelperBase
    {
        public static float nextbegin = 0;
        public static string ani = null;

        private static int npccount = 0;

        public override void OnNpcJumpIn(Npc npc)
        {
            npccount++;
        }

        public override void OnNpcJumpOut(Npc npc)
        {
            npccount--;
            if (npccount == 0)
            {
                nextbegin = 0;
                ani = null;
            }
        }
    }
}
