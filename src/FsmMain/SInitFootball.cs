/*
 * Start state of the main machine. Its loop waits for a server state with a nonzero game state,
 * then sends one info-and-balance request. After the reply it stores the bet list, applies
 * balances, builds one player machine per seat and moves to Ready, Play or Lose. A failed request
 * clears the sent flag, so the next loop pass asks again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using org.ElvoMex.Core;
using org.ElvoMex.Core.FiniteStateMachine;
using org.ElvoMex.Core.Games.Common;
using org.ElvoMex.Core.Model;
using RocketFootball.FsmPlayer;
using SolreTec.Common;
using ZalmeNo.Internal.Proto.Stellar;

namespace RocketFootball.FsmMain {
	public class SInitFootball : AFootballMainState {
		private bool _infoRequested;
		private bool _infoReceived;

		public SInitFootball(DynamicModel model) : base(model) {
			// Both flags are cleared on entry, so re-entering this state requests the info again.
			AddEnter(() => _infoRequested = _infoReceived = false);
			AddLoop(CheckState, 0.1f);
		}

		public override string StateName => "Init";

		private void CheckState() {
			if (State == null || State.GameState == 0) return;

			if (!_infoRequested) {
				_infoRequested = true;
				RequestInfo();
			}

			if (!_infoReceived) return;

			LogState("init");
			// Bet goes to Ready and Play goes to Play; every other game state, Win included, goes
			// to Lose.
			switch (State.GameState) {
				case PEventGameState.Bet:
					Parent.Change(StateNameReady);
					break;
				case PEventGameState.Play:
					Parent.Change(StateNamePlay);
					break;
				default:
					Parent.Change(StateNameLose);
					break;
			}
		}

		private void RequestInfo() {
			Client.Request(new PFootballGameRequest {Info = true}, new PClientRequest {Balance = true}).Subscribe(res => {
				Model.Set(KBetArray, res.Football.Info.Bets.Select(i => (int) i).ToArray());
				BotsFakeLocal = new List<RoundBetInfo>();
				CreatePlayers(res.Balances);
				_infoReceived = true;
			}, e => {
				Log.Error($"[INIT] info request failed: {e.Message}");
				_infoRequested = false;
			});
		}

		private void CreatePlayers(List<PBalance> balances) {
			// The handler is bound before the current balances are applied, so later balance
			// updates reach the seats too.
			Model.EventManager.Bind<List<PBalance>>(GlobalModelFields.KOnUpdateBalance, b => AStatePlayerBaseFootball.ApplyBalances(Model, b));
			AStatePlayerBaseFootball.ApplyBalances(Model, balances);
			Players = Enumerable.Range(0, Model.GetInt(Binder.KMaxPlayerCount)).Select(CreatePlayer).ToList();
		}

		private FSM CreatePlayer(int playerIndex) {
			var fsm = new FSM($"P{playerIndex}");
			fsm.Add(new SPReadyFootball(playerIndex, Model), "");
			fsm.Add(new SBetWaitFootball(playerIndex, Model), "");
			fsm.Add(new SPlayFootball(playerIndex, Model), "");
			fsm.Add(new STakeWaitFootball(playerIndex, Model), "");
			fsm.Add(new STakeWinFootball(playerIndex, Model), "");
			fsm.Add(new SWaitFootball(playerIndex, Model), "");
			fsm.Add(new SLoseFootball(playerIndex, Model), "");
			// A seat joins at Ready while bets are open, and at Wait otherwise.
			fsm.Start(State.GameState == PEventGameState.Bet ? AStatePlayerBaseFootball.StateNameReady : AStatePlayerBaseFootball.StateNameWait);
			return fsm;
		}
	}
}
