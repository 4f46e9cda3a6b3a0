// Stands in for FairyGUI's old TreeView and TreeNode over a GList, with this game's modified FairyGUI members
// (TreeNode.data2, ndata, SetHasChild; TreeViewRes with OnAfterExpanded). An expanded folder's children get cells
// from the list's default item, placed after it and rendered by treeNodeRender; collapsing gives them back.
using System;
using System.Collections.Generic;

namespace FairyGUI
{
	public delegate void TreeNodeRenderDelegate(TreeNode node);

	public class TreeNode
	{
		public object data;
		public object data2;
		public int ndata;
		public GComponent cell;
		List<TreeNode> _children;
		bool _expanded;

		public TreeNode(bool hasChild)
		{
			if (hasChild)
				_children = new List<TreeNode>();
		}

		public TreeNode parent { get; private set; }
		internal TreeView tree { get; set; }

		public bool isFolder
		{
			get { return _children != null; }
		}

		public void SetHasChild(bool hasChild)
		{
			if (hasChild && _children == null)
				_children = new List<TreeNode>();
			else if (!hasChild && _children != null)
			{
				RemoveChildren();
				_children = null;
			}
		}

		public bool expanded
		{
			get { return _expanded; }
			set
			{
				if (_children == null || _expanded == value)
					return;
				_expanded = value;
				if (tree != null)
				{
					if (value)
						tree.AfterExpanded(this);
					else
						tree.AfterCollapsed(this);
				}
			}
		}

		public int numChildren
		{
			get { return _children != null ? _children.Count : 0; }
		}

		public TreeNode AddChild(TreeNode child)
		{
			return AddChildAt(child, numChildren);
		}

		public TreeNode AddChildAt(TreeNode child, int index)
		{
			if (_children == null)
				throw new InvalidOperationException("Not a folder node");
			if (child.parent != null)
				child.parent.RemoveChild(child);
			child.parent = this;
			_children.Insert(index, child);
			if (tree != null)
				tree.AfterInserted(child);
			return child;
		}

		public TreeNode RemoveChild(TreeNode child)
		{
			int i = _children != null ? _children.IndexOf(child) : -1;
			if (i != -1)
				RemoveChildAt(i);
			return child;
		}

		public TreeNode RemoveChildAt(int index)
		{
			TreeNode child = _children[index];
			if (tree != null)
				tree.AfterRemoved(child);
			_children.RemoveAt(index);
			child.parent = null;
			return child;
		}

		public void RemoveChildren()
		{
			while (numChildren > 0)
				RemoveChildAt(numChildren - 1);
		}

		public TreeNode GetChildAt(int index)
		{
			return _children[index];
		}

		public int GetChildIndex(TreeNode child)
		{
			return _children != null ? _children.IndexOf(child) : -1;
		}

		internal void SetTree(TreeView value)
		{
			tree = value;
			if (_children != null)
			{
				foreach (TreeNode child in _children)
					child.SetTree(value);
			}
		}
	}

	public class TreeView
	{
		GList _list;
		TreeNode _root;
		public TreeNodeRenderDelegate treeNodeRender;

		/// <summary>
		/// Unlike FairyGUI's TreeView, this stub does not hook the list's item clicks and has no
		/// indent, so cells never expand, collapse or report clicks when clicked; only setting a
		/// node's expanded does that, and every cell sits at the same indent whatever its depth.
		/// </summary>
		public TreeView(GList list)
		{
			_list = list;
			_list.RemoveChildrenToPool();
			_root = new TreeNode(true);
			_root.SetTree(this);
			_root.cell = list;
			_root.expanded = true;
		}

		public TreeNode root
		{
			get { return _root; }
		}

		public void ExpandAll(TreeNode folderNode)
		{
			folderNode.expanded = true;
			for (int i = 0; i < folderNode.numChildren; i++)
			{
				TreeNode child = folderNode.GetChildAt(i);
				if (child.isFolder)
					ExpandAll(child);
			}
		}

		/// <summary>Whether node's cell belongs in the list: all its ancestors are expanded.</summary>
		bool IsShown(TreeNode node)
		{
			for (TreeNode p = node.parent; p != null; p = p.parent)
			{
				if (!p.expanded)
					return false;
			}
			return node.parent != null;
		}

		/// <summary>The list index after node's cell and those of its shown descendants.</summary>
		int IndexAfter(TreeNode node)
		{
			if (node == _root)
				return 0;
			int index = _list.GetChildIndex(node.cell) + 1;
			if (node.expanded)
			{
				for (int i = node.numChildren - 1; i >= 0; i--)
				{
					TreeNode child = node.GetChildAt(i);
					if (child.cell != null)
						return IndexAfter(child);
				}
			}
			return index;
		}

		void CreateCell(TreeNode node)
		{
			TreeNode p = node.parent;
			int i = p.GetChildIndex(node);
			int index = i > 0 ? IndexAfter(p.GetChildAt(i - 1)) : IndexAfter(p);
			node.cell = (GComponent)_list.GetFromPool(null);
			node.cell.data = node;
			_list.AddChildAt(node.cell, index);
			Controller c = node.cell.GetController("expanded");
			if (c != null && c.pageCount > 1)
				c.selectedIndex = node.expanded ? 1 : 0;
			c = node.cell.GetController("leaf");
			if (c != null && c.pageCount > 1)
				c.selectedIndex = node.isFolder ? 0 : 1;
			if (treeNodeRender != null)
				treeNodeRender(node);
			if (node.expanded)
			{
				for (int k = 0; k < node.numChildren; k++)
					CreateCell(node.GetChildAt(k));
			}
		}

		void RemoveCell(TreeNode node)
		{
			for (int k = 0; k < node.numChildren; k++)
			{
				if (node.GetChildAt(k).cell != null)
					RemoveCell(node.GetChildAt(k));
			}
			if (node.cell != null)
			{
				_list.RemoveChildToPool(node.cell);
				node.cell.data = null;
				node.cell = null;
			}
		}

		internal void AfterInserted(TreeNode node)
		{
			node.SetTree(this);
			if (IsShown(node))
				CreateCell(node);
		}

		internal void AfterRemoved(TreeNode node)
		{
			RemoveCell(node);
			node.SetTree(null);
		}

		internal virtual void AfterExpanded(TreeNode node)
		{
			if (node == _root || !IsShown(node) || node.cell == null)
				return;
			Controller c = node.cell.GetController("expanded");
			if (c != null && c.pageCount > 1)
				c.selectedIndex = 1;
			for (int k = 0; k < node.numChildren; k++)
				CreateCell(node.GetChildAt(k));
		}

		internal virtual void AfterCollapsed(TreeNode node)
		{
			if (node.cell == null)
				return;
			Controller c = node.cell.GetController("expanded");
			if (c != null && c.pageCount > 1)
				c.selectedIndex = 0;
			for (int k = 0; k < node.numChildren; k++)
				RemoveCell(node.GetChildAt(k));
		}
	}

	/// <summary>The tree of the warehouse panel: tells when a folder has been expanded.</summary>
	public class TreeViewRes : TreeView
	{
		public event Action<TreeNode> OnAfterExpanded;

		public TreeViewRes(GList list)
			: base(list)
		{
		}

		internal override void AfterExpanded(TreeNode node)
		{
			base.AfterExpanded(node);
			if (OnAfterExpanded != null)
				OnAfterExpanded(node);
		}
	}
}
