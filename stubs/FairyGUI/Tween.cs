// Stands in for FairyGUI's tween engine (GTween, GTweener, TweenValue): plain timed, linear tweens advanced once a frame by Stage.
using System.Collections.Generic;
using UnityEngine;

namespace FairyGUI
{
	public delegate void GTweenCallback();
	internal delegate void GTweenCallback1(GTweener tweener);

	internal class TweenValue
	{
		public float x;
		public float y;

		public Vector2 vec2
		{
			get { return new Vector2(x, y); }
			set { x = value.x; y = value.y; }
		}
	}

	public class GTweener
	{
		internal object _target;
		internal bool _killed;
		TweenValue _start = new TweenValue();
		TweenValue _end = new TweenValue();
		TweenValue _value = new TweenValue();
		float _duration;
		float _delay;
		float _elapsed;
		GTweenCallback1 _onUpdate;
		GTweenCallback _onComplete;

		internal GTweener(Vector2 start, Vector2 end, float duration)
		{
			_start.vec2 = start;
			_end.vec2 = end;
			_value.vec2 = start;
			_duration = duration;
		}

		internal TweenValue value
		{
			get { return _value; }
		}

		internal GTweener SetTarget(object target)
		{
			_target = target;
			return this;
		}

		internal GTweener SetDelay(float delay)
		{
			_delay = delay;
			return this;
		}

		internal GTweener OnUpdate(GTweenCallback1 callback)
		{
			_onUpdate = callback;
			return this;
		}

		public GTweener OnComplete(GTweenCallback callback)
		{
			_onComplete = callback;
			return this;
		}

		public bool IsPlaying()
		{
			return !_killed;
		}

		/// <summary>Stops the tween; with complete, it first jumps to its end and calls its completion.</summary>
		public void Kill(bool complete = false)
		{
			if (_killed)
				return;
			if (complete)
			{
				_elapsed = _delay + _duration;
				Apply(1);
				Finish();
			}
			_killed = true;
		}

		internal void Update(float dt)
		{
			if (_killed)
				return;
			_elapsed += dt;
			if (_elapsed < _delay)
				return;
			float t = _duration > 0 ? (_elapsed - _delay) / _duration : 1;
			if (t >= 1)
			{
				Apply(1);
				_killed = true;
				Finish();
			}
			else
				Apply(t);
		}

		/// <summary>
		/// Values here move linearly, while FairyGUI's tweens ease out by default (QuadOut).
		/// </summary>
		void Apply(float t)
		{
			_value.x = _start.x + (_end.x - _start.x) * t;
			_value.y = _start.y + (_end.y - _start.y) * t;
			if (_onUpdate != null)
				_onUpdate(this);
		}

		void Finish()
		{
			_killed = true;
			if (_onComplete != null)
				_onComplete();
		}
	}

	internal static class GTween
	{
		static List<GTweener> _tweeners = new List<GTweener>();

		internal static GTweener To(float startValue, float endValue, float duration)
		{
			return Add(new GTweener(new Vector2(startValue, 0), new Vector2(endValue, 0), duration));
		}

		internal static GTweener To(Vector2 startValue, Vector2 endValue, float duration)
		{
			return Add(new GTweener(startValue, endValue, duration));
		}

		internal static GTweener DelayedCall(float delay)
		{
			return Add(new GTweener(Vector2.zero, Vector2.zero, 0)).SetDelay(delay);
		}

		internal static void Kill(object target, bool complete = false)
		{
			foreach (GTweener t in _tweeners.ToArray())
			{
				if (t._target == target)
					t.Kill(complete);
			}
		}

		static GTweener Add(GTweener tweener)
		{
			Stage.HookFrame();
			_tweeners.Add(tweener);
			return tweener;
		}

		/// <summary>
		/// Tweens here advance on unscaled frame time, while FairyGUI's tweens follow the engine's
		/// time scale unless told to ignore it.
		/// </summary>
		internal static void Update(float dt)
		{
			foreach (GTweener t in _tweeners.ToArray())
				t.Update(dt);
			_tweeners.RemoveAll(t => t._killed);
		}
	}
}
