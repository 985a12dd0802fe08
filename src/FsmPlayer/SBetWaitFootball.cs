/*
 * Seat state that places the bet. Entering it shows the bet as already taken from the balance and
 * sends it to the server. On a reply it checks the new balance, records the bet in the round's
 * list and waits to play. On an error it shows an error text and leaves through ReturnState.
 */
using System;
using org.ElvoMex.Core.Model;
using org.ElvoMex.Tools.Internal;
using RocketFootball.Common;
using RocketFootball.Data;
using ZalmeNo.Internal.Proto.Stellar;
using UniRx;

namespace RocketFootball.FsmPlayer {
	public class SBetWaitFootball : AStatePlayerBaseFootball {
		public SBetWaitFootball(int playerIndex, DynamicModel model) : base(playerIndex, model) {
			AddEnter(Enter);
		}

		public override string StateName => StateNameBetWait;

		public void Enter() {
			var bet           = Bet;
			var balanceBefore = BalanceReal;
			// The offset holds the pending bet until the reply and is cleared on both success and
			// error, so it is never left set.
			BalanceOffset = bet;
			PlayerLogInfo($"PLACING BET: {bet}", "yellow");

			Client.Request(new PFootballGameRequest {
				Bet = new PFootballBet {
					Place = (ulong) PlayerIndex,
					Bet   = (ulong) bet
				}
			}, GetBalanceRequest()).ObserveOnMainThread().Subscribe(res => {
				BalanceOffset = 0;
				// The expected change is measured from the balance before the request: with 1000
				// before and a bet of 100, the check expects 900.
				CheckBalance(-bet, balanceBefore, res.Balances, "Bet", res.IsExpired);
				FootballBet = res.Football.Bet;
				RocketUtils.InsertBot(FootballUtils.CreateBot(res.Football.Bet, PlayerIndex));
				Model.Set(Field("ErrorVisible"), false);
				Status = EFootballPlayerStateType.WaitPlay;
			}, err => {
				BalanceOffset = 0;
				PlayerLogError($"BET ERROR: {err.Message}");
				// When the server sent a status, the text key carries it, as in "app.error.bet."
				// followed by the status; otherwise the key is plain "app.error.bet".
				Model.Set(Field("Error"), err is GameTcpException<PFootballStatus> e ? $"app.error.bet.{e.Status}" : "app.error.bet");
				Model.Set(Field("ErrorVisible"), true);
				Parent.Change(ReturnState());
			});
		}

		protected override void SetPlayState() => Parent.Change(StateNamePlay);

		protected override void SetLoseState() => Parent.Change(StateNameLose);
	}
}
