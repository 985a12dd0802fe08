// The host's part of the game, what Unity does for it and no more: it starts the game server stand-in and the
// cabinet's connection, builds the game scene's GameObjects with the game's behaviours (scenes are not written here),
// runs the frame loop in real time, and reads the seats' buttons and the operator's commands from standard input.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using GameServer;
using org.ElvoMex.Core;
using RocketFootball.Common;
using RocketFootball.FsmMain;
using RocketFootball.Gameplay;
using RocketFootball.Gameplay.Quality;
using RocketFootball.InternalFootball;
using RocketFootball.UI;
using RocketFootball.UI.Jp;
using RocketFootball.UI.KfLine;
using RocketFootball.UI.MaterialAnim;
using RocketFootball.UI.Player;
using RocketFootball.UI.State;
using RocketFootball.Updaters;
using SolreTec;
using SolreTec.Common;
using SolreTec.Common.Device;
using SolreTec.Common.UI.Loader;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program {
	private const string GameScene = "RocketFootball";
	private static FootballServer _server;
	/// <summary>
	/// Starts empty, so a seat command that arrives before the game scene is built fails the range
	/// check and prints the command list.
	/// </summary>
	private static PlayerDevice[] _devices = new PlayerDevice[0];

	/// <summary>
	/// Options come in flag-value pairs, and every value must parse as an integer or int.Parse
	/// throws. An unknown flag throws as well. A last flag with no value is skipped, so "--seed 7
	/// --tick" sets only the seed.
	/// </summary>
	public static void Main(string[] args) {
		var settings = new FootballServerSettings();
		for (var i = 0; i + 1 < args.Length; i += 2) {
			var value = int.Parse(args[i + 1]);
			switch (args[i]) {
				case "--bet-time": settings.BetTime = value; break;
				case "--win-time": settings.WinTime = value; break;
				case "--tick": settings.TickInterval = value; break;
				case "--credit": settings.StartCredit = value; break;
				case "--seed": settings.Seed = value; break;
				default: throw new ArgumentException($"unknown option {args[i]}");
			}
		}
		_server = new FootballServer(settings);
		GlobalModelFields.MainGameClient = new GamePilotClient(_server);
		Log.DebugEnabled = true;
		SelectGameScene.Register();
		SceneManager.Register(GameScene, BuildGameScene);
		// LoadScene only marks the scene as pending. BuildGameScene runs at the end of the first
		// EngineLoop.Step, so no scene object exists until the loop below has run once.
		SceneManager.LoadScene(GameScene);

		var lines = new BlockingCollection<string>();
		// Standard input is read on its own thread, so a blocked ReadLine never holds up frames.
		// End of input completes the collection. The thread is a background thread, so it does not
		// keep the process alive.
		new Thread(() => {
			string line;
			while ((line = Console.ReadLine()) != null) lines.Add(line);
			lines.CompleteAdding();
		}) {IsBackground = true}.Start();

		var clock = Stopwatch.StartNew();
		var last = 0.0;
		// The loop ends once input has ended and every queued line has been taken. Queued commands
		// run before each frame, and "quit" returns from Main at once.
		while (!lines.IsCompleted) {
			while (lines.TryTake(out var line))
				if (!Command(line.Trim())) return;
			var now = clock.Elapsed.TotalSeconds;
			// Each step gets the real seconds since the previous step, so a slow frame becomes a
			// larger delta. The first delta counts from the stopwatch start.
			EngineLoop.Step((float) (now - last));
			last = now;
			Thread.Sleep(16);
		}
	}

	/// <summary>
	/// Returns false only for "quit"; every other line, known or not, keeps the loop running.
	/// </summary>
	private static bool Command(string line) {
		var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0) return true;
		switch (words[0]) {
			case "quit": return false;
			case "screen":
				Screen(string.Join(' ', words.Skip(1)));
				break;
			case "restart":
				_server.Restart();
				break;
			case "log":
				Log.DebugEnabled = !Log.DebugEnabled;
				break;
			// A "quality" line without exactly one integer argument falls to the default case and,
			// not being a seat number, prints the command list.
			case "quality" when words.Length == 2 && int.TryParse(words[1], out var level):
				QualitySettings.SetQualityLevel(level);
				break;
			default:
				var keys = new[] {("first", ECustomInputCode.FirstButton), ("second", ECustomInputCode.SecondButton), ("up", ECustomInputCode.ScrollMoveUp), ("down", ECustomInputCode.ScrollMoveDown)};
				// For "3 first", words[1] picks FirstButton and seat 3 presses _devices[2]. A seat
				// number outside 1 to the number of built seats prints the command list.
				var key = keys.FirstOrDefault(k => words.Length == 2 && k.Item1 == words[1]).Item2;
				if (int.TryParse(words[0], out var seat) && seat >= 1 && seat <= _devices.Length && key != ECustomInputCode.None) _devices[seat - 1].Press(key);
				else Console.WriteLine("commands: <seat 1-8> first|second|up|down, screen [filter], restart, quality <level>, log, quit");
				break;
		}
		return true;
	}

	// Every active text of the scene, with its object's path.
	private static void Screen(string filter) {
		foreach (var text in SceneManager.RootObjects.SelectMany(root => root.GetComponentsInChildren<TMP_Text>())) {
			var path = PathOf(text.transform);
			// Rich-text tags are stripped before the emptiness check, so "<b>500</b>" shows as
			// "500" and a text holding only tags is skipped.
			var shown = Regex.Replace(text.text, "<[^>]+>", "");
			if (text.enabled && shown != "" && path.Contains(filter)) Console.WriteLine($"{path}: {shown}");
		}
	}

	/// <summary>
	/// Builds the path from the root down, for example "Seat 3/TopPanel" for the TopPanel child of
	/// the third seat.
	/// </summary>
	private static string PathOf(Transform t) => t.parent == null ? t.name : $"{PathOf(t.parent)}/{t.name}";

	/// <summary>
	/// Runs as the game scene's builder each time that scene loads, after the previous scene's
	/// objects are destroyed.
	/// </summary>
	private static void BuildGameScene() {
		var main = new GameObject("Game");
		main.AddComponent<RocketFootballGameMain>();
		// The cash-out and trick-time notices: the host prints them, as a view of the scene would show them.
		var events = BinderSettings.Instance.Model.EventManager;
		// Both cash-out events carry the win as a ulong, which is cast to long for formatting.
		events.Add(SnPlayerCount.KOnManDropEvent, new Action<ulong, string, string>((win, _, name) => Log.Info($"[CASH OUT] {name} took {GameUtils.FormatValue((long) win)}")));
		events.Add(SnPlayerCount.KOnManDropPlayer, new Action<ulong, string>((win, name) => Log.Info($"[CASH OUT] {name} took {GameUtils.FormatValue((long) win)}")));
		events.Add("OnStartTrickTime", new Action(() => Log.Info("[TRICK TIME] start")));
		events.Add("OnStopTrickTime", new Action<bool>(success => Log.Info($"[TRICK TIME] stop, success={success}")));
		main.AddComponent<FootballGameClientRegister>();
		main.AddComponent<FootballGameUpdater>();
		main.AddComponent<FootballBotsEventsUpdater>();
		main.AddComponent<FootballRestartEventController>();

		var gameplay = new GameObject("Gameplay");
		new GameObject("Footballer", gameplay.transform).AddComponent<FootballCharView>();
		new GameObject("Field", gameplay.transform).AddComponent<MovingGameplayObjectsView>();
		new GameObject("Stands", gameplay.transform).AddComponent<MovingObjectsContainerView>();
		gameplay.AddComponent<FootballGameplayBehavior>();
		new GameObject("Effects").AddComponent<QualitySettingsGOToggler>();
		new GameObject("PostProcess").AddComponent<QualitySettingsVolumeToggler>();
		new GameObject("Glow").AddComponent<UIMaterialFloatFieldAnimator>();

		new GameObject("MainKf").AddComponent<MainKfFootball>();
		new GameObject("KfLine").AddComponent<KfLineControllerFootball>();
		new GameObject("TrickSlider").AddComponent<TrickSliderView>();
		new GameObject("BetTimer").AddComponent<FootballBetStateTimer>();
		new GameObject("Messages").AddComponent<GameMessagesFootball>();
		new GameObject("JackpotBar").AddComponent<JackpotBarFootball>();

		// Builds eight seat panels with PlayerIndex 0 to 7; seat numbers in commands are one
		// higher. The array is replaced on every build, so commands reach the current scene's
		// devices.
		_devices = Enumerable.Range(0, 8).Select(i => {
			var panel = new GameObject($"Seat {i + 1}");
			new GameObject("Grab", panel.transform).AddComponent<FootballGrab>();
			new GameObject("TopPanel", panel.transform).AddComponent<FootballPlayerTopPanel>();
			new GameObject("Filling", panel.transform).AddComponent<FootballPlayerFilling>();
			new GameObject("BallAnchor", panel.transform).AddComponent<FootballPlayerBallAnchor>();
			panel.AddComponent<FootballPlayer>();
			var device = panel.AddComponent<PlayerDevice>();
			device.PlayerIndex = i;
			return device;
		}).ToArray();
	}
}
