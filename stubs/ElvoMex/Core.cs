// Stand-in for the in-house framework org.ElvoMex.Core (also known as org.AlrovelTools): the behaviour bases with their
// lifecycle hooks and paths, the binder to the game model, the shared settings, stats, and the log (in the global
// namespace, reached by every file).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using org.ElvoMex.Core.FiniteStateMachine;
using org.ElvoMex.Core.Model;
using org.ElvoMex.Core.Path;
using org.ElvoMex.Tools;
using UnityEngine;

public static class Log {
	public static bool DebugEnabled { get; set; }
	public static void Info(string message) => Write("INFO", message);
	public static void Warn(string message) => Write("WARN", message);
	public static void Error(string message) => Write("ERROR", message);

	public static void Debug(string message) {
		if (DebugEnabled) Write("DEBUG", message);
	}

	// Unity's console draws <color> tags; a terminal shows the text without them.
	private static void Write(string level, string message) => Console.WriteLine($"[{level}] {Regex.Replace(message, "</?color[^>]*>", "")}");
}

namespace org.ElvoMex.Core {
	public delegate void DEventMethod();
	public delegate void DEventMethod<in T>(T arg);
	public delegate void DEventMethod<in T1, in T2>(T1 arg1, T2 arg2);

	public static class Stats {
		private static readonly Dictionary<string, long> Values = new Dictionary<string, long>();
		public static void AddStat(string key, long value) => Values[key] = (Values.TryGetValue(key, out var v) ? v : 0) + value;
	}

	// Scene-wide settings every binder shares: the game's model, the model that outlives scenes, and the main FSM.
	public class BinderSettings {
		public static readonly BinderSettings Instance = new BinderSettings();
		public DynamicModel Model { get; set; } = new DynamicModel();
		public DynamicModel GlobalModel { get; } = new DynamicModel();
		public FSM Fsm { get; set; }
		public void Invoke(string name, params object[] args) => Model.EventManager.Invoke(name, args);
	}

	public class MonoBehaviourPath : MonoBehaviour {
		private readonly List<CPath> _paths = new List<CPath>();
		public CPath Path { get; set; }

		// A path that runs beside Path, advanced each frame until it is done.
		public CPath CreateNewPath(bool loop = false) {
			var path = new CPath(loop);
			_paths.Add(path);
			return path;
		}

		protected virtual void Update() {
			Path?.DoUpdate(Time.deltaTime);
			foreach (var path in _paths.ToList()) path.DoUpdate(Time.deltaTime);
			_paths.RemoveAll(p => p.IsDone);
		}
	}

	public class MonoBehaviourTool : MonoBehaviourPath {
		private readonly List<Action> _awake = new List<Action>(), _start = new List<Action>(), _update = new List<Action>(),
			_destroy = new List<Action>(), _enable = new List<Action>(), _disable = new List<Action>();
		private readonly List<Repeat> _loops = new List<Repeat>();

		public void AddAwake(Action action) => _awake.Add(action);
		public void AddStart(Action action) => _start.Add(action);
		public void AddUpdate(Action action) => _update.Add(action);
		public void AddDestroy(Action action) => _destroy.Add(action);
		public void AddEnable(Action action) => _enable.Add(action);
		public void AddDisable(Action action) => _disable.Add(action);
		public void AddLoop(Action action, float seconds) => _loops.Add(new Repeat(action, seconds));

		private void Awake() => _awake.ForEach(a => a());
		private void Start() => _start.ForEach(a => a());
		private void OnEnable() => _enable.ForEach(a => a());
		private void OnDisable() => _disable.ForEach(a => a());
		private void OnDestroy() => _destroy.ForEach(a => a());

		protected override void Update() {
			_update.ForEach(a => a());
			_loops.ForEach(l => l.Advance(Time.deltaTime));
			base.Update();
		}
	}

	// An action repeated at its interval as time is added.
	public class Repeat {
		private readonly Action _action;
		private readonly float _interval;
		private float _time;

		public Repeat(Action action, float interval) {
			_action = action;
			_interval = interval;
		}

		public void Reset() => _time = 0f;

		public bool Advance(float deltaTime) {
			if ((_time += deltaTime) < _interval) return false;
			_time = _interval > 0 ? _time % _interval : 0f;
			_action();
			return true;
		}
	}

	public class Binder : MonoBehaviourTool {
		public const string KState = "State";
		public const string KMaxPlayerCount = "PlayersCount";
		private readonly List<(EventManager events, string name, Delegate handler)> _bound = new List<(EventManager, string, Delegate)>();

		public BinderSettings Settings => BinderSettings.Instance;
		public DynamicModel Model => Settings.Model;

		public Binder() {
			AddStart(BindOnStart);
			AddDestroy(() => _bound.ForEach(b => b.events.Remove(b.name, b.handler)));
		}

		protected virtual void BindOnStart() { }

		public void AutoBind(string name, DEventMethod handler) => AutoBindAny(name, handler);
		public void AutoBind<T>(string name, DEventMethod<T> handler) => AutoBindAny(name, handler);

		private void AutoBindAny(string name, Delegate handler) {
			Model.EventManager.Add(name, handler);
			_bound.Add((Model.EventManager, name, handler));
		}

		protected static string OnChanged(string key) => Constants.OnChanged(key);
	}
}
