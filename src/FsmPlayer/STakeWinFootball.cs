/*
 * Per-player state shown after a win: it marks the player's status as Win and, if the round is
 * already back in the Bet phase, moves straight to Ready.
 */
using org.ElvoMex.Core.Model;
using RocketFootball.Data;
using ZalmeNo.Internal.Proto.Stellar;

namespace RocketFootball.FsmPlayer {
	public class STakeWinFootball : AStatePlayerBaseFootball {
		public STakeWinFootball(int playerIndex, DynamicModel model) : base(playerIndex, model) {
			AddEnter(Enter);
		}

		public override string StateName => StateNameTake;

		public void Enter() {
			Status = EFootballPlayerStateType.Win;

			if (State.GameState == PEventGameState.Bet) SetBetState();
		}

		protected override void SetBetState() => Parent.Change(StateNameReady);
	}
}
