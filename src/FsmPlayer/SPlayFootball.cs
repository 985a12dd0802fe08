/*
 * Per-player state while a bet is in play. On entry it marks the player as playing, stores the bet
 * amount, and leaves at once if the round is already in Bet (to Ready) or Win (to Lose). It polls
 * the server bet and moves to Take, Wait or TakeWait.
 */
using org.ElvoMex.Core.Model;
using RocketFootball.Common;
using RocketFootball.Data;
using SolreTec.Common.Device;
using ZalmeNo.Internal.Proto.Stellar;
using org.ElvoMex.Core;

namespace RocketFootball.FsmPlayer {
	public class SPlayFootball : AStatePlayerBaseFootball {
		public SPlayFootball(int playerIndex, DynamicModel model) : base(playerIndex, model) {
			AddEnter(Enter);
			AddLoop(CheckBets, 0.2f);

			Bind<ECustomInputCode, bool>("OnDeviceEvent", OnDeviceEvent);
		}

		public override string StateName => "Play";

		public void Enter() {
			Status = EFootballPlayerStateType.Play;
			// Stores 0 when there is no local bet, so the field is never left empty.
			Model.Set(Field(KPlayBet), (long) (FootballBet?.Bet ?? 0));

			switch (State.GameState) {
				case PEventGameState.Bet:
					SetBetState();
					break;
				case PEventGameState.Win:
					SetLoseState();
					break;
			}
		}

		public void OnDeviceEvent(ECustomInputCode key, bool value) {
			// Reacts only to FirstButton being released (value false), so a press and any other
			// key are ignored.
			if (value || key != ECustomInputCode.FirstButton) return;

			Model.EventManager.Invoke("OnSoundManagerPlay", "btn_any");
			Parent.Change("TakeWait");
		}

		private void CheckBets() {
			if (TryFindPlayerBet(out var playerBet)) {
				// An accepted bet keeps the player in Play, and the check repeats on the next
				// 0.2-second loop.
				if (playerBet.Status == PFootballBetStatus.Accept) return;
				if (playerBet.Win > 0) {
					Stats.AddStat(BetIncorrectlyHandleStatePlay, 1);
					PlayerLogInfo( $"FOUND INCORRECTLY HANDLE BET in Play state: {playerBet}");
					Parent.Change(StateNameTake);
					return;
				}
			}
			// Reached when no bet is found, and also when a bet is found that is neither accepted
			// nor winning.
			PlayerLogError($"BET NOT FOUND in Play state, local bet: {FootballBet}");
			Parent.Change(StateNameWait);
		}

		protected override void SetLoseState() => Parent.Change(StateNameLose);

		protected override void SetBetState() => Parent.Change(StateNameReady);
	}
}
