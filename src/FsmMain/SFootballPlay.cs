/*
 * Main machine state for an active round. On enter it plays the start sounds, signals the flight
 * start and requests current bet info from the server. It also shuffles the local fake bots and
 * schedules them to cash out one at a time at random intervals. A 0.1 s loop drives that schedule
 * only while this is the current state, and a state-changed event that finds the game in Win or
 * Bet moves the machine to the lose state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using org.ElvoMex.Core.Games.Common;
using org.ElvoMex.Core.Model;
using org.ElvoMex.Core.Path;
using RocketFootball.Common;
using RocketFootball.Data;
using RocketFootball.InternalFootball;
using ZalmeNo.Internal.Proto.Stellar;
using UniRx;
using UnityEngine;

namespace RocketFootball.FsmMain {
	public class SFootballPlay : AFootballMainState {
		private CPath                  _path;
		private Queue<RoundBetInfo>    _fakeBots;

		public SFootballPlay(DynamicModel model) : base(model) {
			AddEnter(SendEvent);
			AddEnter(RefreshBet);

			AddOne(OnStateChanged);
			AddLoop(UpdatePath, 0.1f);
			Bind(SFFootball.KOnStateChanged, OnStateChanged);
		}

		public override string StateName => StateNamePlay;

		public void SendEvent() {
			Model.EventManager.Invoke("OnSoundManagerPlay", "game_start_whistle");
			Model.EventManager.Invoke("OnSoundManagerLoop", "bg");
			Model.EventManager.Invoke(SFFootball.KOnStartFlying);
			StartTakeFakeBots();

			LogState("play");
		}

		private void StartTakeFakeBots() {
			// Ordering by a random key shuffles the bots, and the queue ensures each one is taken
			// at most once per round.
			_fakeBots = new Queue<RoundBetInfo>(BotsFakeLocal.OrderBy(_ => UnityEngine.Random.value));
			// The first take happens 2.5 to 4 s after entry, and TakeBotBet then chains further
			// waits onto this same path.
			_path = CPath.Create().Wait(UnityEngine.Random.Range(2.5f, 4f)).Action(TakeBotBet);
		}

		public void RefreshBet() {
			// Bet info is only requested while the server state is Play.
			if (State.GameState != PEventGameState.Play) return;

			Client.Request(new PFootballGameRequest {Info = true}, default).ObserveOnMainThread()
				.Subscribe((res) => {
					// The server's bets are stored as an int array; when Info is null the previous
					// array is kept, but players are still told to refresh.
					if (res.Football.Info != null) Model.Set(KBetArray, res.Football.Info.Bets.Select(i => (int) i).ToArray());
					InvokeAllPlayers(SFFootball.KOnPlayerBetRefresh);
				});
		}

		public void UpdatePath() {
			// The path advances only while this is the machine's current state, and by 0.1 s, the
			// same as the loop interval.
			if (Parent.CurrentStateName == StateName) _path?.DoUpdate(0.1f);
		}

		public void OnStateChanged() {
			switch (State.GameState) {
				case PEventGameState.Win:
				case PEventGameState.Bet:
					Parent.Change(StateNameLose);
					break;
			}
		}

		protected void TakeBotBet() {
			// Returning without scheduling ends the chain, so an empty queue or a state other than
			// Play stops all further bot takes.
			if (_fakeBots.Count == 0 || State.GameState != PEventGameState.Play) return;

			TakeBot(1);

			// The next bot cashes out 0.8 to 1.5 s later.
			_path.Wait(UnityEngine.Random.Range(0.8f, 1.5f)).Action(TakeBotBet);
		}

		private void TakeBot(int count) {
			for (int i = 0; i < count; i++) {
				if (_fakeBots.Count == 0) return;
				var bot = _fakeBots.Dequeue();
				// The bot's win is its bet scaled by the current value as a percentage, for
				// example a value of 250 with a bet of 40 gives 100.
				bot.Win = State.Value * bot.Bet / 100;
				bot.TimeWin = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

				Model.Refresh(KBotsFakeLocal);
				Model.EventManager.Invoke(SnPlayerCount.KOnManDropEvent, bot.Win, "", bot.Name);
			}
		}
	}
}
