// Stand-in for org.ElvoMex.Core.FiniteStateMachine (framework): named states with enter/exit actions, actions run once
// on the first update after entering, loops at their interval, and events that reach only the current state.
using System;
using System.Collections.Generic;
using System.Linq;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Model;

namespace org.ElvoMex.Core.FiniteStateMachine {
	public abstract class AState {
		private readonly List<Action> _enter = new List<Action>(), _exit = new List<Action>(), _one = new List<Action>();
		private readonly List<Repeat> _loops = new List<Repeat>();
		private readonly EventManager _events = new EventManager();
		private bool _oneDone;

		public virtual string StateName => GetType().Name;
		public FSM Parent { get; internal set; }
		private bool IsCurrent => Parent.Current == this;

		public void AddEnter(Action action) => _enter.Add(action);
		public void AddExit(Action action) => _exit.Add(action);
		public void AddOne(Action action) => _one.Add(action);
		public void AddLoop(Action action, float interval) => _loops.Add(new Repeat(action, interval));
		public void Bind(string name, DEventMethod handler) => _events.Bind(name, handler);
		public void Bind<T1, T2>(string name, DEventMethod<T1, T2> handler) => _events.Bind(name, handler);

		internal void Enter() {
			_oneDone = false;
			_loops.ForEach(l => l.Reset());
			RunWhileCurrent(_enter);
		}

		internal void Exit() => _exit.ForEach(a => a());

		public virtual void DoUpdate(float deltaTime) {
			if (!_oneDone) {
				_oneDone = true;
				if (!RunWhileCurrent(_one)) return;
			}
			foreach (var loop in _loops)
				if (loop.Advance(deltaTime) && !IsCurrent) return;
		}

		public virtual void OnInvoke(string name, object[] args) => _events.Invoke(name, args);

		private bool RunWhileCurrent(List<Action> actions) {
			foreach (var action in actions) {
				action();
				if (!IsCurrent) return false;
			}
			return true;
		}
	}

	public class FSM {
		private readonly Dictionary<string, AState> _states = new Dictionary<string, AState>();
		private readonly string _name;

		public FSM(string name = "Main") => _name = name;

		public AState Current { get; private set; }
		public string CurrentStateName => Current?.StateName;

		public void Add(AState state, string name) {
			state.Parent = this;
			_states[string.IsNullOrEmpty(name) ? state.StateName : name] = state;
		}

		public void Start(string stateName) => Change(stateName);

		public void Change(string stateName) {
			if (!_states.TryGetValue(stateName, out var next)) {
				Log.Error($"[FSM {_name}] no state {stateName}");
				return;
			}
			Log.Info($"[FSM {_name}] {CurrentStateName ?? "-"} -> {stateName}");
			Current?.Exit();
			Current = next;
			next.Enter();
		}

		public void DoUpdate(float deltaTime) => Current?.DoUpdate(deltaTime);
		public void Invoke(string name, params object[] args) => Current?.OnInvoke(name, args);
	}
}
