// Stands in for FairyGUI's GComponent and ScrollPane: a container of children, controllers and transitions
// built from the package; children found by index or name; scrolling kept as a position, nothing drawn.
using System;
using System.Collections.Generic;
using FairyGUI.Utils;
using UnityEngine;

namespace FairyGUI
{
	public class GComponent : GObject
	{
		internal List<GObject> _children = new List<GObject>();
		internal List<Controller> _controllers = new List<Controller>();
		internal List<Transition> _transitions = new List<Transition>();
		public ScrollPane scrollPane;
		/// <summary>
		/// Only stored here; in FairyGUI it makes the component's empty areas catch clicks.
		/// </summary>
		public bool opaque;

		public int numChildren
		{
			get { return _children.Count; }
		}

		public GObject AddChild(GObject child)
		{
			return AddChildAt(child, _children.Count);
		}

		public virtual GObject AddChildAt(GObject child, int index)
		{
			if (index < 0 || index > _children.Count)
				throw new ArgumentOutOfRangeException("index", "Invalid child index: " + index);
			if (child.parent == this)
			{
				SetChildIndex(child, index);
				return child;
			}
			child.RemoveFromParent();
			child.parent = this;
			_children.Insert(index, child);
			return child;
		}

		public GObject RemoveChild(GObject child, bool dispose = false)
		{
			int index = _children.IndexOf(child);
			if (index != -1)
				RemoveChildAt(index, dispose);
			return child;
		}

		internal GObject RemoveChildAt(int index, bool dispose = false)
		{
			if (index < 0 || index >= _children.Count)
				throw new ArgumentOutOfRangeException("index", "Invalid child index: " + index);
			GObject child = _children[index];
			bool wasOnStage = child.onStage;
			_children.RemoveAt(index);
			child.parent = null;
			if (wasOnStage)
				child.NotifyRemovedFromStage();
			if (dispose)
				child.Dispose();
			return child;
		}

		public void RemoveChildren(int beginIndex = 0, int endIndex = -1, bool dispose = false)
		{
			if (endIndex < 0 || endIndex >= _children.Count)
				endIndex = _children.Count - 1;
			for (int i = beginIndex; i <= endIndex; ++i)
				RemoveChildAt(beginIndex, dispose);
		}

		public GObject GetChildAt(int index)
		{
			if (index < 0 || index >= _children.Count)
				throw new ArgumentOutOfRangeException("index", "Invalid child index: " + index);
			return _children[index];
		}

		public GObject GetChild(string name)
		{
			foreach (GObject child in _children)
			{
				if (child.name == name)
					return child;
			}
			return null;
		}

		public GObject[] GetChildren()
		{
			return _children.ToArray();
		}

		public int GetChildIndex(GObject child)
		{
			return _children.IndexOf(child);
		}

		public void SetChildIndex(GObject child, int index)
		{
			int old = _children.IndexOf(child);
			if (old == -1)
				throw new ArgumentException("Not a child of this container");
			_children.RemoveAt(old);
			index = Math.Max(0, Math.Min(index, _children.Count));
			_children.Insert(index, child);
		}

		public Controller GetController(string name)
		{
			foreach (Controller c in _controllers)
			{
				if (c.name == name)
					return c;
			}
			return null;
		}

		public Controller GetControllerAt(int index)
		{
			return _controllers[index];
		}

		internal void AddController(Controller controller)
		{
			controller.parent = this;
			_controllers.Add(controller);
		}

		public Transition GetTransition(string name)
		{
			foreach (Transition t in _transitions)
			{
				if (t.name == name)
					return t;
			}
			return null;
		}

		public Transition GetTransitionAt(int index)
		{
			return _transitions[index];
		}

		internal void AddTransition(Transition transition)
		{
			transition.owner = this;
			_transitions.Add(transition);
		}

		/// <summary>Called once the component is built from its package entry; the generated classes read their children here.</summary>
		public virtual void ConstructFromXML(XML xml)
		{
		}

		/// <summary>The base kind's own setup from the built children (title, icon, bar, ...).</summary>
		internal virtual void ConstructExtension(XML xml)
		{
		}

		public override void Dispose()
		{
			if (isDisposed)
				return;
			foreach (Transition t in _transitions)
				t.Stop();
			base.Dispose();
			foreach (GObject child in _children.ToArray())
				child.Dispose();
		}
	}

	public class ScrollPane
	{
		GComponent _owner;
		float _posY;

		internal ScrollPane(GComponent owner)
		{
			_owner = owner;
		}

		/// <summary>How far the content reaches below the view: the lowest child's bottom minus the view's height.</summary>
		float contentOverflow
		{
			get
			{
				float bottom = 0;
				for (int i = 0; i < _owner.numChildren; i++)
				{
					GObject child = _owner.GetChildAt(i);
					bottom = Math.Max(bottom, child.y + child.height);
				}
				return Math.Max(0, bottom - _owner.height);
			}
		}

		internal float posY
		{
			get { return _posY; }
			set { _posY = Mathf.Clamp(value, 0, contentOverflow); }
		}

		public void ScrollTop()
		{
			posY = 0;
		}

		/// <summary>Scrolls down by ratio steps (a step is UIConfig.defaultScrollStep), at most to the bottom.</summary>
		public void ScrollDown(float ratio = 1, bool ani = false)
		{
			// ani is ignored and the position jumps at once; FairyGUI can animate the scroll.
			posY = _posY + UIConfig.defaultScrollStep * ratio;
		}

		public void ScrollToView(GObject obj)
		{
			if (obj.y < _posY)
				posY = obj.y;
			else if (obj.y + obj.height > _posY + _owner.height)
				posY = obj.y + obj.height - _owner.height;
		}
	}
}
