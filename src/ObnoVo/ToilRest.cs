/*
 * Declares a toil step with no behavior of its own, so everything it does comes from ToilBase.
 */
namespace ObnoVo
{
    public class ToilRest : ToilBase
    {
        public ToilRest()
        {
        }
    }
}
