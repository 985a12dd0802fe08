// Stand-in for the in-house RocketGame.* view pieces: texts that count, cache, time and size themselves, and the kf
// line's items. Nothing is drawn: each holds the text it would show.
using System;
using System.Collections.Generic;
using RocketGame.KfLine;
using SolreTec;
using TMPro;
using UnityEngine;

namespace RocketGame {
	// A balance text that counts to its value over time.
	public class RocketTextAnimCounterMP : TMP_Text {
		private long _from, _to;
		private float _time, _elapsed = 1f, _delay;
		private string _currency = "";

		public void SetHardText(long value) {
			_from = _to = value;
			_elapsed = _time;
			text = GameUtils.GetFormattedValueString(value, _currency);
		}

		public void SetTextAnim(float time, long value, string currency, float delay) {
			(_from, _to, _time, _delay, _currency, _elapsed) = (_to, value, time, delay, currency, 0f);
		}

		// Colour and scale are the renderer's: not drawn here.
		public void ColorAnim(float time) { }
		public void ScaleAnim(float up, float hold, float down, float scale) { }

		private void Update() {
			if (_elapsed >= _time) return;
			_elapsed += Time.deltaTime;
			var k = Mathf.Clamp01((_elapsed - _delay) / Mathf.Max(_time - _delay, 0.001f));
			text = GameUtils.GetFormattedValueString(_from + (long) ((_to - _from) * k), _currency);
		}
	}
}

namespace RocketGame.Tools {
	// A text whose new values wait while it is blocked, and show when it is unblocked.
	public class TextMPCacheSetter : TMP_Text {
		private bool _block;
		private string _cached;

		public bool BlockSetText {
			get => _block;
			set {
				_block = value;
				if (!value && _cached != null) SetText(_cached);
			}
		}

		public void SetText(string value) {
			_cached = _block ? value : null;
			if (!_block) text = value;
		}

		public void SetColor(Color value) => color = value;
	}
}

namespace RocketGame.UI.Players {
	public class WinSumEffectAnim : TMP_Text {
		public void Play(string value, float time) => text = value;
	}
}

namespace RocketGame.UI {
	// Counts seconds down to zero.
	public class SimpleTimer : TMP_Text {
		private double _left;
		private bool _running;

		public void Play(double seconds) {
			_left = Math.Max(0, seconds);
			_running = true;
			Show();
		}

		public void Stop() {
			_running = false;
			text = "";
		}

		private void Update() {
			if (!_running) return;
			_left = Math.Max(0, _left - Time.deltaTime);
			Show();
		}

		private void Show() => text = Math.Ceiling(_left).ToString("0");
	}
}

namespace RocketGame.PilotCommon.UI {
	public class TextSizeTools : TMP_Text {
		public void SetText(string value) => text = value;
	}

	public class TextAutoSizer : TMP_Text {
		public float PreferredSize => fontSize;
		public void SetText(string value) => text = value;
	}
}

namespace RocketGame.Bg {
	public interface IObjectProgress {
		void Run();
		void Stop();
		void ResetThis();
		void SetProgress(float progress);
	}
}

namespace RocketGame.KfLine {
	// The kf values the line's items show, handed out in turn as the items wrap round.
	public class KfLineDataHolder {
		private readonly Queue<int> _values = new Queue<int>();
		private int _last = 100;
		public int RequestCount { get; private set; }

		public void SetData(int value) {
			if (value < 0) {
				_values.Clear();
				RequestCount = 0;
			} else _values.Enqueue(value);
		}

		public int GetData() {
			RequestCount++;
			return _last = _values.Count > 0 ? _values.Dequeue() : _last;
		}
	}

	// One mark of the kf line: placed along its range by the line's rate, showing the kf it was handed.
	public class KfLineItem : MonoBehaviour {
		[SerializeField] private TMP_Text _text;
		private Vector2 _range;
		private float _offset;
		private KfLineDataHolder _holder;
		public RectTransform RectTransformThis => (RectTransform) transform;
		public float CurrentRate { get; private set; }

		public void Init(int index, Vector2 range, float offset, KfLineDataHolder holder) {
			(_range, _offset, _holder) = (range, offset, holder);
		}

		public void MoveTo(float rate) {
			var next = _offset + rate;
			if (Mathf.FloorToInt(next) != Mathf.FloorToInt(CurrentRate)) SetData(_holder.GetData());
			CurrentRate = next;
			transform.localPosition = new Vector3(0, Mathf.Lerp(_range.x, _range.y, next % 1), 0);
		}

		public void ResetItem(float rate) => CurrentRate = _offset + rate;
		public void SetData(int kf) => _text.text = kf >= 100 ? $"{kf / 100f:0.00}x" : "";
		public void SetColor(Color color) => _text.color = color;
		public void SetScale(float scale) => transform.localScale = new Vector3(scale, scale, 1);
	}
}
