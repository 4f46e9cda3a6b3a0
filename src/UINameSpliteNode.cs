/*
 * Acts as a lookup point for the name nodes that register with it, indexing them by GameObject
 * name. Get and GetGameObject walk a name path one segment per split node. They descend through
 * nested split nodes until the last segment, which is resolved in the final node's own index.
 */
using UnityEngine;
using System.Collections.Generic;

public class UINameSpliteNode : UINameNode
    , INameSpliteNode
{
    public INameSpliteNode NameParent
    {
        get { return m_Parent; }
    }

    Dictionary<string, UINameNode> m_dictNameNode = new Dictionary<string, UINameNode>();

    public void AddChild(UINameNode nameNode)
    {
        if (nameNode != null)
        {
            // The index is keyed by name, so a later child with the same name replaces the earlier
            // entry.
            m_dictNameNode[nameNode.name] = nameNode;
        }
    }
    public void RemoveChild(UINameNode nameNode)
    {
        if (nameNode != null)
        {
            m_dictNameNode.Remove(nameNode.name);
        }
    }

    public UINameNode GetNext(string szNext)
    {
        return m_dictNameNode.ContainsKey(szNext) ? m_dictNameNode[szNext] : null;
    }

    public T Get<T>(string[] aObjs, int nNowIdx) where T : UnityEngine.Component
    {
        // Every segment but the last must name a split node; for path A, B, C from index 0, A and
        // B are descended and C is looked up in B's index.
        if (aObjs.Length - 1 > nNowIdx)
        {
            var cNowPath = GetNext(aObjs[nNowIdx]) as UINameSpliteNode;
            if (cNowPath == null)
            {
                return null;
            }
            return cNowPath.Get<T>(aObjs, nNowIdx + 1);
        }
        else
        {
            UINameNode cUINameNode = GetNext(aObjs[nNowIdx]);
            if (GetNext(aObjs[nNowIdx]) == null)
            {
                return null;
            }
            // Returns null when the named node has no T component.
            return cUINameNode.GetComponent<T>();
        }
    }

    public GameObject GetGameObject(string[] aObjs, int nNowIdx)
    {
        if (aObjs.Length - 1 > nNowIdx)
        {
            var cNowPath = GetNext(aObjs[nNowIdx]) as UINameSpliteNode;
            if (cNowPath == null)
            {
                return null;
            }
            return cNowPath.GetGameObject(aObjs, nNowIdx + 1);
        }
        else
        {
            UINameNode cUINameNode = GetNext(aObjs[nNowIdx]);
            if (GetNext(aObjs[nNowIdx]) == null)
            {
                return null;
            }
            return cUINameNode.gameObject;
        }
    }
}
