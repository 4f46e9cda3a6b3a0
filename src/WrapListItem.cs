using UnityEngine;
using UnityEngine.UI;

using System;

/// <summary>
/// 具体绑定的节点wrap item
/// </summary>
public class WrapListItem : MonoBehaviour
{
    /// <summary>
    /// 设置显示索引，用于自动插入值
    /// </summary>
    /// <param name="nIndex">N index.</param>
    public virtual void OnItemIndexChange(int nIndex)
    {
        // A Text is required on the same object, or this line throws. Subclasses override it to
        // show their own content.
        GetComponent<Text>().text = nIndex.ToString();
    }
    /// <summary>
    /// 设置显示值
    /// </summary>
    /// <param name="obj">Object.</param>
    public virtual void OnItemDataChange(object obj)
    {
        // obj must not be null.
        GetComponent<Text>().text = obj.ToString();
    }
}
