// Stand-in for the in-house framework's tools (org.ElvoMex.Tools.*, org.ElvoMex.Core.Games.Common,
// org.ElvoMex.Core.Translation): event names, scene change, animations, client exceptions, the reactive item-list pool,
// the round's bet list and the game's strings.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using org.ElvoMex.Core;
using org.ElvoMex.Tools.Anims.AnimCore;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace org.ElvoMex.Tools {
	public static class Constants {
		public static string OnChanged(string key) => $"On{key}Changed";
	}

	public static class SceneLogger {
		public static void ChangeScene(string sceneName) {
			Log.Info($"[Scene] {SceneManager.GetActiveScene().name} -> {sceneName}");
			SceneManager.LoadScene(sceneName);
		}
	}

	public class SerializedMonoBehaviourTool : MonoBehaviourTool { }
}

namespace org.ElvoMex.Tools.Anims.AnimCore {
	// An animation of some length: the renderer is not rebuilt, so it only keeps whether it is playing.
	public class AxAnim : MonoBehaviour {
		[SerializeField] private float _time = 0.3f;
		private float _elapsed;
		public float Time => _time;
		public bool IsPlaying { get; private set; }
		public int PlayCount { get; private set; }

		public void Play() {
			IsPlaying = true;
			PlayCount++;
			_elapsed = 0f;
		}

		public void Stop() => IsPlaying = false;

		public void ResetThis() {
			IsPlaying = false;
			_elapsed = 0f;
		}

		private void Update() {
			if (IsPlaying && (_elapsed += UnityEngine.Time.deltaTime) >= _time) IsPlaying = false;
		}
	}

	public class AxAnimBlend : AxAnim { }
	public class AxScriptableAnimChangeable : AxAnim { }
}

namespace org.ElvoMex.Tools.Internal {
	public enum ETcpExceptionType { RequestIsNull, ResponseIsNull }

	public class TcpException : Exception {
		public readonly ETcpExceptionType Type;
		public TcpException(ETcpExceptionType type, string message) : base(message) => Type = type;
	}

	public class GameTcpException<TStatus> : Exception {
		public TStatus Status { get; }
		public GameTcpException(TStatus status, string description) : base($"{status}: {description}") => Status = status;
	}

	public class DisconnectException : Exception { }

	public static class InternalUtils {
		public static string CheckAndGetTrx(string trx) => string.IsNullOrEmpty(trx) ? Guid.NewGuid().ToString("N") : trx;
	}
}

namespace org.ElvoMex.Tools.Lists {
	public interface IListItem<in TData> {
		void SetData(TData data);
	}

	// A pool of item views kept equal to the model's list under Field: made from the prototype, refreshed on the list's change.
	public abstract class ItemsListPoolReactive<TItem, TData> : Binder where TItem : Component, IListItem<TData> {
		[SerializeField] private TItem _proto;
		public List<TItem> GetListUI { get; } = new List<TItem>();
		protected abstract string Field { get; }

		protected ItemsListPoolReactive() {
			AddAwake(() => _proto.gameObject.SetActive(false));
			AddStart(StartThis);
		}

		protected virtual void StartThis() {
			AutoBind(OnChanged(Field), UpdateList);
			UpdateList();
		}

		protected virtual void UpdateList() => RefreshList(Model.Get(Field, new List<TData>()));

		public void RefreshList(List<TData> list) {
			while (GetListUI.Count < list.Count) {
				var item = Instantiate(_proto, transform, false);
				item.name = $"{_proto.name}{GetListUI.Count}";
				GetListUI.Add(item);
			}
			for (var i = 0; i < GetListUI.Count; i++) {
				GetListUI[i].gameObject.SetActive(i < list.Count);
				if (i < list.Count) GetListUI[i].SetData(list[i]);
			}
		}
	}
}

namespace org.ElvoMex.Core.Games.Common {
	public class RoundBetInfo {
		public string Name { get; set; }
		public ulong Bet { get; set; }
		public ulong Win { get; set; }
		public long TimeWin { get; set; }
		public bool IsCurrentDevice { get; set; }
		public bool IsPlayer { get; set; }
	}

	// The bets of one round: a new round id starts a fresh list, the same round merges what is known of each bet.
	public class RocketBetInfoRoundList {
		private string _roundId;
		private List<RoundBetInfo> _list = new List<RoundBetInfo>();

		public List<RoundBetInfo> UpdateList(string roundId, List<RoundBetInfo> bets) {
			if (roundId != _roundId) {
				_roundId = roundId;
				_list = new List<RoundBetInfo>();
			}
			foreach (var bet in bets) {
				var known = _list.Find(b => b.Name == bet.Name);
				if (known == null) _list.Add(bet);
				else if (known.Win == 0) known.Win = bet.Win;
			}
			return _list;
		}
	}
}

namespace org.ElvoMex.Core.Translation {
	// The game's strings (strings.json beside the program), each with its arguments filled in; an unknown key is shown as it is.
	public static class Text {
		private static Dictionary<string, string> _strings;

		public static string Get(string key, params object[] args) {
			_strings ??= Load();
			return string.Format(CultureInfo.InvariantCulture, _strings.TryGetValue(key ?? "", out var s) ? s : key ?? "", args);
		}

		private static Dictionary<string, string> Load() {
			var file = System.IO.Path.Combine(AppContext.BaseDirectory, "strings.json");
			return File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) : new Dictionary<string, string>();
		}
	}

	// A value in hundredths (the game's unit), shown with two decimals.
	public class q<T> {
		private readonly T _value;
		public q(T value) => _value = value;
		public override string ToString() => (Convert.ToDecimal(_value) / 100m).ToString("0.00", CultureInfo.InvariantCulture);
	}
}
