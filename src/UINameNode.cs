/*
 * Links each name node to its nearest name-splitting ancestor and builds the node's name path from
 * the root down. The link is refreshed when the transform's parent changes or through
 * SetAllNameNode, and removed on destruction. Each refresh drops the cached path array, so GetName
 * rebuilds it on the next call.
 */
using UnityEngine;
using System.Collections.Generic;

public class UINameNode : UIComponent
{
    static List<UINameNode> m_lstNameNode = new List<UINameNode>();
    static public void SetAllNameNode(GameObject obj)
    {
        // Passing true includes inactive objects, so hidden nodes are linked too.
        obj.GetComponentsInChildren<UINameNode>(true, m_lstNameNode);
        int nLen = m_lstNameNode.Count;
        for (int nI = 0; nI < nLen; ++nI)
        {
            m_lstNameNode[nI].OnTransformParentChanged();
        }
    }

    string[] m_aryName;
    public void OnTransformParentChanged()
    {
        INameSpliteNode pNewParent = null;
        Transform kTransform = transform;
        if (kTransform.parent != null)
        {
            // The search starts at the parent rather than this transform, so a split node never
            // registers with itself.
            pNewParent = kTransform.parent.GetComponentInParent(typeof(INameSpliteNode)) as INameSpliteNode;
        }
        if (pNewParent != m_Parent)
        {
            if (m_Parent != null)
            {
                m_Parent.RemoveChild(this);
            }
            if (pNewParent != null)
            {
                pNewParent.AddChild(this);
            }
            m_Parent = pNewParent;
        }
        m_aryName = null;
    }

    void OnDestroy()
    {
        if (m_Parent != null)
        {
            m_Parent.RemoveChild(this);
        }

        m_Parent = null;
    }

    protected INameSpliteNode m_Parent;

    public string[] GetName()
    {
        if (null == m_aryName)
        {
            m_lstName.Clear();
            InsertNameIntoList();
            m_aryName = m_lstName.ToArray();
        }
        return m_aryName;
    }

    static List<string> m_lstName = new List<string>();
    void InsertNameIntoList()
    {
        // Ancestors add their names first, so a node named Btn under split Panel, itself under
        // split Root, yields Root, Panel, Btn.
        if (m_Parent is UINameNode)
        {
            (this.m_Parent as UINameNode).InsertNameIntoList();
        }
        m_lstName.Add(name);
    }
}
