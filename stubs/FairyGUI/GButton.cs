// Stands in for FairyGUI's GButton, GLabel and GComboBox: the title and icon children found by name, the "button"
// controller following the selected state, check and radio modes switching on a click.
using System;
using FairyGUI.Utils;
using UnityEngine;

namespace FairyGUI
{
	public class GButton : GComponent
	{
		internal bool changeStateOnClick = true;
		ButtonMode _mode = ButtonMode.Common;
		bool _selected;
		string _title;
		string _icon;
		protected GObject _titleObject;
		protected GObject _iconObject;
		protected Controller _buttonController;

		public EventListener onChanged { get { return GetListener("onChanged"); } }

		public bool selected
		{
			get { return _selected; }
			set
			{
				if (_mode == ButtonMode.Common)
					return;
				_selected = value;
				// The button controller goes to page 1 when selected and page 0 otherwise;
				// FairyGUI sets its pages by name (up, down, selectedOver and so on) rather than
				// by index.
				if (_buttonController != null && _buttonController.pageCount > 1)
					_buttonController.selectedIndex = _selected ? 1 : 0;
			}
		}

		public string title
		{
			get { return _title; }
			set
			{
				_title = value;
				if (_titleObject != null)
					_titleObject.text = value;
			}
		}

		public override string text
		{
			get { return title; }
			set { title = value; }
		}

		public override string icon
		{
			get { return _icon; }
			set
			{
				_icon = value;
				if (_iconObject != null)
					_iconObject.icon = value;
			}
		}

		internal override void ConstructExtension(XML xml)
		{
			_titleObject = GetChild("title");
			_iconObject = GetChild("icon");
			_buttonController = GetController("button");
			if (_titleObject != null)
				_title = _titleObject.text;
			if (_iconObject != null)
				_icon = _iconObject.icon;
			string m = xml != null ? xml.GetAttribute("mode") : null;
			if (m == "Check")
				_mode = ButtonMode.Check;
			else if (m == "Radio")
				_mode = ButtonMode.Radio;
		}

		internal override void HandleClick()
		{
			if (!changeStateOnClick)
				return;
			if (_mode == ButtonMode.Check)
			{
				selected = !_selected;
				onChanged.Call();
			}
			else if (_mode == ButtonMode.Radio && !_selected)
			{
				selected = true;
				onChanged.Call();
			}
		}
	}

	public class GLabel : GComponent
	{
		protected GObject _titleObject;
		protected GObject _iconObject;

		public string title
		{
			get { return _titleObject != null ? _titleObject.text : null; }
			set
			{
				if (_titleObject != null)
					_titleObject.text = value;
			}
		}

		public override string text
		{
			get { return title; }
			set { title = value; }
		}

		public override string icon
		{
			get { return _iconObject != null ? _iconObject.icon : null; }
			set
			{
				if (_iconObject != null)
					_iconObject.icon = value;
			}
		}

		public Color titleColor
		{
			get
			{
				GTextField tf = _titleObject as GTextField;
				return tf != null ? tf.color : Color.black;
			}
			set
			{
				GTextField tf = _titleObject as GTextField;
				if (tf != null)
					tf.color = value;
			}
		}

		internal override void ConstructExtension(XML xml)
		{
			_titleObject = GetChild("title");
			_iconObject = GetChild("icon");
		}
	}

	public class GComboBox : GComponent
	{
		string[] _items = new string[0];
		string[] _values = new string[0];
		int _selectedIndex = -1;
		protected GObject _titleObject;
		protected Controller _buttonController;

		public EventListener onChanged { get { return GetListener("onChanged"); } }

		public string[] items
		{
			get { return _items; }
			set
			{
				_items = value ?? new string[0];
				if (_items.Length > 0)
				{
					if (_selectedIndex >= _items.Length)
						_selectedIndex = _items.Length - 1;
					else if (_selectedIndex == -1)
						_selectedIndex = 0;
				}
				else
					_selectedIndex = -1;
				UpdateTitle();
			}
		}

		public string[] values
		{
			get { return _values; }
			set { _values = value ?? new string[0]; }
		}

		public int selectedIndex
		{
			get { return _selectedIndex; }
			set
			{
				// An index past the end selects the last item here, while FairyGUI keeps the index
				// and shows an empty title.
				if (value >= _items.Length)
					value = _items.Length - 1;
				_selectedIndex = value;
				UpdateTitle();
			}
		}

		/// <summary>The value of the selected item; setting it selects the item with that value.</summary>
		public string value
		{
			get { return _selectedIndex >= 0 && _selectedIndex < _values.Length ? _values[_selectedIndex] : null; }
			// A value not in values gives -1 and clears the title here; FairyGUI selects the first
			// item instead.
			set { selectedIndex = Array.IndexOf(_values, value); }
		}

		public override string text
		{
			get { return _titleObject != null ? _titleObject.text : null; }
			set
			{
				if (_titleObject != null)
					_titleObject.text = value;
			}
		}

		void UpdateTitle()
		{
			text = _selectedIndex >= 0 && _selectedIndex < _items.Length ? _items[_selectedIndex] : string.Empty;
		}

		internal override void ConstructExtension(XML xml)
		{
			_titleObject = GetChild("title");
			_buttonController = GetController("button");
		}
	}
}
