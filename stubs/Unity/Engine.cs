// Stand-in for the Unity engine (UnityEngine): GameObjects with components and a hierarchy, the MonoBehaviour
// lifecycle called by reflection as Unity calls it, coroutines, and the frame loop (EngineLoop) that a host drives.
// Scenes are not loaded from files: AddComponent fills serialized fields as a scene whose art is missing would leave them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine {
	[AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
	public class SpaceAttribute : Attribute { }
	public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
	public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class RequireComponent : Attribute {
		public readonly Type Type;
		public RequireComponent(Type type) => Type = type;
	}

	public class Object {
		public virtual string name { get; set; }

		/// <summary>
		/// Makes a new object with one fresh component of the original's type and placeholder
		/// fields, whereas Unity clones the whole object with its field values and children.
		/// </summary>
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Component =>
			(T) new GameObject(original.name, parent).AddComponent(original.GetType());
	}

	public class GameObject : Object {
		private readonly List<Component> _components = new List<Component>();
		public Transform transform { get; }
		public bool activeSelf { get; private set; } = true;
		public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
		public bool Destroyed { get; private set; }

		public GameObject(string name = "GameObject", Transform parent = null) {
			this.name = name;
			// Every object gets a RectTransform here, whereas in Unity only UI objects have one
			// and others get a plain Transform.
			transform = new RectTransform {gameObject = this};
			_components.Add(transform);
			transform.SetParent(parent);
		}

		public T AddComponent<T>() where T : Component => (T) AddComponent(typeof(T));

		public Component AddComponent(Type type, int depth = 0) {
			foreach (var required in type.GetCustomAttributes<RequireComponent>(true))
				if (GetComponent(required.Type) == null) AddComponent(required.Type, depth);
			var component = (Component) Activator.CreateInstance(type, true);
			component.gameObject = this;
			_components.Add(component);
			SceneLoader.Fill(component, this, depth);
			if (component is MonoBehaviour behaviour) {
				EngineLoop.Behaviours.Add(behaviour);
				if (activeInHierarchy) behaviour.Activate();
			}
			return component;
		}

		public Component GetComponent(Type type) => _components.FirstOrDefault(type.IsInstanceOfType);
		public T GetComponent<T>() => _components.OfType<T>().FirstOrDefault();

		public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
			Subtree().Where(go => includeInactive || go.activeInHierarchy).SelectMany(go => go._components.OfType<T>()).ToArray();

		public IEnumerable<GameObject> Subtree() => new[] {this}.Concat(transform.Children.SelectMany(c => c.gameObject.Subtree()));

		public void SetActive(bool value) {
			if (activeSelf == value) return;
			var was = activeInHierarchy;
			activeSelf = value;
			if (was == activeInHierarchy) return;
			foreach (var b in Subtree().Where(go => go.activeSelf).SelectMany(go => go._components.OfType<MonoBehaviour>()).ToList()) {
				if (value) b.Activate();
				else b.Call("OnDisable");
			}
		}

		internal void DestroyNow() {
			if (Destroyed) return;
			foreach (var go in Subtree().ToList()) {
				foreach (var b in go._components.OfType<MonoBehaviour>()) {
					if (go.activeInHierarchy) b.Call("OnDisable");
					if (b.Awoken) b.Call("OnDestroy");
					EngineLoop.Behaviours.Remove(b);
				}
				go.Destroyed = true;
			}
			transform.SetParent(null);
			SceneManager.Roots.Remove(this);
		}
	}

	public class Component : Object {
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public override string name { get => gameObject.name; set => gameObject.name = value; }
		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
	}

	public class Behaviour : Component {
		/// <summary>
		/// Setting enabled calls neither OnEnable nor OnDisable here, unlike Unity.
		/// </summary>
		public bool enabled { get; set; } = true;
	}

	public class Coroutine {
		internal readonly IEnumerator Routine;
		internal float Wait;
		internal Coroutine(IEnumerator routine) => Routine = routine;
	}

	public class WaitForSeconds {
		internal readonly float Seconds;
		public WaitForSeconds(float seconds) => Seconds = seconds;
	}

	public class MonoBehaviour : Behaviour {
		private static readonly Dictionary<(Type, string), MethodInfo> Methods = new Dictionary<(Type, string), MethodInfo>();
		private readonly List<Coroutine> _coroutines = new List<Coroutine>();
		internal bool Awoken, Started;

		public Coroutine StartCoroutine(IEnumerator routine) {
			var coroutine = new Coroutine(routine);
			_coroutines.Add(coroutine);
			StepCoroutine(coroutine, 0f);
			return coroutine;
		}

		public void StopAllCoroutines() => _coroutines.Clear();

		internal void Activate() {
			if (!Awoken) {
				Awoken = true;
				Call("Awake");
			}
			// OnEnable runs here even when enabled is false, whereas Unity calls it only for
			// enabled behaviours.
			if (gameObject.activeInHierarchy) Call("OnEnable");
		}

		internal void StepCoroutines(float deltaTime) {
			foreach (var coroutine in _coroutines.ToList()) StepCoroutine(coroutine, deltaTime);
		}

		private void StepCoroutine(Coroutine coroutine, float deltaTime) {
			if ((coroutine.Wait -= deltaTime) > 0f) return;
			// Only WaitForSeconds delays a coroutine here. Any other yielded value, a nested
			// coroutine included, waits one frame, whereas Unity waits for a nested coroutine to
			// finish.
			if (!EngineLoop.Guard(coroutine.Routine.MoveNext)) _coroutines.Remove(coroutine);
			else coroutine.Wait = (coroutine.Routine.Current as WaitForSeconds)?.Seconds ?? 0f;
		}

		// Unity finds a message method (Awake, Start, Update, ...) on the most derived class that declares it, private or not.
		internal void Call(string message) {
			var key = (GetType(), message);
			if (!Methods.TryGetValue(key, out var method)) {
				for (var type = GetType(); method == null && type != typeof(MonoBehaviour); type = type.BaseType)
					method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				Methods[key] = method;
			}
			if (method != null) EngineLoop.Guard(() => method.Invoke(this, null));
		}
	}

	// The frame loop: what Unity's player loop does each frame, driven by the host with the frame's time.
	public static class EngineLoop {
		internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
		private static readonly List<(float time, Action action)> Delayed = new List<(float, Action)>();
		public static event Action<float> BeforeFrame;

		public static void Step(float deltaTime) {
			Time.deltaTime = deltaTime;
			Time.time += deltaTime;
			BeforeFrame?.Invoke(deltaTime);
			foreach (var b in Live()) {
				if (b.Started) continue;
				b.Started = true;
				b.Call("Start");
			}
			foreach (var b in Live()) b.Call("Update");
			foreach (var b in Live()) b.StepCoroutines(deltaTime);
			foreach (var d in Delayed.Where(d => d.time <= Time.time).ToList()) {
				Delayed.Remove(d);
				Guard(d.action);
			}
			SceneManager.LoadPending();
		}

		public static void Delay(float seconds, Action action) => Delayed.Add((Time.time + seconds, action));

		// Unity's state between two runs: no scene, no behaviours, time back at 0.
		public static void Reset() {
			foreach (var root in SceneManager.Roots.ToList()) root.DestroyNow();
			Delayed.Clear();
			BeforeFrame = null;
			Time.time = 0f;
		}

		/// <summary>
		/// Coroutines of a disabled behaviour or an inactive object are paused here and resume
		/// later. Unity keeps them running on a disabled behaviour and stops them when the object
		/// is deactivated.
		/// </summary>
		private static List<MonoBehaviour> Live() => Behaviours.Where(b => b.enabled && !b.gameObject.Destroyed && b.gameObject.activeInHierarchy).ToList();

		// An exception in a script is logged and the frame goes on, as in Unity.
		internal static bool Guard(Func<bool> call) {
			try {
				return call();
			} catch (Exception e) {
				Debug.LogException((e as TargetInvocationException)?.InnerException ?? e);
				return false;
			}
		}

		internal static void Guard(Action call) => Guard(() => {
			call();
			return true;
		});
	}

	// What the scene loader leaves in serialized fields when the scene's art is missing: empty values and blank placeholders.
	internal static class SceneLoader {
		private const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static void Fill(object target, GameObject owner, int depth) {
			for (var type = target.GetType(); type != null && type.Assembly != typeof(object).Assembly && type != typeof(MonoBehaviour); type = type.BaseType)
				foreach (var field in type.GetFields(Fields))
					if ((field.IsPublic || field.IsDefined(typeof(SerializeField))) && !field.IsInitOnly && !field.FieldType.IsValueType && field.GetValue(target) == null)
						field.SetValue(target, Placeholder(field.FieldType, field.Name, owner, depth));
		}

		private static object Placeholder(Type type, string name, GameObject owner, int depth) {
			if (type == typeof(string)) return "";
			if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
			if (type == typeof(GameObject)) return new GameObject(name, owner.transform);
			if (type.IsAbstract || type.IsInterface || depth > 3) return null;
			if (typeof(Transform).IsAssignableFrom(type)) return new GameObject(name, owner.transform).transform;
			if (typeof(Component).IsAssignableFrom(type)) return new GameObject(name, owner.transform).AddComponent(type, depth + 1);
			var value = Activator.CreateInstance(type, true);
			if (type.IsDefined(typeof(SerializableAttribute), false) && type.Assembly != typeof(object).Assembly) Fill(value, owner, depth + 1);
			return value;
		}
	}
}
