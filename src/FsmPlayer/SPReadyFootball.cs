/*
 * Per-player idle state in which the player adjusts the stake and presses the first button to bet.
 * Entering it resets the round's play bet and status, removes the player's bot if a bet is left
 * over, and may replay a key stored in the player's transparent-key field. Input is acted on only
 * when a key is released. A bet refresh that finds a server bet for this player jumps straight to
 * Play, and the lose and play status hooks send the player to Wait.
 */
using System;
using org.ElvoMex.Core.Games.Common;
using org.ElvoMex.Core.Model;
using RocketFootball.Common;
using RocketFootball.Data;
using SolreTec.Common.Device;
using ZalmeNo.Internal.Proto.Stellar;
using org.ElvoMex.Core;

namespace RocketFootball.FsmPlayer {
	public class SPReadyFootball : AStatePlayerBaseFootball {
		/// <summary>
		/// Set by a first-button press and cleared again when the bet goes through, so it stays
		/// true only after a press that failed the balance check; Enter then replays the stored key
		/// once and clears the flag.
		/// </summary>
		private bool     _needCheckTransparentKey;
		private DateTime _lastClick = DateTime.Now;

		public SPReadyFootball(int playerIndex, DynamicModel model) : base(playerIndex, model) {
			AddEnter(Enter);

			Bind("OnPlayerBetRefresh", OnPlayerBetRefresh);
			Bind<ECustomInputCode, bool>("OnDeviceEvent", OnDeviceEvent);
		}

		public override string StateName => "Ready";

		public void Enter() {
			BalanceOffset = 0;

			Model.Set(Field(KPlayBet), 0L);

			Status = EFootballPlayerStateType.Ready;

			// A bet kept from the previous round has its bot removed before the bet is cleared.
			if (FootballBet != null) RocketUtils.RemoveBot(PlayerIndex);
			FootballBet = null;

			CheckBetDegradation();

			var key = Model.Get(Field(KTransparentKey), ECustomInputCode.None);
			// The stored key is replayed as a release so that OnDeviceEvent accepts it, and the
			// field is reset right after so the key is replayed at most once.
			if (key != ECustomInputCode.None && _needCheckTransparentKey) OnDeviceEvent(key, false);
			Model.Set(Field(KTransparentKey), ECustomInputCode.None);

			_needCheckTransparentKey = false;
		}

		public void OnPlayerBetRefresh() {
			// The server already holds a bet for this player although the player is still in
			// Ready, so the bet is adopted and the player moves to Play.
			if (TryFindPlayerBet(out var bet)) {
				Stats.AddStat(BetIncorrectlyHandleStateReady, 1);
				PlayerLogWarn( $"FOUND INCORRECTLY HANDLE BET in READY state: {bet}");

				FootballBet = bet;
				_needCheckTransparentKey = false;
				Parent.Change(StateNamePlay);
			}
		}

		public void OnDeviceEvent(ECustomInputCode key, bool value) {
			if (value) return;

			LastInputTime = DateTime.Now;

			// Keys other than the first button are debounced: a press within
			// DetectInactiveMilliseconds of the last accepted one is dropped. The first button is
			// never debounced and does not move _lastClick.
			if (key != ECustomInputCode.FirstButton) {
				if ((DateTime.Now - _lastClick).TotalMilliseconds < DetectInactiveMilliseconds) return;

				_lastClick = DateTime.Now;
			}

			switch (key) {
				case ECustomInputCode.FirstButton:
					Model.EventManager.Invoke("OnSoundManagerPlay", "btn_any");
					_needCheckTransparentKey = true;
					// With too little balance the stake is degraded and the flag stays set; with
					// enough balance the player moves to BetWait.
					if (!CheckAvailableBalance(Bet))
						CheckBetDegradation();
					else {
						_needCheckTransparentKey = false;
						Parent.Change(StateNameBetWait);
					}

					break;
				case ECustomInputCode.SecondButton:
					Model.EventManager.Invoke("OnSoundManagerPlay", "btn_any");
					Model.EventManager.Invoke(SolreTec.CommonUtils.Field(PlayerIndex, "OnBetAnim"));
					// The second button and scrolling up raise the bet index, and scrolling down
					// lowers it; each also plays the button sound and the player's bet animation.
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
		/// Both status hooks clear the replay flag and move the player to Wait.
		/// </summary>
		protected override void SetLoseState() {
			_needCheckTransparentKey = false;
			Parent.Change(StateNameWait);
		}

		protected override void SetPlayState() {
			_needCheckTransparentKey = false;
			Parent.Change(StateNameWait);
		}
	}
}
