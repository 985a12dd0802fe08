/*
 * Main-machine state for the betting phase. Entering it fills BotsFakeLocal with random guest
 * bets. The state-change event moves to Play when the server's game state is Play, or to Lose when
 * it is Win; any other state stays here.
 */
using System.Collections.Generic;
using System.Linq;
using org.ElvoMex.Core.Games.Common;
using org.ElvoMex.Core.Model;
using ZalmeNo.Internal.Proto.Stellar;

namespace RocketFootball.FsmMain {
	public class SFootballReady : AFootballMainState {
		private const int FAKE_BOTS_MIN = 3;
		private const int FAKE_BOTS_MAX = 8;

		public SFootballReady(DynamicModel model) : base(model) {
			AddEnter(Enter);
			AddOne(OnStateChanged);

			Bind(SFFootball.KOnStateChanged, OnStateChanged);
		}

		public override string StateName => StateNameReady;

		public void Enter() {
			BotsFakeLocal = CreateFakeBots();
			LogState("ready");
		}

		public void OnStateChanged() {
			switch (State.GameState) {
				case PEventGameState.Play:
					Parent.Change(StateNamePlay);
					break;
				case PEventGameState.Win:
					Parent.Change(StateNameLose);
					break;
			}
		}

		private List<RoundBetInfo> CreateFakeBots() {
			var bets = Model.Get(KBetArray, new int[0]);
			if (bets.Length == 0) return new List<RoundBetInfo>();

			// Range's integer maximum is exclusive, hence the +1, giving 3 to 8 guests. Each guest
			// bets a random entry of KBetArray, for example 100 or 500 from {100, 500}.
			return Enumerable.Range(0, UnityEngine.Random.Range(FAKE_BOTS_MIN, FAKE_BOTS_MAX + 1)).Select(_ => new RoundBetInfo {
				Name = $"Guest{UnityEngine.Random.Range(100, 1000)}",
				Bet  = (ulong) bets[UnityEngine.Random.Range(0, bets.Length)]
			}).ToList();
		}
	}
}
