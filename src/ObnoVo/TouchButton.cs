/*
 * Declares the TouchButton enum with its single value, G_TouchButton_B_Right, set to 1.
 */
namespace ObnoVo
{
    public enum TouchButton
    {
        G_TouchButton_B_Right = 1,
    }
}
