using UnityEngine;

//! 脚本基类，UIMgr通过它使用查找、创建和销毁对象的方法。
public class MonoBase : MonoBehaviour
{
}
