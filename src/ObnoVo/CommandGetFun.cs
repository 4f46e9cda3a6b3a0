/*
 * Fun job. It is findable only when WorkParam0, read as an int, is at least 2 and the base rules
 * pass. WorkParam0 must already hold a boxed int before the search, because unboxing null or
 * another type throws.
 */
namespace ObnoVo
{
    /// <summary>
    /// 获得满足值
    /// </summary>
    [Newtonsoft.Json.JsonObjectAttribute(Newtonsoft.Json.MemberSerialization.OptIn)]
    public class CommandGetFun : Command
    {

        protected override bool CouldBeFind(Npc npc)
        {
            if ((int)WorkParam0 < 2)
                return false;

            // 最后才计算查找
            bool b = base.CouldBeFind(npc);
            if (!b) return false;


            // 通过次方式进行满足属性的获取查询
            int i = (int)WorkParam0;

            if (i == 0)
                return false;

            return true;
        }
    }
}
