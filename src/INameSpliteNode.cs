
//! 名字分割节点：子名字节点挂到最近的分割节点下，按名字查找。
public interface INameSpliteNode
{
    /// <summary>
    /// Implementers pair this with RemoveChild, and both take the same node instance.
    /// </summary>
    void AddChild(UINameNode nameNode);
    void RemoveChild(UINameNode nameNode);
}
