// Stands in for FairyGUI's Transition: a named animation of a component; it runs for its duration from the package
// (none: it ends at once), times over, then calls its completion. Nothing is drawn.
using System;

namespace FairyGUI
{
	public delegate void PlayCompleteCallback();

	public class Transition
	{
		public string name;
		internal GComponent owner;
		internal float duration;
		bool _playing;
		bool _reversed;
		int _timesLeft;
		PlayCompleteCallback _onComplete;
		GTweener _timer;

		internal Transition(GComponent owner)
		{
			this.owner = owner;
		}

		public void Play()
		{
			Play(1, 0, null);
		}

		public void Play(PlayCompleteCallback onComplete)
		{
			Play(1, 0, onComplete);
		}

		/// <summary>Plays times over (-1: until stopped) after delay seconds, then calls onComplete.</summary>
		public void Play(int times, float delay, PlayCompleteCallback onComplete)
		{
			Start(times, delay, onComplete, false);
		}

		public void PlayReverse()
		{
			Start(1, 0, null, true);
		}

		public void PlayReverse(PlayCompleteCallback onComplete)
		{
			Start(1, 0, onComplete, true);
		}

		void Start(int times, float delay, PlayCompleteCallback onComplete, bool reversed)
		{
			Stop(true, false);
			if (times == 0)
				times = 1;
			_timesLeft = times;
			_reversed = reversed;
			_onComplete = onComplete;
			_playing = true;
			if (delay <= 0 && duration <= 0 && times > 0)
			{
				Complete(true);
				return;
			}
			_timer = GTween.DelayedCall(delay + duration).OnComplete(OnCycleEnd);
		}

		void OnCycleEnd()
		{
			_timer = null;
			if (_timesLeft > 0)
				_timesLeft--;
			if (_timesLeft == 0)
				Complete(true);
			else
				_timer = GTween.DelayedCall(duration).OnComplete(OnCycleEnd);
		}

		public void Stop()
		{
			Stop(true, false);
		}

		/// <summary>Stops playing; setToComplete leaves it at its end, processCallback still calls its completion.</summary>
		public void Stop(bool setToComplete, bool processCallback)
		{
			if (!_playing)
				return;
			if (_timer != null)
			{
				_timer.Kill(false);
				_timer = null;
			}
			Complete(processCallback);
		}

		void Complete(bool callback)
		{
			_playing = false;
			PlayCompleteCallback cb = _onComplete;
			_onComplete = null;
			if (callback && cb != null)
				cb();
		}
	}
}
