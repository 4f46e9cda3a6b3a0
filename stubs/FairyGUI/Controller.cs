// Stands in for FairyGUI's Controller: a component's page switch, with its pages from the package and onChanged.
using System;
using System.Collections.Generic;

namespace FairyGUI
{
	public class Controller
	{
		public string name;
		internal GComponent parent;
		List<string> _pageNames = new List<string>();
		int _selectedIndex = -1;
		EventListener _onChanged;

		internal Controller(string name, List<string> pageNames)
		{
			this.name = name;
			_pageNames.AddRange(pageNames);
			if (_pageNames.Count > 0)
				_selectedIndex = 0;
		}

		public EventListener onChanged
		{
			get
			{
				if (_onChanged == null)
					_onChanged = new EventListener(this);
				return _onChanged;
			}
		}

		internal int pageCount
		{
			get { return _pageNames.Count; }
		}

		/// <summary>Setting a new page calls onChanged; a page the controller doesn't have throws, as FairyGUI does.</summary>
		public int selectedIndex
		{
			get { return _selectedIndex; }
			set
			{
				if (_selectedIndex == value)
					return;
				Select(value);
				if (_onChanged != null)
					_onChanged.Call();
			}
		}

		public void SetSelectedIndex(int value)
		{
			if (_selectedIndex != value)
				Select(value);
		}

		public string selectedPage
		{
			get { return _selectedIndex >= 0 ? _pageNames[_selectedIndex] : null; }
			set { selectedIndex = IndexOfPage(value); }
		}

		public void SetSelectedPage(string value)
		{
			SetSelectedIndex(IndexOfPage(value));
		}

		int IndexOfPage(string pageName)
		{
			int i = _pageNames.IndexOf(pageName);
			return i == -1 ? 0 : i;
		}

		void Select(int value)
		{
			if (value < -1 || value >= _pageNames.Count)
				throw new IndexOutOfRangeException("Invalid selected index " + value + " of controller " + name);
			_selectedIndex = value;
		}
	}
}
