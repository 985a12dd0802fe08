/*
 * Per-player waiting state for a player who has no active bet in the current round. Entering it
 * zeroes the play bet and marks the player empty, and the player can still change the stake index.
 * Every 0.3 s, and on each bet refresh, the state looks for a server bet that belongs to this
 * player and routes a found bet to Play, Take or Lose by its status. When the game status turns to
 * Bet, the player moves to Ready.
 */
using System;
using org.ElvoMex.Core.Games.Common;
using org.ElvoMex.Core.Model;
using RocketFootball.Data;
using SolreTec.Common.Device;
using ZalmeNo.Internal.Proto.Stellar;
using org.ElvoMex.Core;

namespace RocketFootball.FsmPlayer {
	public class SWaitFootball : AStatePlayerBaseFootball {
		private DateTime _lastClick = DateTime.Now;

		public SWaitFootball(int playerIndex, DynamicModel model) : base(playerIndex, model) {
			AddEnter(EnterThis);
			AddLoop(CheckBets, 0.3f);

			Bind<ECustomInputCode, bool>("OnDeviceEvent", OnDeviceEvent);
			Bind("OnPlayerBetRefresh",                    CheckBets);
		}

		public override string StateName => "Wait";

		protected void EnterThis() {
			Model.Set(Field(KPlayBet), 0L);
			Status = EFootballPlayerStateType.Empty;
		}

		public void OnDeviceEvent(ECustomInputCode key, bool value) {
			// The debounce runs before the release filter, so presses also count against the
			// window, but only accepted releases move _lastClick.
			if ((DateTime.Now - _lastClick).TotalMilliseconds < DetectInactiveMilliseconds) return;
			if (value) return;

			_lastClick = DateTime.Now;

			switch (key) {
				case ECustomInputCode.SecondButton:
					Model.EventManager.Invoke("OnSoundManagerPlay", "btn_any");
					Model.EventManager.Invoke(SolreTec.CommonUtils.Field(PlayerIndex, "OnBetAnim"));
					_lastClick = DateTime.Now;
					BetIndex++;

					break;
				case ECustomInputCode.ScrollMoveDown:
					Model.EventManager.Invoke("OnSoundManagerPlay", "btn_any");
					Model.EventManager.Invoke(SolreTec.CommonUtils.Field(PlayerIndex, "OnBetAnim"));
					BetIndex--;

					break;
				case ECustomInputCode.ScrollMoveUp:
					Model.EventManager.Invoke("OnSoundManagerPlay", "btn_any");
					Model.EventManager.Invoke(SolreTec.CommonUtils.Field(PlayerIndex, "OnBetAnim"));
					BetIndex++;

					break;
			}
		}

		/// <summary>
		/// Accept goes to Play, Win goes to Take and Lose goes to Lose; for any other status the
		/// bet is still stored, but the state does not change.
		/// </summary>
		public void OnPlayerBetRefresh(PFootballBet bet) {
			PlayerLogWarn($"FOUND INCORRECTLY HANDLE BET in Wait state: {bet}");
			FootballBet = bet;
			SetPlayerBet(bet);
			switch (bet.Status) {
				case PFootballBetStatus.Accept:
					Parent.Change(StateNamePlay);
					return;
				case PFootballBetStatus.Win:
					Parent.Change(StateNameTake);
					return;
				case PFootballBetStatus.Lose:
					Parent.Change(StateNameLose);
					break;
			}
		}

		/// <summary>
		/// A new betting phase returns the player to Ready.
		/// </summary>
		protected override void SetBetState() =>
			Parent.Change(StateNameReady);

		/// <summary>
		/// Called both by the 0.3 s loop and by the refresh event, so a server bet is noticed even
		/// without a refresh.
		/// </summary>
		protected void CheckBets() {
			if (TryFindPlayerBet(out var playerBet)) {
				OnPlayerBetRefresh(playerBet);
			}
		}
	}
}
