// Stands in for FairyGUI's GObject: the base of every UI object; holds position, size, state and events, draws nothing.
// Carries the members this game's modified FairyGUI adds (data2-4, SetTooltip, GetGlobleScale).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FairyGUI
{
	public class GObject
	{
		public string name = string.Empty;
		public object data;
		public object data2;
		public object data3;
		public object data4;
		internal PackageItem packageItem;
		/// <summary>
		/// Only stored here: nothing starts a drag or fires onDragMove, while in FairyGUI a
		/// draggable object follows the pointer when dragged.
		/// </summary>
		public bool draggable;

		float _x;
		float _y;
		float _width;
		float _height;
		float _pivotX;
		float _pivotY;
		float _scaleX = 1;
		float _scaleY = 1;
		float _alpha = 1;
		bool _visible = true;
		bool _grayed;
		bool _touchable = true;
		string _tooltips;
		Func<GObject, object, string> _tooltipFunc;
		object _tooltipData;
		bool _disposed;
		Dictionary<string, EventListener> _listeners;
		List<KeyValuePair<GObject, RelationType>> _followers;

		public GComponent parent { get; internal set; }

		public float x
		{
			get { return _x; }
			set { SetXY(value, _y); }
		}

		public float y
		{
			get { return _y; }
			set { SetXY(_x, value); }
		}

		public Vector2 xy
		{
			get { return new Vector2(_x, _y); }
			set { SetXY(value.x, value.y); }
		}

		public Vector3 position
		{
			get { return new Vector3(_x, _y, 0); }
			set { SetXY(value.x, value.y); }
		}

		public void SetXY(float xv, float yv)
		{
			_x = xv;
			_y = yv;
		}

		public float width
		{
			get { return _width; }
			set { SetSize(value, _height); }
		}

		public float height
		{
			get { return _height; }
			set { SetSize(_width, value); }
		}

		internal Vector2 size
		{
			get { return new Vector2(_width, _height); }
			set { SetSize(value.x, value.y); }
		}

		public void SetSize(float wv, float hv)
		{
			float dw = wv - _width;
			float dh = hv - _height;
			_width = wv;
			_height = hv;
			if (_followers != null && (dw != 0 || dh != 0))
			{
				foreach (KeyValuePair<GObject, RelationType> kv in _followers)
				{
					GObject f = kv.Key;
					if (kv.Value == RelationType.Size)
						f.SetSize(f.width + dw, f.height + dh);
				}
			}
		}

		public float pivotX
		{
			get { return _pivotX; }
			set { _pivotX = value; }
		}

		public float pivotY
		{
			get { return _pivotY; }
			set { _pivotY = value; }
		}

		internal Vector2 scale
		{
			get { return new Vector2(_scaleX, _scaleY); }
			set { _scaleX = value.x; _scaleY = value.y; }
		}

		public float scaleX
		{
			get { return _scaleX; }
			set { _scaleX = value; }
		}

		public float scaleY
		{
			get { return _scaleY; }
			set { _scaleY = value; }
		}

		public float alpha
		{
			get { return _alpha; }
			set { _alpha = value; }
		}

		public bool visible
		{
			get { return _visible; }
			set { _visible = value; }
		}

		public virtual bool grayed
		{
			get { return _grayed; }
			set { _grayed = value; }
		}

		public bool touchable
		{
			get { return _touchable; }
			set { _touchable = value; }
		}

		public bool enabled
		{
			get { return !_grayed && _touchable; }
			set
			{
				grayed = !value;
				_touchable = value;
			}
		}

		public virtual string text
		{
			get { return null; }
			set { }
		}

		public virtual string icon
		{
			get { return null; }
			set { }
		}

		/// <summary>The tip of the object; with SetTooltip, the text its function gives now.</summary>
		public string tooltips
		{
			get
			{
				if (_tooltipFunc != null)
					return _tooltipFunc(this, _tooltipData);
				return _tooltips;
			}
			set
			{
				_tooltips = value;
				_tooltipFunc = null;
			}
		}

		public void SetTooltip(Func<GObject, object, string> func, object tipData = null)
		{
			_tooltipFunc = func;
			_tooltipData = tipData;
			if (func == null)
				_tooltips = null;
		}

		/// <summary>The scale of the object on the stage: its own times its parents'.</summary>
		public Vector2 GetGlobleScale()
		{
			float sx = 1;
			float sy = 1;
			GObject obj = this;
			while (obj != null)
			{
				sx *= obj._scaleX;
				sy *= obj._scaleY;
				obj = obj.parent;
			}
			return new Vector2(sx, sy);
		}

		internal string resourceURL
		{
			get { return packageItem != null ? packageItem.url : null; }
		}

		internal bool isDisposed
		{
			get { return _disposed; }
		}

		public GRoot root
		{
			get
			{
				GObject obj = this;
				while (obj.parent != null)
					obj = obj.parent;
				return obj as GRoot;
			}
		}

		internal bool onStage
		{
			get { return root != null; }
		}

		public GComponent asCom { get { return this as GComponent; } }
		public GButton asButton { get { return this as GButton; } }
		public GLabel asLabel { get { return this as GLabel; } }
		public GProgressBar asProgress { get { return this as GProgressBar; } }
		public GTextInput asTextInput { get { return this as GTextInput; } }
		public GGraph asGraph { get { return this as GGraph; } }

		internal EventListener GetListener(string type)
		{
			if (_listeners == null)
				_listeners = new Dictionary<string, EventListener>();
			EventListener listener;
			if (!_listeners.TryGetValue(type, out listener))
			{
				listener = new EventListener(this);
				_listeners[type] = listener;
			}
			return listener;
		}

		internal EventListener FindListener(string type)
		{
			EventListener listener = null;
			if (_listeners != null)
				_listeners.TryGetValue(type, out listener);
			return listener;
		}

		public EventListener onClick { get { return GetListener("onClick"); } }
		public EventListener onRightClick { get { return GetListener("onRightClick"); } }
		public EventListener onRollOver { get { return GetListener("onRollOver"); } }
		public EventListener onRollOut { get { return GetListener("onRollOut"); } }
		public EventListener onRemovedFromStage { get { return GetListener("onRemovedFromStage"); } }
		public EventListener onKeyDown { get { return GetListener("onKeyDown"); } }
		public EventListener onDragMove { get { return GetListener("onDragMove"); } }

		/// <summary>A click on the object: onClick from it up to the root (captures from the root down); on the way
		/// each button switches its state and each list item tells its list.</summary>
		public void FireClick(bool downEffect)
		{
			// downEffect is ignored, since nothing is drawn; in FairyGUI it briefly shows the
			// button pressed.
			DispatchClick("onClick", 0);
		}

		internal void DispatchClick(string type, int button)
		{
			if (_disposed)
				return;
			if (onStage)
			{
				RequestFocus();
				GRoot.inst.CheckPopups(this);
				for (GObject obj = this; obj != null; obj = obj.parent)
				{
					Window win = obj as Window;
					if (win != null && win.bringToFontOnClick)
						win.BringToFront();
				}
			}
			List<GObject> chain = new List<GObject>();
			for (GObject obj = this; obj != null; obj = obj.parent)
				chain.Add(obj);
			EventContext context = new EventContext();
			context.inputEvent = new InputEvent();
			context.inputEvent.button = button;
			context.inputEvent.position = LocalToGlobal(new Vector2(_width / 2, _height / 2));
			for (int i = chain.Count - 1; i >= 0; i--)
			{
				EventListener l = chain[i].FindListener(type);
				if (l != null)
					l.CallCaptures(context);
			}
			for (int i = 0; i < chain.Count; i++)
			{
				GObject obj = chain[i];
				if (type == "onClick")
					obj.HandleClick();
				if (obj.parent is GList)
					((GList)obj.parent).HandleItemClick(obj, type);
				EventListener l = obj.FindListener(type);
				if (l != null)
					l.CallCallbacks(context);
			}
		}

		internal virtual void HandleClick()
		{
		}

		/// <summary>
		/// Only each ancestor's x, y and scale are applied; pivot and rotation are left out, unlike
		/// FairyGUI, which converts the point through the display objects' full transforms.
		/// </summary>
		public Vector2 LocalToGlobal(Vector2 pt)
		{
			GObject obj = this;
			while (obj != null)
			{
				pt = new Vector2(pt.x * obj._scaleX + obj._x, pt.y * obj._scaleY + obj._y);
				obj = obj.parent;
			}
			return pt;
		}

		public Vector2 GlobalToLocal(Vector2 pt)
		{
			List<GObject> chain = new List<GObject>();
			for (GObject obj = this; obj != null; obj = obj.parent)
				chain.Add(obj);
			for (int i = chain.Count - 1; i >= 0; i--)
			{
				GObject obj = chain[i];
				pt = new Vector2((pt.x - obj._x) / (obj._scaleX != 0 ? obj._scaleX : 1), (pt.y - obj._y) / (obj._scaleY != 0 ? obj._scaleY : 1));
			}
			return pt;
		}

		public void AddRelation(GObject target, RelationType relationType)
		{
			if (target._followers == null)
				target._followers = new List<KeyValuePair<GObject, RelationType>>();
			target._followers.Add(new KeyValuePair<GObject, RelationType>(this, relationType));
		}

		public void RemoveFromParent()
		{
			if (parent != null)
				parent.RemoveChild(this);
		}

		public void Center()
		{
			GComponent r = parent != null ? parent : (GComponent)GRoot.inst;
			SetXY((int)((r.width - _width) / 2), (int)((r.height - _height) / 2));
		}

		public virtual void RequestFocus()
		{
			Stage.inst.focus = this;
		}

		public GTweener TweenMove(Vector2 endValue, float duration)
		{
			return GTween.To(xy, endValue, duration).SetTarget(this).OnUpdate(t => xy = t.value.vec2);
		}

		public GTweener TweenResize(Vector2 endValue, float duration)
		{
			return GTween.To(size, endValue, duration).SetTarget(this).OnUpdate(t => size = t.value.vec2);
		}

		public GTweener TweenFade(float endValue, float duration)
		{
			return GTween.To(_alpha, endValue, duration).SetTarget(this).OnUpdate(t => alpha = t.value.x);
		}

		internal void NotifyRemovedFromStage()
		{
			EventListener l = FindListener("onRemovedFromStage");
			if (l != null)
				l.Call();
			GComponent com = this as GComponent;
			if (com != null)
			{
				for (int i = 0; i < com.numChildren; i++)
					com.GetChildAt(i).NotifyRemovedFromStage();
			}
		}

		public virtual void Dispose()
		{
			if (_disposed)
				return;
			RemoveFromParent();
			_disposed = true;
			GTween.Kill(this);
			if (_listeners != null)
				_listeners.Clear();
		}
	}
}
