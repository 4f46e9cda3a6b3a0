/*
 * Describes an action button for a selected thing: display fields plus delegate hooks that callers
 * invoke with the thing and area. By default a button is valid, enabled, never shown as pressed,
 * does nothing, and targets the origin.
 */
using UnityEngine;
using ObnoVo;

public class ThingUIActionBntBase
{

    public g_emSelectThingSort ThingSort;
    public int index;
    public bool Hide;
    public string Name;
    public string Icon;
    public string Desc;
    public string Flag;

    //寻路需要
    public System.Func<Thing, AreaBase, Vector3> GetTargetPos = (a, b) => { return Vector3.zero; };
    public System.Func<Thing, AreaBase, bool> IsVaild = (t, a) => { return true; };
    public System.Action<Thing, AreaBase> Act = (t, a) => { };
    public g_emBehaviourWorkKind WorkKind;
    //自定义命令显示 选中状态 需要
    public System.Func<Thing, AreaBase, bool> IsActed = (t, a) => { return false; };
    //真实功能的 外部按钮要不要 按下
    public System.Func<Thing, AreaBase, bool> IsEnable = (t, a) => { return true; };
}
