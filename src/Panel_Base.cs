/*
 * Base for UI panels: show, hide and a per-frame update with elapsed time are empty virtual hooks.
 */
using DG.Tweening;
using UnityEngine;
using ObnoVo;
using FairyGUI;
using ObnoVo.UI.InGame;

public abstract class Panel_Base
{
    protected Panel_Base()
    {
    }
    public virtual void OnShow(object[] objs = null)
    {
    }
    public virtual void OnHide()
    {
    }
    public virtual void OnUpdate(float dt)
    {
    }
}
