// Stands in for FairyGUI's events (EventListener, EventContext, InputEvent): listeners are called in order,
// a click bubbles from the object up to GRoot; there is no input device, clicks come from FireClick.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FairyGUI
{
	public delegate void EventCallback0();
	public delegate void EventCallback1(EventContext context);

	public class InputEvent
	{
		public int button;
		public KeyCode keyCode;
		public bool isDoubleClick;
		public Vector2 position;
	}

	public class EventContext
	{
		public GObject sender;
		public object data;
		public InputEvent inputEvent;
	}

	/// <summary>The storage of an EventListener and its callbacks without a context. They sit in this base class so that
	/// a parameterless anonymous method (delegate { ... }) goes to EventListener's own methods taking a context.</summary>
	public class EventListenerBase
	{
		internal List<Delegate> _callbacks = new List<Delegate>();
		internal List<Delegate> _captures = new List<Delegate>();

		public void Add(EventCallback0 callback)
		{
			AddTo(_callbacks, callback);
		}

		public void Remove(EventCallback0 callback)
		{
			_callbacks.Remove(callback);
		}

		public void Set(EventCallback0 callback)
		{
			_callbacks.Clear();
			AddTo(_callbacks, callback);
		}

		internal static void AddTo(List<Delegate> list, Delegate callback)
		{
			if (callback != null && !list.Contains(callback))
				list.Add(callback);
		}
	}

	public class EventListener : EventListenerBase
	{
		object _owner;

		internal EventListener(object owner)
		{
			_owner = owner;
		}

		public void Add(EventCallback1 callback)
		{
			AddTo(_callbacks, callback);
		}

		public void Remove(EventCallback1 callback)
		{
			_callbacks.Remove(callback);
		}

		public void AddCapture(EventCallback1 callback)
		{
			AddTo(_captures, callback);
		}

		public void RemoveCapture(EventCallback1 callback)
		{
			_captures.Remove(callback);
		}

		public void Set(EventCallback1 callback)
		{
			_callbacks.Clear();
			Add(callback);
		}

		public void Clear()
		{
			_callbacks.Clear();
			_captures.Clear();
		}

		public void Call()
		{
			Call(null);
		}

		public void Call(object data)
		{
			EventContext context = new EventContext();
			context.data = data;
			context.inputEvent = new InputEvent();
			CallCaptures(context);
			CallCallbacks(context);
		}

		internal void CallCaptures(EventContext context)
		{
			Invoke(_captures, context);
		}

		internal void CallCallbacks(EventContext context)
		{
			Invoke(_callbacks, context);
		}

		void Invoke(List<Delegate> list, EventContext context)
		{
			if (list.Count == 0)
				return;
			context.sender = _owner as GObject;
			Delegate[] copy = list.ToArray();
			foreach (Delegate d in copy)
			{
				if (d is EventCallback1)
					((EventCallback1)d)(context);
				else
					((EventCallback0)d)();
			}
		}
	}
}
