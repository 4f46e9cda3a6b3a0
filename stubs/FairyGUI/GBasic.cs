// Stands in for FairyGUI's plain objects (GImage, GGraph, GGroup, GoWrapper): they hold colour, fill and the wrapped
// game object; nothing is drawn.
using UnityEngine;

namespace FairyGUI
{
	public class GImage : GObject
	{
		Color _color = Color.white;
		float _fillAmount = 1;

		public Color color
		{
			get { return _color; }
			set { _color = value; }
		}

		public float fillAmount
		{
			get { return _fillAmount; }
			set { _fillAmount = Mathf.Clamp01(value); }
		}
	}

	public class GGraph : GObject
	{
		Color _color = Color.white;
		GoWrapper _nativeObject;

		public Color color
		{
			get { return _color; }
			set { _color = value; }
		}

		public void SetNativeObject(GoWrapper obj)
		{
			if (_nativeObject != null && _nativeObject != obj)
				_nativeObject._owner = null;
			_nativeObject = obj;
			if (obj != null)
				obj._owner = this;
		}

		internal void ClearNativeObject(GoWrapper obj)
		{
			if (_nativeObject == obj)
				_nativeObject = null;
		}
	}

	public class GGroup : GObject
	{
	}

	/// <summary>Puts a game object (a 3D model, a camera's picture) among the UI objects.</summary>
	public class GoWrapper
	{
		public GameObject wrapTarget;
		internal GGraph _owner;

		public GoWrapper(GameObject go)
		{
			wrapTarget = go;
		}

		/// <summary>Takes the wrapper out of the graph holding it.</summary>
		public void Dispose()
		{
			if (_owner != null)
				_owner.ClearNativeObject(this);
			_owner = null;
			wrapTarget = null;
		}
	}
}
