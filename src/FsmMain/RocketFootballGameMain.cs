/*
 * Builds the shared game model and state machine, starts the machine in its "Init" state once a
 * game client is attached, and advances it every frame. Init must run before StartFsm, since
 * StartFsm reads the Settings.Model and Settings.Fsm that Init creates. State updates and status
 * hooks inherited from the base class are forwarded into the machine as events that the registered
 * states bind to. The cursor is hidden on start and shown again on destroy, except in test mode.
 */
using System.Collections.Generic;
using org.ElvoMex.Core;
using org.ElvoMex.Core.FiniteStateMachine;
using org.ElvoMex.Core.Model;
using RocketFootball.InternalFootball;
using RocketFootball.UI.State;
using SolreTec;
using SolreTec.Common;
using SolreTec.Common.GameComponents;
using ZalmeNo.Internal.Proto.Stellar;
using UnityEngine;

namespace RocketFootball.FsmMain {
	public class RocketFootballGameMain : AFootballStateBehaviour {
		public RocketFootballGameMain() {
			AddAwake(Init);
			AddStart(StartFsm);
			AddDestroy(ReturnCursor);
			AddUpdate(UpdateFsm);
		}

		private void Init() {
			var def = new Dictionary<string, object> {
				{KState, new PFootballState()}
			};
			// Seeds the model with a maximum of 8 players next to the initial empty football
			// state.
			def.Add(KMaxPlayerCount, 8);

			Settings.Model = new GameModel(def);

			Settings.Fsm = new FSM();

			CreateFsm(Settings.Fsm);
		}

		/// <summary>
		/// Subclasses can override this to register a different set of game states; the shared
		/// service states are added after the game's own.
		/// </summary>
		protected virtual void CreateFsm(FSM fsm) {
			fsm.Add(new SInitFootball(Settings.Model), "");
			fsm.Add(new SFootballReady(Settings.Model), "");
			fsm.Add(new SFootballPlay(Settings.Model), "");
			fsm.Add(new SFootballLose(Settings.Model), "");

			SolreTec.CommonUtils.AddServiceStates(Settings.Fsm);
		}

		private void StartFsm() {
			SetGameClient();
			// SetGameClient runs first so both client entries are already in the model when the
			// first state enters.
			Settings.Fsm.Start("Init");
			Cursor.visible = false;
		}

		private void SetGameClient() {
			// The football client wraps the global main client and becomes its handler, so
			// responses from the main client reach the football logic.
			var client = new FootballGameClient(Settings.Model, GlobalModelFields.MainGameClient);
			GlobalModelFields.MainGameClient.ClientHandler = client;
			Settings.Model.Set("FootballGameClient", client);
			Settings.Model.Set("GameClient", GlobalModelFields.MainGameClient);
		}

		public void ReturnCursor() {
			// In test mode the cursor stays hidden after destroy.
			if (!Cfg.TestMode) {
				Cursor.visible = true;
			}
		}

		/// <summary>
		/// The null-conditional skips ticks while Settings.Fsm has not been created yet.
		/// </summary>
		private void UpdateFsm() => Settings.Fsm?.DoUpdate(Time.deltaTime);

		/// <summary>
		/// The base class applies the state first, then the tick event hands the same state object
		/// to the machine's listeners.
		/// </summary>
		protected override void ApplyState(PFootballState state) {
			base.ApplyState(state);
			Settings.Fsm.Invoke(SFFootball.KOnStateTick, state);
		}

		/// <summary>
		/// All three status hooks raise the same parameterless event, so each listening state reads
		/// State.GameState itself to decide where to go.
		/// </summary>
		protected override void SetBetStatus() => Settings.Fsm.Invoke(SFFootball.KOnStateChanged);

		protected override void SetPlayStatus() => Settings.Fsm.Invoke(SFFootball.KOnStateChanged);

		protected override void SetLoseStatus() => Settings.Fsm.Invoke(SFFootball.KOnStateChanged);
	}
}
