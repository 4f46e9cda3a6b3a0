/*
 * Plain definition record with no logic of its own. Place holds candidate places separated by '|',
 * and Begin, Duration and Interval are counted in days.
 */
namespace ObnoVo
{
    //秘闻定义(Settings/MapStories/Secrets.txt)
    public class SecretDef
    {
        public int ID;
        public string Place;        //可能出现的地点，以|分隔
        public string Name;
        public string Desc;
        public string EndDesc;
        public string Story;
        public bool Auto;           //到时间自动出现
        public bool Once;           //只出现一次
        public float Begin;         //自动出现的起始天数
        public float Duration;      //持续天数
        public float Interval;      //再次出现的间隔天数
    }
}
