/*
 * Plain data record of one secret that has appeared, without behaviour.
 */
namespace ObnoVo
{
    //已出现的秘闻
    public class SecretData
    {
        public int ID;
        public string Place;
        public float End;           //结束的时间(秒)，0为不结束
        public int Bind;            //绑定的物体ID
    }
}
