// Stands in for FairyGUI's GProgressBar, GSlider and GScrollBar: value and max, the "title", "bar"/"bar_v" and
// "grip" children found by name; the bar's length follows the value. Carries the modified FairyGUI's GSlider.IntMode and MoveRange.
using System;
using FairyGUI.Utils;
using UnityEngine;

namespace FairyGUI
{
	public class GProgressBar : GComponent
	{
		double _max = 100;
		double _value;
		protected GObject _titleObject;
		protected GObject _barObjectH;
		protected GObject _barObjectV;
		float _barMaxWidth;
		float _barMaxHeight;

		public double max
		{
			get { return _max; }
			set { _max = value; Update(); }
		}

		public double value
		{
			get { return _value; }
			set { _value = value; Update(); }
		}

		internal override void ConstructExtension(XML xml)
		{
			_titleObject = GetChild("title");
			_barObjectH = GetChild("bar");
			_barObjectV = GetChild("bar_v");
			if (_barObjectH != null)
				_barMaxWidth = _barObjectH.width;
			if (_barObjectV != null)
				_barMaxHeight = _barObjectV.height;
			Update();
		}

		/// <summary>Sets the title to the percent and the bars' lengths to the filled part.</summary>
		protected void Update()
		{
			float percent = _max != 0 ? (float)Math.Min(Math.Max(_value / _max, 0), 1) : 0;
			if (_titleObject != null)
				_titleObject.text = Mathf.RoundToInt(percent * 100) + "%";
			if (_barObjectH != null)
				_barObjectH.width = _barMaxWidth * percent;
			if (_barObjectV != null)
				_barObjectV.height = _barMaxHeight * percent;
		}
	}

	public class GSlider : GComponent
	{
		double _max = 100;
		double _value;
		public bool IntMode;
		/// <summary>The part of the range the grip may be dragged in (x: lowest, y: highest); there is no pointer to drag it.</summary>
		public Vector2 MoveRange = new Vector2(float.MinValue, float.MaxValue);
		protected GObject _titleObject;
		protected GObject _barObjectH;
		protected GObject _gripObject;
		float _barMaxWidth;

		public EventListener onChanged { get { return GetListener("onChanged"); } }

		public double max
		{
			get { return _max; }
			set { _max = value; Update(); }
		}

		/// <summary>Whole in IntMode.</summary>
		public double value
		{
			get { return _value; }
			set
			{
				_value = IntMode ? Math.Round(value) : value;
				Update();
			}
		}

		/// <summary>Sets the title to the value, the bar to the filled part and the grip at its end.</summary>
		void Update()
		{
			float percent = Percent();
			if (_titleObject != null)
				_titleObject.text = IntMode ? ((int)_value).ToString() : Mathf.RoundToInt(percent * 100) + "%";
			if (_barObjectH != null)
				_barObjectH.width = _barMaxWidth * percent;
			if (_gripObject != null && _barObjectH != null)
				_gripObject.x = _barObjectH.x + _barMaxWidth * percent - _gripObject.width / 2;
		}

		float Percent()
		{
			return _max != 0 ? (float)Math.Min(Math.Max(_value / _max, 0), 1) : 0;
		}

		internal override void ConstructExtension(XML xml)
		{
			_titleObject = GetChild("title");
			_barObjectH = GetChild("bar");
			_gripObject = GetChild("grip");
			if (_barObjectH != null)
				_barMaxWidth = _barObjectH.width;
			Update();
		}
	}

	public class GScrollBar : GComponent
	{
		protected GObject _grip;
		protected GObject _bar;
		protected GObject _arrowButton1;
		protected GObject _arrowButton2;

		internal override void ConstructExtension(XML xml)
		{
			_grip = GetChild("grip");
			_bar = GetChild("bar");
			_arrowButton1 = GetChild("arrow1");
			_arrowButton2 = GetChild("arrow2");
		}
	}
}
