using UnityEngine;

//! UI脚本的基类：窗口(UIWnd)和名字节点(UINameNode)都从它派生。
public class UIComponent : MonoBehaviour
{
}
