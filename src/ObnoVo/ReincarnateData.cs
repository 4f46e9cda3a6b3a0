/*
 * Plain data record for a character: names, sex, age, body type, hair, beard and color indices,
 * three backstory ids, features, experiences, clothing stuff, description, int-keyed relations and
 * an int IsHide. Its lists and dictionary start null.
 */
using System.Collections.Generic;

namespace ObnoVo
{
    public class ReincarnateData
    {
        public int ID;
        public string LastName;
        public string FristName;
        public g_emNpcSex Sex;
        public int Age;
        public g_emNpcBodyType BodyType;
        public int Hair;
        public int Beard;
        public int BodyColor;
        public int BackStory1;
        public int BackStory2;
        public int BackStory3;
        public List<string> Features;
        public List<string> Experiences;
        public string ClothesStuff;
        public string Desc;
        public Dictionary<int, string> Relations;
        public int IsHide;
    }
}
