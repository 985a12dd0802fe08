/*
 * Base for the main game states, giving typed views over a shared DynamicModel by key: the current
 * server game state, two bot bet lists and the football game client requester. Subclasses use
 * State and Client for decisions and requests, and LogState for a one-line trace of the current
 * state.
 */
using System.Collections.Generic;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Games.Common;
using org.ElvoMex.Core.Model;
using org.ElvoMex.Core.Path;
using RocketFootball.InternalFootball;
using SolreTec.Common.GameComponents;
using ZalmeNo.Internal.Proto.Stellar;
using SolreTec.Common.Internal.Client;
using UniRx;

namespace RocketFootball.FsmMain {
	public class AFootballMainState : AMainState {
		private DynamicModel _model;
		protected override DynamicModel Model => _model;

		public AFootballMainState(DynamicModel model) {
			_model = model;
		}

		/// <summary>
		/// Yields null when no state has been stored under KState yet.
		/// </summary>
		protected PFootballState State => Model.Get(KState, (PFootballState) null);

		public List<RoundBetInfo> BotsFakeLocal {
			get => Model.Get(KBotsFakeLocal, (List<RoundBetInfo>) null);
			set => Model.Set(KBotsFakeLocal, value);
		}

		public List<RoundBetInfo> Bots {
			get => Model.Get(KBots, (List<RoundBetInfo>) null);
			set => Model.Set(KBots, value);
		}

		protected IGameClientRequester<PFootballGameRequest> Client =>
			Model.Get("FootballGameClient", (IGameClientRequester<PFootballGameRequest>) null);

		protected void LogState(string msg) {
			// Every field in the message comes from State, so logging is skipped until a state
			// exists.
			if (State == null) return;
			Log.Info($"[GAME STATE][status={State.GameState}][id={State.Id}][uniqId={State.UniqueId}][kf={State.Value}][msg={msg}]");
		}
	}
}
