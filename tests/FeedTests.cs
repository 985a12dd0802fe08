/*
 * Checks the feed from the server through the updaters into the model and the view. Most tests
 * start the game with short, fixed rounds through Game, add an updater or the jackpot bar, and run
 * the frame loop until a main state or condition holds. They then assert on model entries, raised
 * events or UI texts. The last two tests start with no server and set model entries by hand, so
 * each change arrives exactly when the test makes it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Games.Common;
using org.ElvoMex.Core.Model;
using org.ElvoMex.Tools.Anims.AnimCore;
using RocketFootball.Common;
using RocketFootball.UI.Jp;
using RocketFootball.Updaters;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using ZalmeNo.Internal.Proto.Stellar;

public class FeedTests {
	/// <summary>
	/// A new state object is made on each read, set only to Play, for the tests that fill the model
	/// by hand.
	/// </summary>
	private static PFootballState Play => new PFootballState {GameState = PEventGameState.Play};

	[Fact]
	public void BotsThatCashOutDuringPlayRaiseOneEventEach() {
		var drops = new List<string>();
		var settings = Game.Rounds(2000);
		Game.Start(settings, () => {
			Game.Add<FootballGameUpdater>();
			Game.Add<FootballBotsEventsUpdater>();
			Game.Model.EventManager.Add(SnPlayerCount.KOnManDropEvent, new Action<ulong, string, string>((win, _, name) => drops.Add(name)));
		});
		Game.RunUntil("Ready");
		// This list is read once at Ready, so the later check needs this very list object to hold
		// a bot with a win by Lose.
		var fakeBots = Game.Model.Get<List<RoundBetInfo>>("BotsFakeLocal");

		Game.RunUntil("Lose");

		// Server bots are named Player plus a number, and no name may repeat: one event per bot.
		Assert.Contains(drops, d => d.StartsWith("Player"));
		Assert.Contains(fakeBots, b => b.Win > 0 && drops.Contains(b.Name));
		Assert.Equal(drops.Count, drops.Distinct().Count());
		// History arrives after the drop, and the first round gives a single entry: the fixed
		// crash.
		Game.RunUntil(() => Game.Model.Get<List<ulong>>("History") != null);
		Assert.Equal(new ulong[] {2000}, Game.Model.Get<List<ulong>>("History"));
	}

	[Fact]
	public void JackpotsFillTheBarAndAJackpotWinShowsOnItsItem() {
		JackpotBarFootball bar = null;
		// A crash at 150 ends play after 1 s (1000²/20000 = 50). A win chance of 1 makes every
		// drop award a jackpot, since NextDouble is always below 1.
		var settings = Game.Rounds(150);
		settings.JackpotWinChance = 1;
		Game.Start(settings, () => {
			bar = Game.Add<JackpotBarFootball>();
			Game.Add<FootballGameUpdater>();
		});

		Game.RunUntil(() => bar.gameObject.activeSelf && bar.GetListUI.Count == 3);
		// The expected order differs from the settings' order (Mini, Major, Global), so the bar's
		// own ordering is what is checked.
		Assert.Equal(new[] {"Mini", "Global", "Major"}, bar.GetListUI.Select(i => Game.Get<TMP_Text>(i, "_tName").text));
		// Mini's 5000 shows as 50.00, because no bets are placed and so no bet share has raised
		// it.
		Assert.Equal("50.00", Game.Get<TMP_Text>(bar.GetListUI[0], "_tAmount").text);

		// Waits for the first jackpot win animation; it comes from a drop, hence the Win state
		// checked next.
		Game.RunUntil(() => bar.GetListUI.Any(i => Game.Get<AxAnim>(i, "_winAnim").PlayCount == 1));
		Assert.Equal(PEventGameState.Win, Game.State.GameState);
		Assert.Contains(bar.GetListUI, i => Game.Get<TMP_Text>(i, "_tAmount").text.StartsWith("WIN "));
	}

	[Fact]
	public void ARestartEventBringsTheGameSceneBackStartedAfresh() {
		Game.Start(null, () => Game.Add<FootballRestartEventController>());
		Game.RunUntil("Ready");
		var fsm = BinderSettings.Instance.Fsm;
		var round = Game.State.Id;

		// The select-game scene registered in Game.Start loads whatever ReturnGameScene names, so
		// the test checks that it names this scene once a new FSM has left Init.
		Game.Server.Restart();
		Game.RunUntil(() => BinderSettings.Instance.Fsm != fsm && Game.MainState != "Init");

		Assert.Equal(Game.Scene, SceneManager.GetActiveScene().name);
		Assert.Equal(Game.Scene, BinderSettings.Instance.GlobalModel.Get<string>("ReturnGameScene"));
		// The server outlives the scene reload, so its round ids keep counting up.
		Game.RunUntil(() => Game.State.Id > round && Game.MainState == "Ready");
	}

	[Fact]
	public void ANewRoundStartsAFreshBotsList() {
		FootballGameUpdater updater = null;
		// ApplyResponse is called by hand right after Ready, with no frame step between, so no
		// poll can interleave its own response.
		Game.Start(null, () => updater = Game.Add<FootballGameUpdater>());
		Game.RunUntil("Ready");
		PClientResponse Bots(string round, string name) => new PClientResponse {
			Football = new PFootballGameResponse {State = new PFootballState {UniqueId = round}, Bots = new List<PFootballBot> {new PFootballBot {Name = name}}}
		};

		// The same UniqueId adds bots to the list; a new UniqueId starts the list over.
		updater.ApplyResponse(Bots("a", "x"));
		updater.ApplyResponse(Bots("a", "y"));
		Assert.Equal(new[] {"x", "y"}, Game.Model.Get<List<RoundBetInfo>>("Bots").Select(b => b.Name));

		updater.ApplyResponse(Bots("b", "z"));
		Assert.Equal(new[] {"z"}, Game.Model.Get<List<RoundBetInfo>>("Bots").Select(b => b.Name));
	}

	[Fact]
	public void ABotThatAlreadyCashedOutRaisesNoSecondEvent() {
		var model = Game.StartWithoutServer();
		Game.Add<FootballBotsEventsUpdater>();
		// One step lets the updater's start callbacks run and bind it to the model.
		EngineLoop.Step(0.05f);
		var drops = 0;
		model.EventManager.Add("OnManDropEvent", new Action(() => drops++));
		model.Set("State", Play);
		var bot = new RoundBetInfo {Name = "Player1", Bet = 100};

		// With Win at 0 there is no event. The win turning 150 gives one event, and the third set,
		// still at 150, gives none.
		model.Set("Bots", new List<RoundBetInfo> {bot});
		bot.Win = 150;
		model.Set("Bots", new List<RoundBetInfo> {bot});
		model.Set("Bots", new List<RoundBetInfo> {bot});

		Assert.Equal(1, drops);
	}

	[Fact]
	public void TheJackpotBarHidesWithNoJackpotsAndLogsAnUnknownJackpot() {
		var model = Game.StartWithoutServer();
		var bar = Game.Add<JackpotBarFootball>();
		EngineLoop.Step(0.05f);
		var jackpots = new List<PEventJackpot> {new PEventJackpot {JackpotId = 1, Name = "Mini", Amount = 100}};
		model.Set("Jackpots", jackpots);
		model.Set("Jackpots", jackpots);
		Assert.True(bar.gameObject.activeSelf);

		// The log is read from the console, so output is redirected around the event.
		var log = new StringWriter();
		var console = Console.Out;
		Console.SetOut(log);
		model.EventManager.Invoke("OnGameEvent", new PGameEvent {Jackpot = new PJackpotWinEvent {Jackpot = new PEventJackpot {JackpotId = 99}, Amount = 5}});
		Console.SetOut(console);
		Assert.Contains("Jackpot with index 99 not found", log.ToString());
		// The unknown jackpot leaves the known item's 100 shown as 1.00.
		Assert.Equal("1.00", Game.Get<TMP_Text>(bar.GetListUI[0], "_tAmount").text);

		// An empty list hides the bar.
		model.Set("Jackpots", new List<PEventJackpot>());
		Assert.False(bar.gameObject.activeSelf);
	}
}
