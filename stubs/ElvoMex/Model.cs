// Stand-in for org.ElvoMex.Core.Model (framework): the game model, values by key whose change fires "On<Key>Changed"
// with the new value on its event manager, and the event manager itself (events by name; a handler with fewer
// parameters than the call's arguments gets the first ones).
using System;
using System.Collections.Generic;
using System.Linq;
using org.ElvoMex.Tools;

namespace org.ElvoMex.Core.Model {
	public class EventManager {
		private readonly Dictionary<string, List<Delegate>> _handlers = new Dictionary<string, List<Delegate>>();

		public void Bind(string name, DEventMethod handler) => Add(name, handler);
		public void Bind<T>(string name, DEventMethod<T> handler) => Add(name, handler);
		public void Bind<T1, T2>(string name, DEventMethod<T1, T2> handler) => Add(name, handler);
		public void UnBind(string name, DEventMethod handler) => Remove(name, handler);
		public void UnBind<T>(string name, DEventMethod<T> handler) => Remove(name, handler);
		public void UnBind<T1, T2>(string name, DEventMethod<T1, T2> handler) => Remove(name, handler);

		public void Add(string name, Delegate handler) {
			if (!_handlers.TryGetValue(name, out var list)) _handlers[name] = list = new List<Delegate>();
			list.Add(handler);
		}

		public void Remove(string name, Delegate handler) {
			if (_handlers.TryGetValue(name, out var list)) list.Remove(handler);
		}

		public void Invoke(string name, params object[] args) {
			if (!_handlers.TryGetValue(name, out var list)) return;
			foreach (var handler in list.ToArray()) {
				var parameters = handler.GetType().GetMethod("Invoke").GetParameters();
				var call = parameters.Select((p, i) => i < args.Length ? args[i] : p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null);
				try {
					handler.DynamicInvoke(call.ToArray());
				} catch (Exception e) {
					Log.Error($"Event {name}: {e.InnerException ?? e}");
				}
			}
		}
	}

	public class DynamicModel {
		private readonly Dictionary<string, object> _values;
		public EventManager EventManager { get; } = new EventManager();

		public DynamicModel(Dictionary<string, object> values = null) => _values = values ?? new Dictionary<string, object>();

		public T Get<T>(string key) => Get(key, default(T));
		public T Get<T>(string key, T defaultValue) => _values.TryGetValue(key, out var v) && v is T t ? t : defaultValue;
		public long GetLong(string key, long defaultValue = 0) => _values.TryGetValue(key, out var v) && v is IConvertible c && !(v is string) ? c.ToInt64(null) : defaultValue;
		public int GetInt(string key, int defaultValue = 0) => (int) GetLong(key, defaultValue);
		public string GetString(string key, string defaultValue = "") => Get(key, defaultValue);
		public bool GetBool(string key, bool defaultValue = false) => Get(key, defaultValue);
		public List<T> GetList<T>(string key, List<T> defaultValue) => Get(key, defaultValue);

		public void Set<T>(string key, T value) {
			_values[key] = value;
			Refresh(key);
		}

		public void Refresh(string key) => EventManager.Invoke(Constants.OnChanged(key), _values.TryGetValue(key, out var v) ? v : null);
	}

	public class GameModel : DynamicModel {
		public GameModel(Dictionary<string, object> defaults) : base(defaults) { }
	}
}

// The model of the current scene, for the components that are not binders.
namespace org.ElvoMex.Core.Settings {
	public static class Model {
		private static Core.Model.DynamicModel Current => BinderSettings.Instance.Model;
		public static Core.Model.EventManager EventManager => Current.EventManager;
		public static T Get<T>(string key) => Current.Get<T>(key);
		public static long GetLong(string key, long defaultValue) => Current.GetLong(key, defaultValue);
		public static void Set<T>(string key, T value) => Current.Set(key, value);
	}
}
