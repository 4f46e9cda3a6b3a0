// Stands in for FairyGUI's Controller: a component's page switch, with its pages from the package and onChanged.
using System;
using System.Collections.Generic;

namespace FairyGUI
{
	public class Controller
	{
		public string name;
		public GComponent parent;
		public bool changing;
		List<string> _pageNames = new List<string>();
		int _selectedIndex = -1;
		int _previousIndex = -1;
		EventListener _onChanged;

		public Controller()
		{
		}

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
					_onChanged = new EventListener(this, "onChanged");
				return _onChanged;
			}
		}

		public int pageCount
		{
			get { return _pageNames.Count; }
		}

		public int previsousIndex
		{
			get { return _previousIndex; }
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
				changing = true;
				if (_onChanged != null)
					_onChanged.Call();
				changing = false;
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

		public string GetPageName(int index)
		{
			return _pageNames[index];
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
			_previousIndex = _selectedIndex;
			_selectedIndex = value;
		}
	}
}
