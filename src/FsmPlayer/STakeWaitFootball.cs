/*
 * Per-player state that cashes out the player's current bet. On enter it sends a take request
 * carrying the bet's place and id. If the request cannot be sent, it is tried again every 0.2 s
 * through a path driven by a 0.1 s loop, and transient request errors are retried up to 10 times,
 * 250 ms apart. A successful response turns the returned bet into a bot and moves to Take, while a
 * null bet or an error routes the player by game state. A 0.5 s loop also looks in the live bet
 * list for a win that arrived without a response, and exit or a disconnect disposes the pending
 * request.
 */
using System;
using System.Linq;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Games.Common;
using org.ElvoMex.Core.Model;
using org.ElvoMex.Core.Path;
using org.ElvoMex.Tools.Internal;
using RocketFootball.Common;
using RocketFootball.Data;
using SolreTec;
using SolreTec.Common;
using ZalmeNo.Internal.Proto.Stellar;
using UniRx;

namespace RocketFootball.FsmPlayer {
	public class STakeWaitFootball : AStatePlayerBaseFootball {
		/// <summary>
		/// Subscription of the pending take request; disposing it stops its response from being
		/// handled.
		/// </summary>
		private IDisposable _requestTake;
		/// <summary>
		/// Retry schedule, set only when sending the request throws, and set to null on a
		/// wrong-bet-state error.
		/// </summary>
		private CPath       _path;

		public STakeWaitFootball(int playerIndex, DynamicModel model) : base(playerIndex, model) {
			AddEnter(Enter);
			AddExit(Exit);
			AddLoop(UpdateState, 0.1f);
			AddLoop(CheckFootballBet, 0.5f);

			Bind("OnDisconnect", OnDisconnect);
		}

		public override string StateName => "TakeWait";

		public void Enter() {
			// Without a local bet there is nothing to take, so the player is sent back to Play.
			if (FootballBet == null) {
				Log.Error( "Local bet is NULL!");
				Parent.Change(StateNamePlay);
				return;
			}

			TakeBet();
		}

		private void Exit() => _requestTake?.Dispose();

		private void CheckFootballBet() {
			// The bet must match both this player's seat and the local bet id.
			var playerBet = CurrentFootballBets.FirstOrDefault(b => b.Place == (ulong) PlayerIndex && FootballBet.Id == b.Id);
			if (playerBet != null) {
				// During the Bet phase the match is ignored. In any other phase a positive win
				// means the server has already settled the take, so the pending request is dropped
				// and the bet is applied directly.
				switch (State.GameState) {
					case PEventGameState.Bet:
						break;
					default:
						if (playerBet.Win > 0) {
							PlayerLogWarn( $"FOUND INCORRECTLY HANDLE BET in TakeWait state: {playerBet}");
							Stats.AddStat(BetIncorrectlyHandleStateTakeWait, 1);
							OnDisconnect();
							ApplyPlayerBet(playerBet);
						}

						break;
				}
			}
		}

		public void OnDisconnect() => _requestTake?.Dispose();

		public void UpdateState() => _path?.DoUpdate(0.1f);

		private void TakeBet() {
			// A synchronous failure such as a lost connection is retried every 0.2 s, with no
			// limit on the number of attempts.
			try {
				TakeBetRequest();
			} catch (Exception e) {
				PlayerLogError(e + "");
				_path = CPath.Create().Wait(0.2f).Action(TakeBet);
			}
		}

		private void TakeBetRequest() {
			if (!GameClient.Connected) {
				Stats.AddStat(TakeBetGameClientNotConnected, 1);
				throw new Exception("TakeBet Error: [GamePilotClient is not connected]");
			}

			PlayerLogInfo( $"TAKING BET: {FootballBet}", "yellow");
			Stats.AddStat(TakeBetTryCount, 1);

			// The balance is captured before the request so that CheckBalance can compare it with
			// the balances in the response.
			var balanceBefore = BalanceReal;

			_requestTake = Client.Request(new PFootballGameRequest {
				Take = new PFootballBet {
					Place = FootballBet.Place,
					Id    = FootballBet.Id
				},
				Info = true
			}, GetBalanceRequest()).OnErrorRetry<PClientResponse, Exception>((error) => {
				// Status and disconnect errors are rethrown so they go straight to the error
				// handler; other errors are logged and retried.
				if (error is GameTcpException<PFootballStatus> ||
				    error is DisconnectException) throw error;

				PlayerLogWarn($"TAKE BET RETRY: {error}");
			}, 10, TimeSpan.FromMilliseconds(250)).ObserveOnMainThread().Subscribe((res) => {
				// A null bet counts as a win of 0 in the balance check.
				CheckBalance((long) (res.Football.Bet?.Win ?? 0), balanceBefore, res.Balances, "TakeBet", res.IsExpired);
				FootballBet = res.Football.Bet;
				if (res.Football.Bet != null) {
					Stats.AddStat(TakeBetSuccess, 1);
					Stats.AddStat(TakeBetWin,     (long) res.Football.Bet.Win);
					PlayerLogInfo("TAKE BET SUCCESS", "green");
					ApplyPlayerBet(res.Football.Bet);
				} else {
					Stats.AddStat(TakeBetResponseBetNULL, 1);
					if (res.Balances.Count > 0 && !res.IsExpired)
						Model.EventManager.Invoke(GlobalModelFields.KOnUpdateBalance, res.Balances);
					Parent.Change(ReturnStateAfterTake());
				}
			}, (err) => {
				PlayerLogError($"TAKE BET ERROR: {err}", "red");

				// WrongState sends the player to Lose. WrongBetState clears the retry path, drops
				// the request and uses the after-take route. Any other error falls through to
				// ReturnState.
				if (err is GameTcpException<PFootballStatus> e) {
					Stats.AddStat($"TakeBetError{e.Status}", 1);
					switch (e.Status) {
						case PFootballStatus.WrongState:
							Parent.Change(StateNameLose);
							return;
						case PFootballStatus.WrongBetState:
							_path = null;
							OnDisconnect();
							Parent.Change(ReturnStateAfterTake());
							return;
					}
				}

				Parent.Change(ReturnState());
			});
		}

		/// <summary>
		/// Adopts the bet, registers it as a bot, announces the drop with the bet's seat and moves
		/// to Take; subclasses can override this.
		/// </summary>
		protected virtual void ApplyPlayerBet(PFootballBet bet) {
			FootballBet = bet;
			var bot = FootballUtils.CreateBot(bet, PlayerIndex);
			RocketUtils.InsertBot(bot);
			Model.EventManager.Invoke(SnPlayerCount.KOnManDropPlayer, bet.Win, bot.Name, "", (int) bet.Place);
			Parent.Change(StateNameTake);
		}

		/// <summary>
		/// Maps the game state to a fallback: Bet goes to Ready, Play goes to Play, and anything
		/// else goes to Lose.
		/// </summary>
		protected override string ReturnState() {
			switch (State.GameState) {
				case PEventGameState.Bet:  return StateNameReady;
				case PEventGameState.Play: return StateNamePlay;
				default:                   return StateNameLose;
			}
		}

		/// <summary>
		/// After a take the player waits out a Play round, and in any other state returns to Ready.
		/// </summary>
		protected string ReturnStateAfterTake() {
			switch (State.GameState) {
				case PEventGameState.Play: return StateNameWait;
				default:                   return StateNameReady;
			}
		}
	}
}
