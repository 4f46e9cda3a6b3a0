/*
 * Declares a job type that adds nothing to JobBase.
 */
namespace ObnoVo
{
    public class JobFindAndCarry : JobBase
    {
        public JobFindAndCarry()
        {
        }
    }
}
