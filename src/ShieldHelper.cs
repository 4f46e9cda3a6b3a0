/*
 * Drives a shield's scale with DOTween. While shown it stays at full size and shakes on each hit.
 * While hidden, a hit pops it up, and Update shrinks it back to zero after one second without
 * further hits.
 */
using DG.Tweening;
using UnityEngine;

public class ShieldHelper : MonoBehaviour
{
    private Tweener hittweener = null;
    private float leavetime = 0;

    void Start()
    {

    }
    private bool isshow = false;
    public void Show() {
        isshow = true;
        this.transform.localScale = Vector3.one;
    }
    /// <summary>
    /// Hiding goes through the hidden branch of BeHit, so the shield pops to full size and then
    /// starts the one-second countdown.
    /// </summary>
    public void Hide() {
        isshow = false;
        BeHit();
    }
    public void SetShow(bool b) {
        isshow = b;
    }
    public void BeHit() {
        if (isshow)
        {
            transform.DOShakeScale(0.1f, 0.2f, 10, 90, true);
            transform.DOShakePosition(0.5f, 0.05f, 10, 90, false, true);
        }
        else {
            // A repeat hit during the pop-up completes the running scale tween, resets to full
            // size, shakes and restarts the countdown.
            if (hittweener != null) {
                hittweener.Kill(true);
                transform.transform.localScale = Vector3.one;
                transform.DOShakeScale(0.1f, 0.3f, 10, 90, true);
                leavetime = 1;
            }
            else {
                hittweener = transform.DOScale(1f, 0.2f).SetEase(Ease.OutElastic);
                leavetime = 1;
            }
        }
    }
    void Update()
    {
        if (!isshow) {
            if (leavetime > 0) {
                leavetime -= Time.deltaTime;
                if (leavetime <= 0) {
                    // Kill(true) completes the pop-up before the shrink tween starts; clearing
                    // hittweener makes the next hit start a new pop-up.
                    hittweener.Kill(true);
                    hittweener = null;
                    transform.DOScale(0f, 0.3f).SetEase(Ease.InBack);
                }
            }
        }
    }
}
