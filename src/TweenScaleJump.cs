/*
 * Each time the object is enabled, it jumps to 1.5 times its scale and springs back to normal size
 * over 0.3 seconds with an elastic ease.
 */
using UnityEngine;
using DG.Tweening;
public class TweenScaleJump : MonoBehaviour
{
    private Tweener t;

    private void OnEnable()
    {
        transform.localScale = Vector3.one * 1.5f;
        t = transform.DOScale(1.0f, 0.3f).SetEase(Ease.OutElastic);
    }

    private void OnDisable()
    {

    }
}
