// Stand-in for FoW's blur kinds.
namespace FoW
{
    public enum FogOfWarBlurType
    {
        Bilinear,
    }
}
