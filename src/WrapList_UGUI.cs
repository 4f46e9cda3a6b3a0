/*
 * Recycling list view: a small pool of clones of the first child is repositioned as the parent
 * KScrollRect scrolls, so only items near the viewport are shown as objects. PassItemCalc turns
 * item indices into offsets along the scroll axis from a base size plus optional per-index sizes.
 * SetWrapItem turns the viewport offset into a first index and a run of positions. WrapListSetter
 * assigns those positions to pooled children, reusing any child already showing the same index.
 * WrapListDataSetter supplies either list entries or bare indices to each child's WrapListItem.
 * One of the public Init overloads must run before Refresh or the size setters, because Init
 * caches the scroll rect and the template child.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// UGUI的循环列表
/// 通过不断对子节点设new 位置
/// 但如果childItem支持某项要求
/// 每个顶层的值可能却不一样（一般的listitem大家大小都一样） 
/// </summary>
public class WrapList_UGUI : MonoBehaviour
{
    /// <summary>
    /// Local position of item 0, and the origin from which all offsets are measured.
    /// </summary>
    [SerializeField]
    private Vector2 _vecStart;
    /// <summary>
    /// Base item size along the scroll axis: used as the height when vertical and as the width when
    /// horizontal.
    /// </summary>
    [SerializeField]
    private float _fHeight;
    //横向 or纵向的？
    public bool isHorizontal;
    public Vector2 vecStart
    {
        get
        {
            return _vecStart;
        }
        set
        {
            // Unchanged values return early. Otherwise the end marker is moved and the visible
            // items are laid out again.
            if (_vecStart == value)
                return;

            _vecStart = value;
            ResetContentView();
            Refresh();
        }
    }
    public float fItemSize
    {
        get
        {
            return _fHeight;
        }
        set
        {
            if (_fHeight == value)
                return;
            _fHeight = value;
            ResetContentView();
            Refresh();
        }
    }
    //计算用接口
    PassItemCalc m_cPassCalc;
    PassItemCalc PassCalc
    {
        get
        {
            // Created on first use with the current base size. ResetContentView pushes later size
            // changes into it.
            if (m_cPassCalc == null)
            {
                m_cPassCalc = new PassItemCalc();
                m_cPassCalc.SetBaseValue(fItemSize);
            }
            return m_cPassCalc;
        }
    }
    //滚动视图接口 刷新用这个就行了
    KScrollRect m_inCalcScrollRect;
    /// <summary>
    /// 设置子节点内容用接口
    /// </summary>
    /// <value>The passSetter.</value>
    WrapListDataSetter m_Data = new WrapListDataSetter();
    /// <summary>
    /// 子节点位置与内容设置用接口
    /// </summary>
    /// <value>The m_ setter.</value>
    WrapListSetter m_Setter;
    /// <summary>
    /// 计算用 最左对象
    /// </summary>
    RectTransform rtStart;
    /// <summary>
    /// 计算用 最右（下）对象
    /// </summary>
    RectTransform rtEnd;

    #region 	计算子节点位置 and 数据
    //计算用类
    class PassItemCalc
    {
        //基础大小
        float m_fBaseValue;
        //特殊值的索引集
        Dictionary<int, float> m_dictSpecValue = new Dictionary<int, float>();
        //特殊值索引表（升序）
        List<int> m_lstIdx = new List<int>();
        //清空特殊
        public void ClearSpecValue()
        {
            m_dictSpecValue.Clear();
            m_lstIdx.Clear();
        }
        //添加特殊值
        void AddSpecValue(int nIdx, float fValue)
        {
            // A new index is appended and the list re-sorted, so m_lstIdx stays ascending and
            // mirrors the dictionary keys. An existing index only has its size replaced, so no
            // index is listed twice.
            if (!m_dictSpecValue.ContainsKey(nIdx))
            {
                m_lstIdx.Add(nIdx);
                m_lstIdx.Sort();
            }

            m_dictSpecValue[nIdx] = fValue;
        }
        //删除添加特殊值
        void RemoveSpecValue(int nIdx)
        {
            if (m_dictSpecValue.ContainsKey(nIdx))
            {
                m_dictSpecValue.Remove(nIdx);
                m_lstIdx.Remove(nIdx);
            }
        }
        public void AddSpec(int nIdx, float fValue)
        {
            // Setting an index back to the base size deletes its entry. Only sizes that differ
            // from the base are stored, which keeps the offset walks short.
            if (fValue == m_fBaseValue)
                RemoveSpecValue(nIdx);
            else
                AddSpecValue(nIdx, fValue);
        }
        //根据偏移值获取需要展示的最上（左）对象
        public int GetFisrtUseIndex(float fValue)
        {
            // Walks the sorted special indices except the last, adding up the end offset of each
            // special item. With base 20 and specials {2:50, 5:30}, item 2 ends at 2*20+50 = 90;
            // fValue 30 gives min(2, floor(30/20)) = 1, and fValue 70 gives min(2, 3) = 2. With
            // fewer than two specials the loop is skipped and the result is floor(fValue/20), so
            // 45 gives 2.
            float fDealedValue = 0;
            int nDealedSpecNum = 0;
            for (int i = 0; i < m_lstIdx.Count - 1; i++)
            {
                int nSmallestIdx = m_lstIdx[i];
                float fTemp = fDealedValue + (nSmallestIdx - nDealedSpecNum) * m_fBaseValue + m_dictSpecValue[nSmallestIdx];
                //最小值比当前值大，那用最小值-还是这个>对应的i
                if (fTemp > fValue)
                {
                    // Min caps the result at the special index, since an offset before that item's
                    // end cannot lie in a later item.
                    return Mathf.Min(nSmallestIdx, Mathf.FloorToInt((fValue - fDealedValue) / m_fBaseValue) + nDealedSpecNum);
                }
                else
                {
                    fDealedValue = fTemp;
                    nDealedSpecNum = nSmallestIdx;
                }
            }
            //都中没中吗。。。那只能中间隔了
            return Mathf.FloorToInt((fValue - fDealedValue) / m_fBaseValue) + nDealedSpecNum;
        }

        public void SetBaseValue(float fValue)
        {
            m_fBaseValue = fValue;
            // Sizes below 1, including 0 from an unset serialized field, fall back to 20, so the
            // divisions in GetFisrtUseIndex never divide by zero.
            if (m_fBaseValue < 1)
                m_fBaseValue = 20;
        }

        /// <summary>
        /// Start offset of item nIdx: the base size times the number of ordinary items before it,
        /// plus the sizes of the special items before it. With base 20 and a special {2:50}, item 4
        /// starts at 20*(4-1)+50 = 110, that is 20+20+50+20.
        /// </summary>
        public float GetStartValue(int nIdx)
        {
            float fValue = 0;
            int nSpecNum = 0;//特殊值的数量
            for (int i = 0; i < m_lstIdx.Count; i++)
            {
                int nSmallestIdx = m_lstIdx[i];
                // The list is ascending, so the first index at or past nIdx ends the walk.
                if (nSmallestIdx >= nIdx)
                    break;
                else
                {
                    fValue += m_dictSpecValue[nSmallestIdx];
                    nSpecNum++;
                }
            }
            return m_fBaseValue * (nIdx - nSpecNum) + fValue;
        }

        public float GetSize(int nIdx)
        {
            return m_dictSpecValue.ContainsKey(nIdx) ? m_dictSpecValue[nIdx] : m_fBaseValue;
        }
    }

    /// <summary>
    /// 由子节点和包含的wraplistitem组合而成
    /// </summary>
    class WrapListChildTransform
    {
        public WrapListItem WrapItem { get; private set; }
        public Transform t { get; private set; }
        /// <summary>
        /// 它要展示的对象
        /// </summary>
        /// <value>The index of the wrap item.</value>
        public int nWrapItemIndex { get; private set; }
        WrapList_UGUI m_cWrapList;
        public void Init(Transform t, WrapList_UGUI cWrapList)
        {
            // -1 marks a child with no item bound, so the next SetWrapItemIndex always differs and
            // fills the child.
            nWrapItemIndex = -1;
            this.t = t;
            WrapItem = t.GetComponent<WrapListItem>();
            m_cWrapList = cWrapList;
        }

        public void SetWrapItemIndex(int nIndex)
        {
            t.gameObject.SetActiveEx(true);
            // The child is activated on every call, but its content is only pushed when the index
            // changes. ResetWrapItemIndex forces a new push after the data changes.
            if (nWrapItemIndex == nIndex)//相同的还是不用再调用什么了
                return;
            nWrapItemIndex = nIndex;
            m_cWrapList.SetWrapItem(this);
        }

        public void SetPostion(Vector2 vecPos)
        {
            t.localPosition = vecPos;
        }

        public void SetNotUse()
        {
            t.gameObject.SetActiveEx(false);
        }

        public void ResetWrapItemIndex()
        {
            nWrapItemIndex = -1;
        }
    }

    /// <summary>
    /// 根据位置设置实际对象
    /// </summary>
    class WrapListSetter
    {
        WrapList_UGUI m_WrapList;
        //基节点
        Transform m_Base;
        public void Init(Transform tBase, WrapList_UGUI cWrapList)
        {
            // tBase is the hidden template. Clones are made from it under the same parent.
            m_Base = tBase;
            m_WrapList = cWrapList;
        }
        //开始的索引
        int m_nStartWrapItemIndex;
        public void SetStartIndex(int nStartIndex)
        {
            m_nStartWrapItemIndex = nStartIndex;
        }
        //数据变化时清空所有子节点的索引
        public void ResetAllIndex()
        {
            // Clearing the map and setting every child to -1 makes the next SetAllChild treat all
            // children as free, so each one is refilled with the new data.
            m_dictChildIdx.Clear();
            for (int i = 0; i < m_lstAllChild.Count; i++)
                m_lstAllChild[i].ResetWrapItemIndex();
        }
        //位置集
        List<Vector2> m_lstPostion = new List<Vector2>();
        public void AddPosition(Vector2 vecPos)
        {
            m_lstPostion.Add(vecPos);
        }
        /// <summary>
        /// 需要展示的对象<位置id,idx>
        /// </summary>
        Dictionary<int, int> m_dictChildIdx = new Dictionary<int, int>();
        /// <summary>
        /// 所有的子节点
        /// </summary>
        List<WrapListChildTransform> m_lstAllChild = new List<WrapListChildTransform>();
        /// <summary>
        /// 当前不被使用的子节点（加快速度）
        /// </summary>
        List<int> m_lstNotInUseNow = new List<int>();
        //设置
        public void SetAllChild()
        {
            // This pass shows indices from start to start + positions - 1. Children outside that
            // range, including those at -1, become free for reuse; for example, start 3 with 5
            // positions keeps the children showing 3 to 7.
            int nMaxWrapItemIndex = m_nStartWrapItemIndex + m_lstPostion.Count - 1;
            //1、检测已经在使用中的对象，如果它的索引不在新开始和结束对象中位，加入未使用集
            for (int i = 0; i < m_lstAllChild.Count; i++)
            {
                int nIdx = m_lstAllChild[i].nWrapItemIndex;
                if (nIdx < m_nStartWrapItemIndex || nIdx > nMaxWrapItemIndex)
                {
                    m_lstNotInUseNow.Add(i);
                }
            }
            //2、设置所有子节点的位置
            for (int i = 0; i < m_lstPostion.Count; i++)
            {
                // Positions were queued by AddPosition in index order, so position i belongs to
                // item start + i.
                SetTransform(m_nStartWrapItemIndex + i, m_lstPostion[i]);
            }
            //3、还原没有被使用到的对象
            RefreshNotInUse();
            // The queue is emptied so the next SetWrapItem starts fresh.
            m_lstPostion.Clear();
        }

        void SetTransform(int nWrapItemIndex, Vector2 vecPos)
        {
            WrapListChildTransform cTemp;
            //1、已经在用且位置不变
            if (m_dictChildIdx.ContainsKey(nWrapItemIndex))
            {
                cTemp = m_lstAllChild[m_dictChildIdx[nWrapItemIndex]];
            }
            //2、有可用
            else if (m_lstNotInUseNow.Count > 0)
            {
                // Free children are taken from the end of the list. The new index is mapped before
                // the child's old index is removed, and the old index lies outside the current
                // range, so the two keys differ.
                int nLast = m_lstNotInUseNow.Count - 1;
                int nAllIdx = m_lstNotInUseNow[nLast];
                m_lstNotInUseNow.RemoveAt(nLast);
                WrapListChildTransform cUseChild = m_lstAllChild[nAllIdx];
                m_dictChildIdx[nWrapItemIndex] = nAllIdx;
                m_dictChildIdx.Remove(cUseChild.nWrapItemIndex);
                cTemp = cUseChild;
            }
            //3、木有可用
            else
            {
                // No free child is left, so the template is cloned under its parent. The clone
                // starts inactive like the template, and SetWrapItemIndex below activates it.
                Transform tTemp = GameObject.Instantiate(m_Base, m_Base.position, m_Base.rotation, m_Base.parent);
                cTemp = new WrapListChildTransform();
                cTemp.Init(tTemp, m_WrapList);
                m_lstAllChild.Add(cTemp);

                m_dictChildIdx[nWrapItemIndex] = m_lstAllChild.Count - 1;
            }
            // The position is set before the index, so WrapListItem callbacks run with the child
            // already in place.
            cTemp.SetPostion(vecPos);
            cTemp.SetWrapItemIndex(nWrapItemIndex);
        }
        //不使用对象的置隐
        void RefreshNotInUse()
        {
            // Hidden children keep their index and map entry. If that index comes back into range,
            // the child is reactivated without reloading its content.
            for (int i = 0; i < m_lstNotInUseNow.Count; i++)
            {
                m_lstAllChild[m_lstNotInUseNow[i]].SetNotUse();
            }
            m_lstNotInUseNow.Clear();
        }

    }

    class WrapListDataSetter
    {
        /// <summary>
        /// Number of items the list can show, in either mode.
        /// </summary>
        public int nMax { get; private set; }
        System.Collections.IList iList;
        /// <summary>
        /// 根据wrapItemIndex获取对象
        /// </summary>
        /// <returns>The data.</returns>
        /// <param name="nIndex">Index.</param>
        public object GetData(int nIndex)
        {
            // Indices outside 0 to nMax - 1 return null rather than throwing.
            if (nIndex >= 0 && nIndex < nMax)
                return iList[nIndex];
            return null;
        }

        public bool HasData(int nIndex)
        {
            // True only in list mode, whatever the index. In count-only mode, children show their
            // index instead.
            return iList != null;
        }

        public void SetData(int nMax)
        {
            // Count-only mode: children receive their index rather than data.
            iList = null;
            this.nMax = nMax;
        }

        public void SetData(System.Collections.IList iList)
        {
            this.iList = iList;
            this.nMax = iList.Count;
        }
    }
    #endregion
    #region 	修改节点大小
    /// <summary>
    /// The scroll rect and template are cached only once. Indices are reset on every call so
    /// children already on screen reload with the new data.
    /// </summary>
    void Init()
    {
        CacheScrollRect();
        CacheChildren();
        m_Setter.ResetAllIndex();
    }

    public void Init(int nMaxCount)
    {
        Init();
        // Data must be set before MakeContentCanView, which places the end marker using nMax.
        m_Data.SetData(nMaxCount);
        MakeContentCanView();
        Refresh();
    }

    public void Init(IList iList)
    {
        Init();
        m_Data.SetData(iList);
        MakeContentCanView();
        Refresh();
    }
    //检测内容节点在编辑器中是否能全展示，不能全展示的自动补齐点（为后面制造能提前滑动多一点点的效果做准备）
    void MakeContentCanView()
    {
        // Runs only in play mode, so calls made in the editor create no marker objects.
        if (!Application.isPlaying)
            return;
        // Two 1×1 marker objects, rtStart and rtEnd, mark both ends of the full list along the
        // scroll axis.
        if (rtStart == null)
        {
            GameObject go = new GameObject("rtStart", typeof(RectTransform));
            go.transform.SetParent(this.transform);
            rtStart = go.transform as RectTransform;
            rtStart.sizeDelta = Vector2.one;
        }
        rtStart.localPosition = _vecStart;
        if (rtEnd == null)
        {
            GameObject go = new GameObject("rtEnd", typeof(RectTransform));
            go.transform.SetParent(this.transform);
            rtEnd = go.transform as RectTransform;
            rtEnd.sizeDelta = Vector2.one;
        }
        // GetStartValue(nMax) is the total length of all items. With 15 items of base 20 it is
        // 300, so a vertical list starting at (0,0) puts rtEnd at (0,-300).
        float fEndValue = PassCalc.GetStartValue(m_Data.nMax);
        rtEnd.localPosition = GetPostionByDelta(fEndValue);
    }
    //重新缓存节点大小
    void ResetContentView()
    {
        // The calculator's base size is updated before the end marker is recomputed from it.
        PassCalc.SetBaseValue(fItemSize);
        MakeContentCanView();
    }
    //注意。。这玩意刷新会自己动的
    [ContextMenu("Init")]
    void Test()
    {
        // Context-menu entry that fills the list with 15 strings.
        Init(new List<string>()
        {
            "a",
            "b",
            "c",
            "d",
            "e",
            "f",
            "g",
            "h",
            "i",
            "j",
            "k",
            "l",
            "m",
            "n",
            "o"
        });
    }

    #endregion
    #region 	基础方法
    //确认子节点数据集有了
    void CacheChildren()
    {
        if (m_Setter != null)
            return;
        // The first child is the template: it is hidden, and only its clones are shown. At least
        // one child must exist, since GetChild(0) throws otherwise.
        Transform t = transform.GetChild(0);
        t.gameObject.SetActive(false);
        m_Setter = new WrapListSetter();
        m_Setter.Init(t, this);
    }

    //强行找到父UGui上的KScrollRect
    void CacheScrollRect()
    {
        // The null check keeps the listener from being added more than once.
        if (m_inCalcScrollRect != null)
            return;
        // GetComponentInParent also checks this GameObject. Every scroll-value change then re-lays
        // out the visible items.
        m_inCalcScrollRect = GetComponentInParent<KScrollRect>();
        m_inCalcScrollRect.onValueChanged.AddListener(OnScrollRectValueChange);
    }
    //滚动条滚动时刷新
    void OnScrollRectValueChange(Vector2 vec)
    {
        Refresh();
    }
    //根据算出来的位置偏移值获取实际的偏移值
    //横向的话，就某一个XX往后延
    Vector2 GetPostionByDelta(float fLocateValue)
    {
        // Horizontal lists grow toward +x and vertical ones toward -y. With _vecStart (10,0) and
        // offset 40, horizontal gives (50,0) and vertical gives (10,-40).
        if (isHorizontal)
        {
            return new Vector2(_vecStart.x + fLocateValue, _vecStart.y);
        }
        else
        {
            return new Vector2(_vecStart.x, _vecStart.y - fLocateValue);
        }
    }
    /// <summary>
    /// 根据实际偏移值x,y来刷新对象
    /// </summary>
    /// <param name="x">The x coordinate.</param>
    /// <param name="y">The y coordinate.</param>
    /// <param name="vecSize">Vec size.</param>
    void SetWrapItem(float x, float y, Vector2 vecSize)
    {
        float fValue = 0;
        // fValue is how far the viewport edge has scrolled past item 0 along the scroll axis.
        if (isHorizontal)
        {
            fValue = x - _vecStart.x;
        }
        else
        {
            fValue = _vecStart.y - y;
        }
        //起始索引
        int nSelectIndex = Mathf.Max(0, PassCalc.GetFisrtUseIndex(fValue));
        float fDeltaValue = PassCalc.GetStartValue(nSelectIndex);
        //设置开始需要展示的索引
        m_Setter.SetStartIndex(nSelectIndex);
        //计算内容的偏移值
        for (int i = 0; nSelectIndex + i < m_Data.nMax; i++)
        {
            m_Setter.AddPosition(GetPostionByDelta(fDeltaValue));
            fDeltaValue += PassCalc.GetSize(i + nSelectIndex);
            //当下个对象无法展示时退出
            if (isHorizontal)
            {
                if (_vecStart.x + fDeltaValue > vecSize.x + x)
                    break;
            }
            else
            {
                // Vertical example with start (0,0), base 20, y = -45 and view height 100: fValue
                // is 45, the first index is 2 at offset 40, and the loop stops once the running
                // offset passes 145, at 160 after item 7. Items 2 to 7 are laid out.
                if (_vecStart.y - fDeltaValue < y - vecSize.y)
                    break;
            }
        }
        //设置下面方法里面进行
        m_Setter.SetAllChild();
    }

    public void Refresh()
    {
        Bounds bContent = m_inCalcScrollRect.ContentBounds;
        //左下角的显示部分的大小
        Bounds bView = m_inCalcScrollRect.ViewBounds;
        // Passes the view's left edge relative to the content's left edge, the view's top edge
        // relative to the content's top edge, and the view size.
        SetWrapItem(bView.min.x - bContent.min.x, bView.max.y - bContent.max.y, bView.size);
    }

    void SetWrapItem(WrapListChildTransform cWrapItem)
    {
        // Children without a WrapListItem are only positioned. In list mode, an index at or past
        // nMax yields null data.
        if (cWrapItem.WrapItem != null)
        {
            if (m_Data.HasData(cWrapItem.nWrapItemIndex))
                cWrapItem.WrapItem.OnItemDataChange(m_Data.GetData(cWrapItem.nWrapItemIndex));
            else
                cWrapItem.WrapItem.OnItemIndexChange(cWrapItem.nWrapItemIndex);
        }
    }
    #endregion
}
