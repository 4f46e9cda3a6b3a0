/*
 * A one-value enum: No, which its own comment marks as switched off.
 */
namespace ObnoVo
{
    public enum emDefMode
    {
        No,//关闭
    }
}
