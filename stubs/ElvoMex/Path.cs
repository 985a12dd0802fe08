// Stand-in for org.ElvoMex.Core.Path (framework): a path is a queue of waits, actions and eased values advanced by time.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace org.ElvoMex.Core.Path {
	public class CPath {
		// A step takes the time it is given and returns what is left over, or a negative number while it still runs.
		private readonly List<Func<Func<float, float>>> _steps = new List<Func<Func<float, float>>>();
		private readonly bool _loop;
		private Func<float, float> _current;
		private int _index, _version;
		private bool _stopped;

		public CPath() { }
		public CPath(bool loop) => _loop = loop;

		public static CPath Create() => new CPath();
		public bool IsDone => _stopped || !_loop && _steps.Count == 0;

		public CPath Add(Func<Func<float, float>> step) {
			_steps.Add(step);
			return this;
		}

		public CPath Wait(float seconds) => Add(() => {
			var left = seconds;
			return dt => (left -= dt) > 0 ? -1f : -left;
		});

		public CPath Action(Action action) => Add(() => dt => {
			action();
			return dt;
		});

		public void DoUpdate(float deltaTime) {
			while (!_stopped && _index < _steps.Count) {
				var version = _version;
				_current ??= _steps[_index]();
				deltaTime = _current(deltaTime);
				if (deltaTime < 0 || version != _version) return;
				_current = null;
				if (!_loop) _steps.RemoveAt(0);
				else if (++_index == _steps.Count) {
					_index = 0;
					return;
				}
			}
		}

		public void Clear() {
			_steps.Clear();
			_current = null;
			_index = 0;
			_version++;
		}

		public void StopPath() => _stopped = true;
	}

	public static class EasingPath {
		public static CPath EasingLinear(CPath path, float time, float from, float to, Action<float> onValue) => Ease(path, time, from, to, onValue, k => k);
		public static CPath EasingQuadEaseIn(CPath path, float time, float from, float to, Action<float> onValue) => Ease(path, time, from, to, onValue, k => k * k);
		public static CPath EasingCircEaseOut(CPath path, float time, float from, float to, Action<float> onValue) =>
			Ease(path, time, from, to, onValue, k => (float) Math.Sqrt(1 - (k - 1) * (k - 1)));

		private static CPath Ease(CPath path, float time, float from, float to, Action<float> onValue, Func<float, float> ease) => path.Add(() => {
			var elapsed = 0f;
			return dt => {
				elapsed += dt;
				var k = time <= 0 ? 1f : Mathf.Clamp01(elapsed / time);
				onValue(from + (to - from) * ease(k));
				return elapsed >= time ? elapsed - time : -1f;
			};
		});
	}
}

namespace org.ElvoMex.Core.Utils {
	public static class ValueExtensions {
		public static Color SetR(this Color c, float r) => new Color(r, c.g, c.b, c.a);
		public static Color SetG(this Color c, float g) => new Color(c.r, g, c.b, c.a);
		public static Color SetB(this Color c, float b) => new Color(c.r, c.g, b, c.a);
		public static Color SetA(this Color c, float a) => new Color(c.r, c.g, c.b, a);
		public static Vector3 SetY(this Vector3 v, float y) => new Vector3(v.x, y, v.z);
	}
}
