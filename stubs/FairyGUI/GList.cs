// Stands in for FairyGUI's GList: items made from the list's default item through a pool, itemRenderer/numItems,
// selection by the items' selected state (which a selection controller follows), onClickItem. A virtual list keeps
// all its items (nothing is drawn).
using System;
using System.Collections.Generic;

namespace FairyGUI
{
	public delegate void ListItemRenderer(int index, GObject item);

	public class GList : GComponent
	{
		internal string defaultItem;
		public ListItemRenderer itemRenderer;
		public ListSelectionMode selectionMode = ListSelectionMode.Single;
		/// <summary>
		/// layout and columnGap are only stored: items keep their own positions here, while
		/// FairyGUI places the items by these.
		/// </summary>
		public ListLayoutType layout = ListLayoutType.SingleColumn;
		public bool foldInvisibleItems;
		public bool scrollItemToViewOnClick = true;
		public int columnGap;
		/// <summary>The parent's controller whose page follows the selected item.</summary>
		public Controller selectionController;
		Dictionary<string, Queue<GObject>> _pool = new Dictionary<string, Queue<GObject>>();

		public GList()
		{
			scrollPane = new ScrollPane(this);
		}

		public EventListener onClickItem { get { return GetListener("onClickItem"); } }
		public EventListener onRightClickItem { get { return GetListener("onRightClickItem"); } }

		internal GObject GetFromPool(string url)
		{
			if (string.IsNullOrEmpty(url))
				url = defaultItem;
			if (string.IsNullOrEmpty(url))
				return null;
			Queue<GObject> q;
			if (_pool.TryGetValue(url, out q) && q.Count > 0)
			{
				GObject obj = q.Dequeue();
				obj.visible = true;
				return obj;
			}
			return UIPackage.CreateObjectFromURL(url);
		}

		void ReturnToPool(GObject obj)
		{
			string url = obj.resourceURL;
			if (url == null)
				return;
			Queue<GObject> q;
			if (!_pool.TryGetValue(url, out q))
			{
				q = new Queue<GObject>();
				_pool[url] = q;
			}
			q.Enqueue(obj);
		}

		public GObject AddItemFromPool()
		{
			return AddItemFromPool(null);
		}

		internal GObject AddItemFromPool(string url)
		{
			GObject obj = GetFromPool(url);
			return obj != null ? AddChild(obj) : null;
		}

		public override GObject AddChildAt(GObject child, int index)
		{
			base.AddChildAt(child, index);
			GButton button = child as GButton;
			if (button != null)
			{
				button.selected = false;
				button.changeStateOnClick = false;
			}
			return child;
		}

		public void RemoveChildToPool(GObject child)
		{
			RemoveChild(child);
			ReturnToPool(child);
		}

		public void RemoveChildToPoolAt(int index)
		{
			ReturnToPool(RemoveChildAt(index));
		}

		public void RemoveChildrenToPool()
		{
			RemoveChildrenToPool(0, -1);
		}

		internal void RemoveChildrenToPool(int beginIndex, int endIndex)
		{
			if (endIndex < 0 || endIndex >= numChildren)
				endIndex = numChildren - 1;
			for (int i = beginIndex; i <= endIndex; ++i)
				RemoveChildToPoolAt(beginIndex);
		}

		/// <summary>Adds or removes items to have the given number, then renders each with itemRenderer.</summary>
		public int numItems
		{
			get { return numChildren; }
			set
			{
				int cnt = numChildren;
				if (value > cnt)
				{
					for (int i = cnt; i < value; i++)
						AddItemFromPool();
				}
				else
					RemoveChildrenToPool(value, cnt);
				if (itemRenderer != null)
				{
					for (int i = 0; i < value; i++)
						itemRenderer(i, GetChildAt(i));
				}
			}
		}

		/// <summary>
		/// An empty body: items stay children one for one, so item and child indexes match; in a
		/// FairyGUI virtual list only the items in view are children and the two indexes differ.
		/// </summary>
		public void SetVirtual()
		{
		}

		public int selectedIndex
		{
			get
			{
				for (int i = 0; i < numChildren; i++)
				{
					GButton button = GetChildAt(i) as GButton;
					if (button != null && button.selected)
						return i;
				}
				return -1;
			}
			set
			{
				if (value >= 0 && value < numChildren)
				{
					if (selectionMode != ListSelectionMode.Single)
						ClearSelection();
					AddSelection(value, false);
				}
				else
					ClearSelection();
			}
		}

		public List<int> GetSelection()
		{
			List<int> ret = new List<int>();
			for (int i = 0; i < numChildren; i++)
			{
				GButton button = GetChildAt(i) as GButton;
				if (button != null && button.selected)
					ret.Add(i);
			}
			return ret;
		}

		public void AddSelection(int index, bool scrollItToView = false)
		{
			if (selectionMode == ListSelectionMode.None)
				return;
			if (selectionMode == ListSelectionMode.Single)
				ClearSelection();
			GButton button = GetChildAt(index) as GButton;
			if (button != null)
				button.selected = true;
			UpdateSelectionController(index);
			if (scrollItToView)
				ScrollToView(index);
		}

		public void RemoveSelection(int index)
		{
			GButton button = GetChildAt(index) as GButton;
			if (button != null)
				button.selected = false;
		}

		public void ClearSelection()
		{
			for (int i = 0; i < numChildren; i++)
			{
				GButton button = GetChildAt(i) as GButton;
				if (button != null)
					button.selected = false;
			}
		}

		public void SelectAll()
		{
			for (int i = 0; i < numChildren; i++)
			{
				GButton button = GetChildAt(i) as GButton;
				if (button != null)
					button.selected = true;
			}
		}

		public void SelectNone()
		{
			ClearSelection();
		}

		public void ScrollToView(int index)
		{
			scrollPane.ScrollToView(GetChildAt(index));
		}

		void UpdateSelectionController(int index)
		{
			GButton button = GetChildAt(index) as GButton;
			if (selectionController != null && button != null && button.selected && index < selectionController.pageCount)
				selectionController.selectedIndex = index;
		}

		/// <summary>Sizes the list to hold itemCount of its items, one under another, but no less than minSize.</summary>
		public void ResizeToFit(int itemCount, int minSize = 0)
		{
			// Only item heights are summed; FairyGUI also adds line gaps and margins and follows
			// flow layouts.
			float h = 0;
			int cnt = Math.Min(itemCount, numChildren);
			for (int i = 0; i < cnt; i++)
			{
				GObject obj = GetChildAt(i);
				if (foldInvisibleItems && !obj.visible)
					continue;
				h += obj.height;
			}
			height = Math.Max(h, minSize);
		}

		/// <summary>A click on an item: selection by the list's mode, then onClickItem with the item as data.</summary>
		internal void HandleItemClick(GObject item, string type)
		{
			if (type == "onRightClick")
			{
				onRightClickItem.Call(item);
				return;
			}
			if (type != "onClick")
				return;
			GButton button = item as GButton;
			if (button != null && selectionMode != ListSelectionMode.None)
			{
				if (selectionMode == ListSelectionMode.Multiple_SingleClick)
					button.selected = !button.selected;
				else if (!button.selected)
				{
					ClearSelection();
					button.selected = true;
				}
				UpdateSelectionController(GetChildIndex(item));
			}
			if (scrollItemToViewOnClick)
				scrollPane.ScrollToView(item);
			onClickItem.Call(item);
		}
	}
}
