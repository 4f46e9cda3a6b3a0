/*
 * Two help kinds with explicit, fixed integer values.
 */
namespace ObnoVo
{
    public enum UIMiniHelpKind
    {
        Magic = 23,
        Neck = 24,
    }
}
