/*
 * Seat state after a lost round: it marks the seat as lost, logs its bet and goes to Ready when
 * SetBetState is called.
 */
using org.ElvoMex.Core.Model;
using RocketFootball.Data;

namespace RocketFootball.FsmPlayer {
	public class SLoseFootball : AStatePlayerBaseFootball {
		public SLoseFootball(int playerIndex, DynamicModel model) : base(playerIndex, model) {
			AddEnter(Enter);
		}

		public override string StateName => StateNameLose;

		public void Enter() {
			Status = EFootballPlayerStateType.Lose;
			PlayerLogInfo($"LOSE: {FootballBet}");
		}

		protected override void SetBetState() => Parent.Change(StateNameReady);
	}
}
