// Stand-in for the game server (not available here): a plain in-process server that runs the rounds on the frame
// loop's clock and computes every answer from its own state. Rounds: a bet phase, play where kf grows from 100 with
// elapsed time until a crash point drawn for the round, then the Win state (the ball dropped) for a while. It keeps
// each seat's balance, the round's bets, bots that cash out, the history, jackpots, and sends game events.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using SolreTec.Common;
using UnityEngine;
using ZalmeNo.Internal.Proto.Stellar;

namespace GameServer {
	public class FootballServerSettings {
		public int BetTime = 8000, WinTime = 3000, TickInterval = 200, FreestyleTime = 3000, Seats = 8, BotCount = 6, Seed;
		public long StartCredit = 100000;
		public string Currency = "EUR";
		public ulong[] Bets = {100, 200, 500, 1000, 2000, 5000};
		public ulong DefaultBet = 100;
		public double Acceleration = 0.05; // kf = 100 + Acceleration * s^2 * 100 / 2, the curve the kf line draws
		public ulong CrashKf;              // 0: drawn at random for each round
		public double JackpotWinChance = 0.2;
		public string[] Messages = {"Welcome to Rocket Football!", "Take your win before the ball drops"};
		public PEventJackpot[] Jackpots = {
			new PEventJackpot {JackpotId = 1, Name = "Mini", Order = 1, Amount = 5000},
			new PEventJackpot {JackpotId = 2, Name = "Major", Order = 2, Amount = 20000, MinBet = 200},
			new PEventJackpot {JackpotId = 3, Name = "Global", Order = 3, Amount = 100000, JpKey = "global"}
		};
	}

	public class FootballServer {
		private readonly FootballServerSettings _settings;
		private readonly System.Random _random;
		private readonly Dictionary<GamePilotClient, PEvents> _clients = new Dictionary<GamePilotClient, PEvents>();
		private readonly Dictionary<int, long> _balances = new Dictionary<int, long>();
		private readonly List<PFootballBet> _bets = new List<PFootballBet>();
		private readonly List<(PFootballBot bot, ulong target)> _bots = new List<(PFootballBot, ulong)>();
		private readonly List<ulong> _history = new List<ulong>();
		private readonly List<PEventJackpot> _jackpots;
		private PFootballState _state = new PFootballState();
		private ulong _crash, _betId;
		private long _lastTick;

		private long Now { get; set; } = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

		public FootballServer(FootballServerSettings settings) {
			_settings = settings;
			_random = settings.Seed == 0 ? new System.Random() : new System.Random(settings.Seed);
			_jackpots = settings.Jackpots.Select(Copy).ToList();
			NewRound();
			EngineLoop.BeforeFrame += Update;
		}

		public void Connect(GamePilotClient client) => _clients[client] = new PEvents();

		// The operator's restart: sent to every client as a game event.
		public void Restart() => Send(new PGameEvent {Restart = new PRestartEvent()});

		private long Balance(int seat) => _balances.TryGetValue(seat, out var b) ? b : _balances[seat] = _settings.StartCredit;

		private void Update(float deltaTime) {
			Now += (long) (deltaTime * 1000);
			_state.CurrentTime = Now;
			switch (_state.GameState) {
				case PEventGameState.Bet when Now >= _state.EndTime:
					StartPlay();
					break;
				case PEventGameState.Play:
					var kf = KfAt(Now - _state.StartTime);
					if (kf >= _crash) Drop();
					else _state.Value = kf;
					foreach (var (bot, target) in _bots)
						if (bot.Win == 0 && target <= _state.Value) bot.Win = bot.Bet * target / 100;
					break;
				case PEventGameState.Win when Now >= _state.EndTime:
					NewRound();
					break;
			}
			if (Now - _lastTick < _settings.TickInterval) return;
			_lastTick = Now;
			foreach (var client in _clients.Keys.ToList())
				client.Push(new PClientResponse {Football = Football(), Event = TakeEvents(client)});
		}

		private ulong KfAt(long ms) => 100 + (ulong) (_settings.Acceleration * ms * ms / 20000.0);

		private void NewRound() {
			_state = new PFootballState {
				GameState = PEventGameState.Bet, Id = _state.Id + 1, UniqueId = Guid.NewGuid().ToString("N"), Value = 100,
				CurrentTime = Now, EndTime = Now + _settings.BetTime, TickInterval = (uint) _settings.TickInterval
			};
			_bets.Clear();
			_bots.Clear();
			for (var i = 0; i < _settings.BotCount; i++) {
				var bet = _settings.Bets[_random.Next(_settings.Bets.Length)];
				var target = _random.NextDouble() < 0.3 ? ulong.MaxValue : (ulong) _random.Next(110, 400);
				_bots.Add((new PFootballBot {Name = $"Player{_random.Next(1000, 10000)}", Token = "", Bet = bet}, target));
			}
		}

		private void StartPlay() {
			_crash = _settings.CrashKf > 0 ? _settings.CrashKf : 100 + (ulong) (-Math.Log(1 - _random.NextDouble()) * 150);
			var start = Now + _random.Next(1000, 4000);
			_state.GameState = PEventGameState.Play;
			_state.StartTime = Now;
			_state.EndTime = 0;
			_state.Freestyle = new PFootballFreestyle {StartTime = start, EndTime = start + _settings.FreestyleTime};
		}

		private void Drop() {
			_state.GameState = PEventGameState.Win;
			_state.Value = _crash;
			_state.EndTime = Now + _settings.WinTime;
			foreach (var bet in _bets.Where(b => b.Status == PFootballBetStatus.Accept)) bet.Status = PFootballBetStatus.Lose;
			_history.Insert(0, _crash);
			if (_history.Count > 20) _history.RemoveAt(20);
			if (_random.NextDouble() >= _settings.JackpotWinChance) return;
			var jackpot = _jackpots[_random.Next(_jackpots.Count)];
			var win = string.IsNullOrEmpty(jackpot.JpKey)
				? new PGameEvent {Jackpot = new PJackpotWinEvent {Jackpot = Copy(jackpot), Amount = jackpot.Amount}}
				: new PGameEvent {GlobalJackpot = new PGlobalJackpotWinEvent {Jackpot = Copy(jackpot), Amount = jackpot.Amount, ShopName = "Hall 1"}};
			jackpot.Amount = _settings.Jackpots.First(j => j.JackpotId == jackpot.JackpotId).Amount;
			Send(win);
		}

		public PClientResponse Handle(GamePilotClient client, PClientRequest request) {
			var watch = Stopwatch.StartNew();
			var res = new PClientResponse {Event = TakeEvents(client)};
			var req = request.Football;
			if (req != null) {
				var football = new PFootballGameResponse();
				if (req.Bet != null) PlaceBet(req.Bet, football);
				if (req.Take != null) Take(req.Take, football);
				res.Football = Football(football);
			}
			if (request.Balance)
				res.Balances = Enumerable.Range(0, _settings.Seats).Select(s => new PBalance {Place = s, Amount = Balance(s), Currency = _settings.Currency}).ToList();
			if (req?.Info == true) {
				res.Football.Info = new PFootballInfo {Bets = _settings.Bets.ToList(), DefaultBet = _settings.DefaultBet};
				res.Football.Jackpots = new PJackpots {Jackpots = _jackpots.Select(Copy).ToList()};
				res.Football.History = _history.ToList();
				res.Football.Bots = _bots.Select(b => Copy(b.bot)).ToList();
				res.Event.Messages.AddRange(_settings.Messages);
				res.Ping = new PPing {Time = watch.ElapsedMilliseconds};
			}
			return res;
		}

		private void PlaceBet(PFootballBet bet, PFootballGameResponse res) {
			var seat = (int) bet.Place;
			if (_state.GameState != PEventGameState.Bet || !_settings.Bets.Contains(bet.Bet) || Balance(seat) < (long) bet.Bet) {
				Fail(res, PFootballStatus.WrongState, "a bet is taken in the bet phase, within the balance");
				return;
			}
			if (_bets.Any(b => b.Place == bet.Place)) {
				Fail(res, PFootballStatus.WrongBetState, "the seat has a bet in this round");
				return;
			}
			_balances[seat] -= (long) bet.Bet;
			var accepted = new PFootballBet {Id = ++_betId, Place = bet.Place, Bet = bet.Bet, RoundId = _state.UniqueId};
			_bets.Add(accepted);
			_jackpots.ForEach(j => j.Amount += (long) bet.Bet / 100);
			res.Bet = Copy(accepted);
		}

		private void Take(PFootballBet take, PFootballGameResponse res) {
			var bet = _bets.Find(b => b.Id == take.Id && b.Place == take.Place);
			if (bet == null || bet.Status != PFootballBetStatus.Accept) Fail(res, PFootballStatus.WrongBetState, "no accepted bet to take");
			else if (_state.GameState != PEventGameState.Play) Fail(res, PFootballStatus.WrongState, "a win is taken during play");
			else {
				bet.Status = PFootballBetStatus.Win;
				bet.Kf = _state.Value;
				bet.Win = bet.Bet * bet.Kf / 100;
				_balances[(int) bet.Place] += (long) bet.Win;
				res.Bet = Copy(bet);
			}
		}

		private static void Fail(PFootballGameResponse res, PFootballStatus status, string description) {
			res.Status = status;
			res.StatusDescription = description;
		}

		// The round's state and bets as they are after the request was handled.
		private PFootballGameResponse Football(PFootballGameResponse res = null) {
			res ??= new PFootballGameResponse();
			res.State = Copy(_state);
			res.Bets = _bets.Select(Copy).ToList();
			return res;
		}

		private void Send(PGameEvent gameEvent) {
			foreach (var events in _clients.Values) events.Events.Add(gameEvent);
		}

		private PEvents TakeEvents(GamePilotClient client) {
			var events = _clients[client];
			_clients[client] = new PEvents();
			return events;
		}

		// What goes over the wire is a copy: the server's own objects never reach a client.
		private static T Copy<T>(T value) => (T) typeof(object).GetMethod("MemberwiseClone", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(value, null);
	}
}
