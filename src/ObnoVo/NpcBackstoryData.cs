/*
 * Plain data record for one NPC backstory: grade, sex, text and begin year, plus preallocated
 * arrays of five base properties, sixteen skill levels, sixteen skill loves and six features.
 */
namespace ObnoVo
{
    public class NpcBackstoryData
    {
        public int ID;
        public string Race;
        public g_emBackstoryGrades Grades;
        public g_emNpcSex Sex;
        public string Name;
        public string Desc;
        public int BeginYear;
        public int[] BaseProperty = new int[5];
        public int[] SkillLevel = new int[16];
        public int[] SkillLove = new int[16];
        public string[] Features = new string[6];
        public bool NotJoinGameStart;
    }
}
