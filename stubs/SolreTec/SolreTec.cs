// Stand-in for the in-house framework SolreTec.* : shared utilities, the main game client (GamePilotClient, a
// connection to the game server stand-in), the client modules and updaters, the seat devices, indexing and the main
// state base of a multi-seat game.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reactive.Linq;
using GameServer;
using org.ElvoMex.Core;
using org.ElvoMex.Core.FiniteStateMachine;
using org.ElvoMex.Core.Model;
using SolreTec.Common;
using SolreTec.Common.GameComponents;
using SolreTec.Common.Internal.Client;
using SolreTec.Common.Tools.Indexing;
using UnityEngine;
using ZalmeNo.Internal.Proto.Stellar;

namespace SolreTec {
	public static class CommonUtils {
		public const string SceneSelectGameLoad = "SelectGameLoad";

		// The cabinet's service menu (its states and a pending reload) belongs to the host: none here.
		public static void AddServiceStates(FSM fsm) { }
		public static string GetReloadStateName() => null;

		public static string Field(int playerIndex, string name) => $"P{playerIndex}{name}";
		public static string Event(int playerIndex, string name) => $"OnP{playerIndex}{name}";
	}

	public static class IndexExtensions {
		public static string Field(this int playerIndex, string name) => CommonUtils.Field(playerIndex, name);
	}

	public static class GameUtils {
		public static string FormatValue(long value) => (value / 100m).ToString("0.00", CultureInfo.InvariantCulture);
		public static string FormatMonospace(string text, int size) => $"<mspace={size}>{text}</mspace>";
		public static string GetFormattedValueString(long value, string currency) => $"{FormatValue(value)} {currency}".Trim();
	}

	public static class Cfg {
		public static bool TestMode { get; set; }
	}
}

namespace SolreTec.Common {
	public static class GlobalModelFields {
		public const string KOnUpdateBalance = "OnUpdateBalance";
		public static GamePilotClient MainGameClient { get; set; }
	}

	// The cabinet's connection to the game server: requests are answered by the server, pushed messages go to the handler.
	public class GamePilotClient : IGameClientMainRequester {
		private readonly FootballServer _server;
		private readonly string _token;
		public IGameClientHandler ClientHandler { get; set; }
		public bool Connected => _server != null;

		public GamePilotClient(FootballServer server, string token = "cabinet") {
			_server = server;
			_token = token;
			server.Connect(this);
		}

		public string GetToken() => _token;

		public IObservable<PClientResponse> Request(PClientRequest request, string trx, bool b) =>
			Observable.Defer(() => Observable.Return(_server.Handle(this, request)));

		public void Push(PClientResponse response) => ClientHandler?.ResponseHandle(response);
	}

	// Polls the game client with Request() at its interval while it is connected and hands each response to ApplyResponse.
	public abstract class GameUpdater : Binder {
		[SerializeField] private float _interval = 1f;
		protected IGameClientMainRequester GameClient => Model.Get<IGameClientMainRequester>("GameClient");

		protected GameUpdater() => AddStart(() => AddLoop(Poll, _interval));

		public abstract IObservable<PClientResponse> Request();
		public abstract void ApplyResponse(PClientResponse res);

		protected void PingHandle(long time) => Model.Set("Ping", time);

		private void Poll() {
			if (GameClient?.Connected != true) return;
			Request().Subscribe(ApplyResponse, e => Log.Error($"{GetType().Name}: {e.Message}"));
		}
	}
}

namespace SolreTec.Common.Internal.Client {
	public interface IGameClientMainRequester {
		bool Connected { get; }
		string GetToken();
		IObservable<PClientResponse> Request(PClientRequest request, string trx, bool b);
	}

	public interface IGameClientHandler {
		void ResponseHandle(PClientResponse clientResponse);
	}

	public interface IGameClientRequester<in TRequest> {
		IObservable<PClientResponse> Request(TRequest request, PClientRequest clientRequest = null, bool addConnection = true, int place = 0);
	}

	// A module of a game client: turns the server's responses into the game's model.
	public abstract class AGameClientModule {
		public DynamicModel Model { get; set; }
		public DynamicModel GlobalModel => BinderSettings.Instance.GlobalModel;

		protected AGameClientModule(DynamicModel model) => Model = model;

		public abstract void OnResponseHandler(PClientResponse res);

		protected void UpdateEvents(PEvents events) {
			if (events == null) return;
			if (events.Messages.Count > 0) Model.Set("Messages", events.Messages.ToList());
			foreach (var gameEvent in events.Events) Model.EventManager.Invoke("OnGameEvent", gameEvent);
		}

		protected void UpdateInfo(string stateName, string valueFormat, string language) {
			GlobalModel.Set("StateName", stateName);
			GlobalModel.Set("ValueFormat", valueFormat);
			GlobalModel.Set("Language", language);
		}

		protected void UpdateFlagLogo(bool disableLogo) => GlobalModel.Set("DisableLogo", disableLogo);
		protected void UpdateClientFlags(List<string> flags) => GlobalModel.Set("ClientFlags", flags);
		protected void UpdateReferrer(string referrer) => GlobalModel.Set("Referrer", referrer);
		protected void UpdateJackpot(List<PEventJackpot> jackpots) => Model.Set("Jackpots", jackpots);
	}

	// Registers the game's client with the main client when it starts: the handler it makes receives the pushed responses.
	public abstract class AGameClientHandlerRegister : Binder {
		protected AGameClientHandlerRegister() => AddStart(() =>
			GlobalModelFields.MainGameClient.ClientHandler = CreateGameClientHandler(Model, GlobalModelFields.MainGameClient));

		protected abstract IGameClientHandler CreateGameClientHandler(DynamicModel model, IGameClientMainRequester gameClient);
	}
}

namespace SolreTec.Common.Device {
	public enum ECustomInputCode { None, FirstButton, SecondButton, ScrollMoveDown, ScrollMoveUp }

	public abstract class APlayerDevice : MonoBehaviour {
		public int PlayerIndex { get; set; }
	}

	public interface IPlayerDeviceSubscriber {
		void PlayerDeviceUpdate(APlayerDevice device);
	}

	// The seat's buttons (device stand-in): tells the panel under it its seat, and sends a press to the seat's FSM and panel.
	public class PlayerDevice : APlayerDevice {
		private void Start() {
			foreach (var subscriber in GetComponentsInChildren<IPlayerDeviceSubscriber>(true)) subscriber.PlayerDeviceUpdate(this);
			foreach (var indexed in GetComponentsInChildren<IIndexed>(true)) indexed.Index = PlayerIndex;
		}

		public void Press(ECustomInputCode key) {
			var model = BinderSettings.Instance.Model;
			foreach (var down in new[] {true, false}) {
				model.Get(AMainState.KPlayers, new List<FSM>()).ElementAtOrDefault(PlayerIndex)?.Invoke("OnDeviceEvent", key, down);
				model.EventManager.Invoke(CommonUtils.Event(PlayerIndex, "DeviceBtn"), key, down);
			}
		}
	}
}

namespace SolreTec.Common.Tools.Indexing {
	public interface IIndexed {
		int Index { get; set; }
	}

	public abstract class AIndexedBinder : Binder, IIndexed {
		private int _index = -1;

		protected AIndexedBinder() => AddDestroy(() => {
			if (_index >= 0) Unbind();
		});

		public int Index {
			get => _index;
			set {
				if (_index >= 0) Unbind();
				_index = value;
				Bind();
			}
		}

		protected abstract void Bind();
		protected abstract void Unbind();
	}
}

namespace SolreTec.Common.GameComponents {
	// A main state of a multi-seat game: it drives the seats' FSMs each update and hands them the events it gets.
	public abstract class AMainState : AState {
		public const string KState = "State", KBots = "Bots", KBotsFakeLocal = "BotsFakeLocal", KBetArray = "BetArray", KPlayers = "Players";
		public const string StateNameReady = "Ready", StateNamePlay = "Play", StateNameLose = "Lose";

		protected abstract DynamicModel Model { get; }

		protected List<FSM> Players {
			get => Model.Get(KPlayers, new List<FSM>());
			set => Model.Set(KPlayers, value);
		}

		protected void InvokeAllPlayers(string name, params object[] args) => Players.ForEach(p => p.Invoke(name, args));

		public override void DoUpdate(float deltaTime) {
			base.DoUpdate(deltaTime);
			Players.ForEach(p => p.DoUpdate(deltaTime));
		}

		public override void OnInvoke(string name, object[] args) {
			base.OnInvoke(name, args);
			InvokeAllPlayers(name, args);
		}
	}
}

namespace SolreTec.Common.GameComponents.GameEvent.Popup {
	public class PlayerPopupController : MonoBehaviour { }
}

namespace SolreTec.Common.UI.Loader {
	// The cabinet's select-game scene (stand-in of the loader): it brings back the game scene that asked to return.
	public static class SelectGameScene {
		public static void Register() => UnityEngine.SceneManagement.SceneManager.Register(CommonUtils.SceneSelectGameLoad,
			() => UnityEngine.SceneManagement.SceneManager.LoadScene(BinderSettings.Instance.GlobalModel.Get<string>("ReturnGameScene")));
	}
}
