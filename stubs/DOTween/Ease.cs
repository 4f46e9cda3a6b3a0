// Stand-in for DOTween (DG.Tweening): the easing curves the game's tweens name, and OutQuad, the default.
namespace DG.Tweening
{
    public enum Ease
    {
        Linear,
        OutQuad,
        InBack,
        OutElastic,
        InBounce,
    }
}
