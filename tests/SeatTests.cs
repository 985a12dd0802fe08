/*
 * Drives seat 0 through its state machine with simulated device presses against a running game:
 * choosing the bet size, placing a bet, taking or losing it, and where server refusals or missing
 * bets send the seat. Most tests start a fresh game and run it to the Ready phase before pressing.
 * Seat states are read by name, and bets and balances are read back from the shared model under
 * per-seat keys such as P0Bet and P0FootballBet.
 */
using System;
using System.Reactive.Linq;
using System.Threading;
using GameServer;
using RocketFootball.FsmPlayer;
using RocketFootball.InternalFootball;
using RocketFootball.UI.Player;
using SolreTec.Common.Device;
using SolreTec.Common.Internal.Client;
using TMPro;
using UnityEngine;
using Xunit;
using ZalmeNo.Internal.Proto.Stellar;

public class SeatTests {
	/// <summary>
	/// The device is taken before the game runs to Ready, so presses made after this returns fall
	/// in the bet phase.
	/// </summary>
	private static PlayerDevice StartAtReady(FootballServerSettings settings = null) {
		Game.Start(settings);
		var device = Game.Device(0);
		Game.RunUntil("Ready");
		return device;
	}

	// Presses of the same key closer than the debounce are ignored.
	private static void PressLater(PlayerDevice device, ECustomInputCode key) {
		// Waiting 20 ms past the inactivity threshold makes sure every press counts, so each call
		// takes at least that long.
		Thread.Sleep(AStatePlayerBaseFootball.DetectInactiveMilliseconds + 20);
		device.Press(key);
	}

	/// <summary>
	/// The model key is built from the seat number, e.g. seat 0 reads P0FootballBet.
	/// </summary>
	private static PFootballBet Bet(int seat) => Game.Model.Get<PFootballBet>($"P{seat}FootballBet");

	[Fact]
	public void TheBetSizeStepsThroughTheServersSizesNeverPastEitherEnd() {
		var device = StartAtReady();
		Assert.Equal(100, Game.Model.GetInt("P0Bet"));

		// Scrolling down from the lowest size, 100, leaves it there instead of wrapping round.
		PressLater(device, ECustomInputCode.ScrollMoveDown);
		Assert.Equal(100, Game.Model.GetInt("P0Bet"));
		// SecondButton steps up like ScrollMoveUp, so two steps go 100, 200, 500.
		PressLater(device, ECustomInputCode.SecondButton);
		PressLater(device, ECustomInputCode.ScrollMoveUp);
		Assert.Equal(500, Game.Model.GetInt("P0Bet"));

		// The index is set directly; stepping up from 5 still gives 5000, so the step stops at the
		// last size.
		Game.Model.Set("P0BetIndex", 5);
		PressLater(device, ECustomInputCode.ScrollMoveUp);
		Assert.Equal(5000, Game.Model.GetInt("P0Bet"));
	}

	[Fact]
	public void APressWithinTheDebounceTimeIsIgnored() {
		var device = StartAtReady();

		PressLater(device, ECustomInputCode.SecondButton);
		// No wait before this press, so only one step counts: 100 goes to 200, not to 500.
		device.Press(ECustomInputCode.SecondButton);

		Assert.Equal(200, Game.Model.GetInt("P0Bet"));
	}

	[Fact]
	public void ABetPlacedInTheBetPhaseTakesItFromTheBalanceAndPlaysWhenPlayStarts() {
		var device = StartAtReady();

		// FirstButton in Ready places the bet; the seat waits for the answer in BetWait and the
		// 100 stake is already off the starting 100000.
		device.Press(ECustomInputCode.FirstButton);
		Assert.Equal("BetWait", Game.SeatState(0));
		Assert.Equal(100000 - 100, Game.Balance(0));

		// The seat follows the round into Play, with the bet reported Accept for the 100 staked.
		Game.RunUntil(() => Game.SeatState(0) == "Play");
		Assert.Equal(PFootballBetStatus.Accept, Bet(0).Status);
		Assert.Equal(100UL, Bet(0).Bet);
	}

	[Fact]
	public void ABetTheBalanceCannotCoverIsLoweredOrRefused() {
		var device = StartAtReady(new FootballServerSettings {StartCredit = 300});
		// Index 3 picks a size above the 300 credit; the press lowers the bet to 200, the largest
		// size that fits, and stays in Ready without an error.
		Game.Model.Set("P0BetIndex", 3);
		device.Press(ECustomInputCode.FirstButton);
		Assert.Equal("Ready", Game.SeatState(0));
		Assert.Equal(200, Game.Model.GetInt("P0Bet"));
		Assert.False(Game.Model.GetBool("P0ErrorVisible"));

		// With 50 credit not even 100 fits, so the bet is refused and the balance error is shown.
		device = StartAtReady(new FootballServerSettings {StartCredit = 50});
		device.Press(ECustomInputCode.FirstButton);
		Assert.Equal("Ready", Game.SeatState(0));
		Assert.True(Game.Model.GetBool("P0ErrorVisible"));
		Assert.Equal("app.error.balance", Game.Model.GetString("P0Error"));
	}

	[Fact]
	public void TakingTheWinDuringPlayPaysBetTimesKf() {
		Game.Start();
		// A panel carrying a FootballPlayer is tied to seat 0's device so the win animation and
		// text can be checked.
		var panel = new GameObject("Seat 1");
		var player = panel.AddComponent<FootballPlayer>();
		var device = Game.Device(0, panel);
		Game.RunUntil("Ready");
		device.Press(ECustomInputCode.FirstButton);
		// The take is made once the coefficient is at least 150, in hundredths, so it pays more
		// than the stake.
		Game.RunUntil(() => Game.MainState == "Play" && Game.State.Value >= 150);

		device.Press(ECustomInputCode.FirstButton);

		Assert.Equal("Take", Game.SeatState(0));
		var bet = Bet(0);
		Assert.Equal(PFootballBetStatus.Win, bet.Status);
		Assert.True(bet.Kf >= 150);
		// The win is the stake scaled by the coefficient in hundredths: a kf of 150 gives 100 *
		// 150 / 100 = 150.
		Assert.Equal(100 * bet.Kf / 100, bet.Win);
		Assert.Equal(100000 - 100 + (long) bet.Win, Game.Balance(0));
		// A short run gives the player view time to show the win before its fields are read.
		Game.Run(0.3f);
		Assert.True(Game.Get<Animator>(player, "_winAnimRings").GetBool("Show"));
		Assert.Equal(SolreTec.GameUtils.GetFormattedValueString((long) bet.Win, "EUR"), Game.Get<TMP_Text>(player, "_tWin").text);
	}

	[Fact]
	public void ABetNotTakenLosesAtTheDropAndTheNextBetPhaseBringsTheSeatBack() {
		var device = StartAtReady();
		device.Press(ECustomInputCode.FirstButton);

		// Untaken, the bet is lost when the round drops; the server state is then Win and the
		// stake is not returned.
		Game.RunUntil(() => Game.SeatState(0) == "Lose");
		Assert.Equal(PEventGameState.Win, Game.State.GameState);
		Assert.Equal(100000 - 100, Game.Balance(0));

		Game.RunUntil(() => Game.SeatState(0) == "Ready");
		Assert.Equal(2UL, Game.State.Id);
	}

	[Fact]
	public void ATakeRefusedByTheServerGoesWhereItsStatusSays() {
		var device = StartAtReady();
		device.Press(ECustomInputCode.FirstButton);
		// Forcing TakeWait sends a take, and the seat then goes wherever the returned status
		// leads.
		var seat = Game.Seat(0);

		seat.Change("TakeWait"); // WrongState: the bet is accepted, but it is still the bet phase
		Assert.Equal("Lose", Game.SeatState(0));

		Game.RunUntil(() => Game.State.GameState == PEventGameState.Win);
		seat.Change("TakeWait"); // WrongBetState: the bet has lost
		Assert.Equal("Ready", Game.SeatState(0));
	}

	// Answers a take as a server that has no bet to return: the round and the balances, no bet.
	private class NoBetOnTake : IGameClientMainRequester {
		private readonly IGameClientMainRequester _client;
		public NoBetOnTake(IGameClientMainRequester client) => _client = client;
		public bool Connected => _client.Connected;
		public string GetToken() => _client.GetToken();

		public IObservable<PClientResponse> Request(PClientRequest request, string trx, bool b) =>
			_client.Request(request, trx, b).Select(res => {
				// Only answers to take requests lose their bet; all other responses pass through
				// unchanged.
				if (request.Football?.Take != null) res.Football.Bet = null;
				return res;
			});
	}

	[Fact]
	public void ATakeAnsweredWithNoBetWaitsOutThePlay() {
		var device = StartAtReady();
		device.Press(ECustomInputCode.FirstButton);
		Game.RunUntil(() => Game.SeatState(0) == "Play");
		var client = Game.Model.Get<FootballGameClient>("FootballGameClient");
		// The client is wrapped only once the seat is in Play, so the bet itself is placed
		// normally.
		client.Client = new NoBetOnTake(client.Client);

		device.Press(ECustomInputCode.FirstButton);

		// With no bet in the take answer the seat goes to Wait, not Take.
		Assert.Equal("Wait", Game.SeatState(0));
	}

	[Fact]
	public void ABetTheServerHasWhileTheSeatWaitsBringsItToPlay() {
		var device = StartAtReady();
		device.Press(ECustomInputCode.FirstButton);
		Game.RunUntil(() => Game.SeatState(0) == "Play");
		var seat = Game.Seat(0);

		// While the seat waits, the server still holds the accepted bet, and within 0.4 seconds
		// the seat returns to Play.
		seat.Change("Wait");
		Game.Run(0.4f);

		Assert.Equal("Play", Game.SeatState(0));
		Assert.Equal(PFootballBetStatus.Accept, Bet(0).Status);
	}
}
