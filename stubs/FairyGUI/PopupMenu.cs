// Stands in for FairyGUI's PopupMenu: a popup list of captions; clicking one hides the menu and calls its callback.
using System.Collections.Generic;

namespace FairyGUI
{
	public class PopupMenu
	{
		GComponent _contentPane;
		GList _list;
		Dictionary<GObject, EventCallback1> _callbacks = new Dictionary<GObject, EventCallback1>();

		public PopupMenu()
		{
			// This stub builds a bare pane holding a plain list, whereas FairyGUI's PopupMenu
			// makes its menu from the UIConfig.popupMenu resource.
			_contentPane = new GComponent();
			_list = new GList();
			_list.selectionMode = ListSelectionMode.None;
			_list.onClickItem.Add(__clickItem);
			_contentPane.AddChild(_list);
		}

		public GButton AddItem(string caption, EventCallback1 callback)
		{
			GButton item = new GButton();
			item.name = caption;
			item.title = caption;
			_list.AddChild(item);
			_callbacks[item] = callback;
			return item;
		}

		public void Show()
		{
			Show(null);
		}

		public void Show(GObject target)
		{
			GRoot.inst.ShowPopup(_contentPane, target);
		}

		void __clickItem(EventContext context)
		{
			GObject item = (GObject)context.data;
			GRoot.inst.HidePopup(_contentPane);
			EventCallback1 callback;
			if (_callbacks.TryGetValue(item, out callback) && callback != null)
				callback(context);
		}
	}
}
