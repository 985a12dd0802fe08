// Stand-in for the Unity engine's value types, transforms, assets and static services (UnityEngine): real arithmetic,
// no rendering. Curves and gradients evaluate their keys (none: 0); texts, images and animators just hold what is set.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine {
	public class Transform : Component {
		internal readonly List<Transform> Children = new List<Transform>();
		public Transform parent { get; private set; }
		public Vector3 localScale { get; set; } = Vector3.one;
		public Vector3 localPosition { get; set; }
		/// <summary>
		/// World position here is the sum of local positions up the chain, whereas Unity also
		/// applies each parent's rotation and scale.
		/// </summary>
		public Vector3 position => (parent?.position ?? default) + localPosition;

		/// <summary>
		/// The local position is kept on reparenting here, whereas Unity's SetParent(parent) keeps
		/// the world position by default and adjusts the local one.
		/// </summary>
		public void SetParent(Transform newParent) {
			if (parent != null) parent.Children.Remove(this);
			else SceneManager.Roots.Remove(gameObject);
			parent = newParent;
			if (parent != null) parent.Children.Add(this);
			else if (!gameObject.Destroyed) SceneManager.Roots.Add(gameObject);
		}

		public void SetSiblingIndex(int index) {
			// A root object keeps its place here, whereas Unity reorders it among the scene's root
			// objects.
			if (parent == null) return;
			parent.Children.Remove(this);
			parent.Children.Insert(Math.Clamp(index, 0, parent.Children.Count), this);
		}
	}

	public class RectTransform : Transform {
		public enum Axis { Horizontal, Vertical }
		public Rect rect { get; private set; }

		public void SetSizeWithCurrentAnchors(Axis axis, float size) =>
			rect = new Rect {size = axis == Axis.Horizontal ? new Vector2(size, rect.size.y) : new Vector2(rect.size.x, size)};

		/// <summary>
		/// Corners are centred on position and use the rect's size only, whereas Unity also takes
		/// pivot, rotation and scale into account.
		/// </summary>
		public void GetWorldCorners(Vector3[] corners) {
			var p = position;
			var s = rect.size;
			corners[0] = new Vector3(p.x - s.x / 2, p.y - s.y / 2, p.z);
			corners[1] = new Vector3(p.x - s.x / 2, p.y + s.y / 2, p.z);
			corners[2] = new Vector3(p.x + s.x / 2, p.y + s.y / 2, p.z);
			corners[3] = new Vector3(p.x + s.x / 2, p.y - s.y / 2, p.z);
		}
	}

	public struct Rect { public Vector2 size; }

	public struct Vector2 {
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
	}

	public struct Vector3 {
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 one => new Vector3(1, 1, 1);
		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 Lerp(Vector3 a, Vector3 b, float t) {
			t = Mathf.Clamp01(t);
			return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
		}
		public override string ToString() => $"({x:0.00}, {y:0.00}, {z:0.00})";
	}

	public struct Color {
		public float r, g, b, a;
		public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public static Color white => new Color(1, 1, 1);
		public static Color operator *(Color c, float f) => new Color(c.r * f, c.g * f, c.b * f, c.a * f);
		public static Color Lerp(Color x, Color y, float t) =>
			new Color(Mathf.Lerp(x.r, y.r, t), Mathf.Lerp(x.g, y.g, t), Mathf.Lerp(x.b, y.b, t), Mathf.Lerp(x.a, y.a, t));
	}

	public static class Mathf {
		public static float Max(float a, float b) => Math.Max(a, b);
		public static int Max(int a, int b) => Math.Max(a, b);
		public static float Min(float a, float b) => Math.Min(a, b);
		public static float Clamp(float v, float min, float max) => Math.Clamp(v, min, max);
		public static float Clamp01(float v) => Math.Clamp(v, 0f, 1f);
		public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
		public static float InverseLerp(float a, float b, float v) => a == b ? 0f : Clamp01((v - a) / (b - a));
		public static int FloorToInt(float v) => (int) Math.Floor(v);
	}

	public static class Random {
		private static System.Random _random = new System.Random();
		public static void InitState(int seed) => _random = new System.Random(seed);
		public static float value => (float) _random.NextDouble();
		public static float Range(float min, float max) => min + (max - min) * value;
		public static int Range(int min, int max) => max <= min ? min : _random.Next(min, max);
	}

	public static class Time {
		public static float deltaTime { get; internal set; }
		public static float time { get; internal set; }
	}

	public static class Debug {
		public static void Log(object message) => Console.WriteLine(message);
		public static void LogException(Exception e) => Console.WriteLine($"[Exception] {e}");
	}

	public static class Cursor {
		public static bool visible { get; set; } = true;
	}

	public static class QualitySettings {
		private static int _level;
		public static event Action<int, int> activeQualityLevelChanged;
		public static int GetQualityLevel() => _level;

		public static void SetQualityLevel(int level) {
			var previous = _level;
			_level = level;
			if (previous != level) activeQualityLevelChanged?.Invoke(previous, level);
		}
	}

	public struct Keyframe {
		public float time, value;
		public Keyframe(float time, float value) { this.time = time; this.value = value; }
	}

	public class AnimationCurve {
		public Keyframe[] keys = new Keyframe[0];
		public AnimationCurve() { }
		public AnimationCurve(params Keyframe[] keys) => this.keys = keys.OrderBy(k => k.time).ToArray();
		/// <summary>
		/// Keys are joined by straight lines here, whereas Unity interpolates using each key's
		/// tangents.
		/// </summary>
		public float Evaluate(float time) => Interpolate(keys.Select(k => (k.time, k.value)).ToArray(), time, Mathf.Lerp, 0f);

		internal static T Interpolate<T>((float time, T value)[] keys, float time, Func<T, T, float, T> lerp, T none) {
			if (keys.Length == 0) return none;
			var next = Array.FindIndex(keys, k => k.time >= time);
			if (next <= 0) return keys[next < 0 ? keys.Length - 1 : 0].value;
			var prev = keys[next - 1];
			return lerp(prev.value, keys[next].value, (time - prev.time) / (keys[next].time - prev.time));
		}
	}

	public class Gradient {
		public (float time, Color color)[] colorKeys = new (float, Color)[0];
		public Color Evaluate(float time) => AnimationCurve.Interpolate(colorKeys, time, Color.Lerp, default);
	}

	public class Material {
		private readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
		public void SetFloat(string property, float value) => _floats[property] = value;
		public float GetFloat(string property) => _floats.TryGetValue(property, out var v) ? v : 0f;
	}

	public class Sprite { }

	public class CanvasGroup : Behaviour {
		public float alpha { get; set; } = 1f;
	}

	public class Animator : Behaviour {
		private readonly Dictionary<string, bool> _bools = new Dictionary<string, bool>();
		public float speed { get; set; } = 1f;
		public string LastTrigger { get; private set; }
		public void SetBool(string name, bool value) => _bools[name] = value;
		public bool GetBool(string name) => _bools.TryGetValue(name, out var v) && v;
		public void SetTrigger(string name) => LastTrigger = name;
	}
}

namespace UnityEngine.UI {
	public class Image : MonoBehaviour {
		public Color color { get; set; } = Color.white;
		public Material material { get; set; } = new Material();
		public Sprite sprite { get; set; }
	}

	public class Slider : MonoBehaviour {
		public float value { get; set; }
	}
}

namespace UnityEngine.Rendering {
	public class VolumeProfile { }

	public class Volume : MonoBehaviour {
		public VolumeProfile profile { get; set; }
	}
}

namespace UnityEngine.SceneManagement {
	public struct Scene { public string name; }

	// The scenes are not files here: the host registers a builder for each scene name, and LoadScene runs it at the frame's end.
	public static class SceneManager {
		internal static readonly List<GameObject> Roots = new List<GameObject>();
		private static readonly Dictionary<string, Action> Builders = new Dictionary<string, Action>();
		private static string _active = "", _pending;

		public static Scene GetActiveScene() => new Scene {name = _active};
		public static IEnumerable<GameObject> RootObjects => Roots.ToList();
		public static void Register(string sceneName, Action build) => Builders[sceneName] = build;
		public static void LoadScene(string sceneName) => _pending = sceneName;

		internal static void LoadPending() {
			if (_pending == null) return;
			var name = _pending;
			_pending = null;
			foreach (var root in Roots.ToList()) root.DestroyNow();
			_active = name;
			if (Builders.TryGetValue(name, out var build)) build();
			else Debug.Log($"[SceneManager] no scene '{name}'");
		}
	}
}

namespace TMPro {
	public class TMP_Text : UnityEngine.MonoBehaviour {
		public string text { get; set; } = "";
		public float fontSize { get; set; } = 36f;
		public UnityEngine.Material fontMaterial { get; set; }
		public UnityEngine.Material fontSharedMaterial { get; set; }
		public UnityEngine.Color color { get; set; } = UnityEngine.Color.white;
	}
}
