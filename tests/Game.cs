/*
 * Test host for the game. Start builds a server with short, seeded rounds, connects the cabinet
 * client, and loads a scene holding the main behaviour, the client register and whatever the test
 * adds. The tests then drive time with Run and RunUntil in 0.05 s steps. The server, the model and
 * the loop are static and shared, so each Start or StartWithoutServer resets them, and the
 * assembly runs tests one at a time. The remaining members read the model, the main and seat FSMs,
 * and private fields by reflection.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using GameServer;
using org.ElvoMex.Core;
using org.ElvoMex.Core.FiniteStateMachine;
using org.ElvoMex.Core.Model;
using RocketFootball.FsmMain;
using RocketFootball.InternalFootball;
using SolreTec.Common;
using SolreTec.Common.Device;
using SolreTec.Common.GameComponents;
using SolreTec.Common.UI.Loader;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using ZalmeNo.Internal.Proto.Stellar;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the game as the host does: the server with short rounds, the cabinet's connection, and a scene with the main
// behaviour, the client register and what the test adds; then runs the frame loop.
public static class Game {
	public const string Scene = "Football";
	public static FootballServer Server;

	/// <summary>
	/// Rounds give 1 s of betting, 0.5 s after the drop, and a tick every 100 ms. With Acceleration
	/// 1, kf = 100 + ms²/20000, so the default crash at 300 comes after 2000 ms of play. Seed 7
	/// fixes the bots and jackpot picks, and jackpots never win unless a test raises the chance.
	/// </summary>
	public static FootballServerSettings Rounds(ulong crash = 300) => new FootballServerSettings {
		BetTime = 1000, WinTime = 500, TickInterval = 100, Acceleration = 1, CrashKf = crash, Seed = 7, JackpotWinChance = 0
	};

	/// <summary>
	/// The client must exist before the scene loads, because the register hands MainGameClient its
	/// handler when it starts. The zero step runs the new scene's start callbacks with no time
	/// passing.
	/// </summary>
	public static void Start(FootballServerSettings settings = null, Action build = null) {
		EngineLoop.Reset();
		UnityEngine.Random.InitState(7);
		// Constructing the server opens its first bet phase and hooks it into the frame loop; the
		// client constructor then connects to it.
		Server = new FootballServer(settings ?? Rounds());
		GlobalModelFields.MainGameClient = new GamePilotClient(Server);
		SelectGameScene.Register();
		SceneManager.Register(Scene, () => {
			var main = new GameObject("Game");
			main.AddComponent<RocketFootballGameMain>();
			main.AddComponent<FootballGameClientRegister>();
			build?.Invoke();
		});
		SceneManager.LoadScene(Scene);
		EngineLoop.Step(0f);
	}

	// A scene with no server: the test plays the client module's part and sets the model itself.
	public static DynamicModel StartWithoutServer() {
		// Only the loop and the model are fresh here, so the test steps once itself to let the
		// components it adds start.
		EngineLoop.Reset();
		return BinderSettings.Instance.Model = new DynamicModel();
	}

	public static T Add<T>() where T : Component => new GameObject(typeof(T).Name).AddComponent<T>();

	public static PlayerDevice Device(int seat, GameObject panel = null) {
		// The seat name counts from 1 and the index from 0. PlayerIndex must be set before the
		// device's Start hands it to the panel's children.
		var device = (panel ?? new GameObject($"Seat {seat + 1}")).AddComponent<PlayerDevice>();
		device.PlayerIndex = seat;
		return device;
	}

	public static DynamicModel Model => BinderSettings.Instance.Model;
	public static PFootballState State => Model.Get<PFootballState>("State");
	public static string MainState => BinderSettings.Instance.Fsm.CurrentStateName;
	public static FSM Seat(int seat) => Model.Get<List<FSM>>(AMainState.KPlayers)[seat];
	public static string SeatState(int seat) => Seat(seat).CurrentStateName;
	/// <summary>
	/// Uses the same P{seat}Name key form as CommonUtils.Field.
	/// </summary>
	public static long Balance(int seat) => Model.GetLong($"P{seat}Balance");

	/// <summary>
	/// Run(1) is about 20 steps of 0.05 s.
	/// </summary>
	public static void Run(float seconds) {
		for (var t = 0f; t < seconds; t += 0.05f) EngineLoop.Step(0.05f);
	}

	/// <summary>
	/// The condition is checked before each step, so nothing runs if it already holds. It fails
	/// after the given seconds of frame time, which is 600 steps at the default 30.
	/// </summary>
	public static void RunUntil(Func<bool> done, float seconds = 30) {
		for (var t = 0f; !done(); t += 0.05f) {
			Assert.True(t < seconds, "timed out");
			EngineLoop.Step(0.05f);
		}
	}

	public static void RunUntil(string mainState) => RunUntil(() => MainState == mainState);

	// The scene's art and links, as a scene file would give them.
	public static T Get<T>(object target, string field) => (T) Find(target.GetType(), field).GetValue(target);
	public static void Set(object target, string field, object value) => Find(target.GetType(), field).SetValue(target, value);

	private static FieldInfo Find(Type type, string field) =>
		type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) ?? Find(type.BaseType, field);

	/// <summary>
	/// Two keys: from at time 0 and to at time 1.
	/// </summary>
	public static AnimationCurve Curve(float from, float to) => new AnimationCurve(new Keyframe(0, from), new Keyframe(1, to));
}
