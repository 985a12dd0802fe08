/*
 * Main-machine state for a lost round. On entry it raises events to stop flight, play the end
 * whistle and start the character's lose animation, then logs. On exit it plays the end background
 * cue and stops the background sound.
 */
using org.ElvoMex.Core.Games.Common;
using org.ElvoMex.Core.Model;
using RocketFootball.Common;
using RocketFootball.Data;
using RocketFootball.InternalFootball;
using ZalmeNo.Internal.Proto.Stellar;

namespace RocketFootball.FsmMain {
	public class SFootballLose : AFootballMainState {
		public SFootballLose(DynamicModel model) : base(model) {
			AddEnter(SendEvent);
			AddOne(OnStateChanged);

			Bind(SFFootball.KOnStateChanged, OnStateChanged);
			AddExit(StopBgSound);
		}

		public override string StateName => StateNameLose;

		public void SendEvent() {
			Model.EventManager.Invoke(SFFootball.KOnStopFlying);
			Model.EventManager.Invoke("OnSoundManagerPlay", "game_end_whistle");
			Model.EventManager.Invoke(SFFootball.KOnFootballCharLoseAnim);

			LogState("lose");
		}

		private void StopBgSound() {
			Model.EventManager.Invoke("OnSoundManagerPlay", "bg_end");
			Model.EventManager.Invoke("OnSoundManagerStop", "bg");
		}

		public void OnStateChanged() {
			switch (State.GameState) {
				case PEventGameState.Bet:
					// Once a new Bet phase starts, go to the reload state if one is named,
					// otherwise to Ready.
					Parent.Change(SolreTec.CommonUtils.GetReloadStateName() ?? StateNameReady);
					break;
			}
		}
	}
}
