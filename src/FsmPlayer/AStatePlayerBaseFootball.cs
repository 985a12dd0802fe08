/*
 * Common base for one seat's states in the player state machine. It keeps the seat's bet, balance,
 * status and error in the shared DynamicModel, under keys that Field builds from PlayerIndex, and
 * reads them back from there. The round state is read from the model under AMainState.KState. The
 * constructor binds KOnStateChanged so that each change of the round's phase calls SetBetState,
 * SetPlayState or SetLoseState, which subclasses override. The shown balance is BalanceReal minus
 * BalanceOffset, recomputed whenever the offset is set or balances are applied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using org.ElvoMex.Core;
using org.ElvoMex.Core.FiniteStateMachine;
using org.ElvoMex.Core.Model;
using RocketFootball.Data;
using RocketFootball.FsmMain;
using SolreTec;
using SolreTec.Common.GameComponents;
using SolreTec.Common.Internal.Client;
using ZalmeNo.Internal.Proto.Stellar;

namespace RocketFootball.FsmPlayer {
	public abstract class AStatePlayerBaseFootball : AState {
		public const string StateNameReady   = "Ready";
		public const string StateNameBetWait = "BetWait";
		public const string StateNamePlay    = "Play";
		public const string StateNameTake    = "Take";
		public const string StateNameWait    = "Wait";
		public const string StateNameLose    = "Lose";

		public const string KPlayBet         = "PlayBet";
		public const string KTransparentKey  = "TransparentKey";

		public const string BetIncorrectlyHandleStateReady    = "BetIncorrectlyHandleStateReady";
		public const string BetIncorrectlyHandleStatePlay     = "BetIncorrectlyHandleStatePlay";
		public const string BetIncorrectlyHandleStateTakeWait = "BetIncorrectlyHandleStateTakeWait";
		public const string TakeBetGameClientNotConnected     = "TakeBetGameClientNotConnected";
		public const string TakeBetTryCount                   = "TakeBetTryCount";
		public const string TakeBetSuccess                    = "TakeBetSuccess";
		public const string TakeBetWin                        = "TakeBetWin";
		public const string TakeBetResponseBetNULL            = "TakeBetResponseBetNULL";

		public const int DetectInactiveMilliseconds = 200;

		protected AStatePlayerBaseFootball(int playerIndex, DynamicModel model) {
			PlayerIndex = playerIndex;
			Model       = model;

			Bind(SFFootball.KOnStateChanged, OnGameStateChanged);
		}

		public int PlayerIndex { get; }
		protected DynamicModel Model { get; }
		protected DateTime LastInputTime { get; set; }

		/// <summary>
		/// The default passed is null, so this is null until a round state is stored, and readers
		/// here use ?. on it.
		/// </summary>
		protected PFootballState State => Model.Get(AMainState.KState, (PFootballState) null);

		protected EFootballPlayerStateType Status {
			set => Model.Set(Field("Status"), value);
		}

		protected PFootballBet FootballBet {
			get => Model.Get<PFootballBet>(Field("FootballBet"));
			set => Model.Set(Field("FootballBet"), value);
		}

		protected long BalanceReal => Model.GetLong(Field("BalanceReal"));

		/// <summary>
		/// Setting the offset refreshes the shown Balance at once: for example, a real balance of
		/// 1000 with an offset of 300 shows 700.
		/// </summary>
		protected long BalanceOffset {
			set {
				Model.Set(Field("BalanceOffset"), value);
				ShowBalance(Model, PlayerIndex);
			}
		}

		/// <summary>
		/// With no bet array in the model this is empty, and Bet then gives 0.
		/// </summary>
		private int[] Bets => Model.Get(AMainState.KBetArray, new int[0]);

		/// <summary>
		/// The stored index is clamped only here: with bets {10, 20, 50}, an index of 5 gives 50
		/// and an index of -1 gives 10.
		/// </summary>
		protected long Bet => Bets.Length == 0 ? 0 : Bets[Math.Clamp(BetIndex, 0, Bets.Length - 1)];

		protected int BetIndex {
			// With no stored index, the position of BetDefault in Bets is used; IndexOf gives -1
			// when it is absent, and Math.Max turns that into 0.
			get => Model.GetInt(Field("BetIndex"), Math.Max(0, Array.IndexOf(Bets, Model.GetInt("BetDefault"))));
			set {
				var bets = Bets;
				if (bets.Length == 0) return;
				var index = Math.Clamp(value, 0, bets.Length - 1);
				// Both the index and the amount are stored, so the seat's Bet field always holds
				// the amount the index points at.
				Model.Set(Field("BetIndex"), index);
				Model.Set(Field("Bet"), bets[index]);
			}
		}

		protected IGameClientMainRequester GameClient => Model.Get<IGameClientMainRequester>("GameClient");

		protected IGameClientRequester<PFootballGameRequest> Client =>
			Model.Get<IGameClientRequester<PFootballGameRequest>>("FootballGameClient");

		protected IEnumerable<PFootballBet> CurrentFootballBets => Model.Get("FootballPlayerBets", new List<PFootballBet>());

		protected string Field(string key) => CommonUtils.Field(PlayerIndex, key);

		protected bool TryFindPlayerBet(out PFootballBet bet) {
			// A bet counts only when its Place is this seat and its RoundId is the current round's
			// UniqueId.
			bet = CurrentFootballBets.FirstOrDefault(b => b.Place == (ulong) PlayerIndex && b.RoundId == State?.UniqueId);
			return bet != null;
		}

		protected void SetPlayerBet(PFootballBet bet) => Model.Set(Field(KPlayBet), (long) bet.Bet);

		/// <summary>
		/// Zero and negative bets fail; a bet equal to the real balance passes.
		/// </summary>
		protected bool CheckAvailableBalance(long bet) => bet > 0 && bet <= BalanceReal;

		// The bet is lowered to the largest one the balance covers; when none does, the seat shows its error.
		protected void CheckBetDegradation() {
			var bets = Bets;
			if (bets.Length == 0) return;
			var index = Math.Clamp(BetIndex, 0, bets.Length - 1);
			while (index > 0 && bets[index] > BalanceReal) index--;
			// Goes through the BetIndex setter, so the seat's Bet field follows the lowered index.
			BetIndex = index;
			if (bets[index] <= BalanceReal) return;
			Model.Set(Field("Error"), "app.error.balance");
			Model.Set(Field("ErrorVisible"), true);
		}

		protected PClientRequest GetBalanceRequest() => new PClientRequest {Balance = true};

		protected void CheckBalance(long win, long balanceBefore, List<PBalance> balances, string reason, bool isExpired) {
			// An expired response or an empty balance list leaves the model untouched.
			if (isExpired || balances.Count == 0) return;
			ApplyBalances(Model, balances);
			// The check only logs: with 1000 before, a win of 500 and 1400 reported, a warning is
			// written and the applied balance stays 1400.
			if (BalanceReal != balanceBefore + win) PlayerLogWarn($"{reason}: balance {BalanceReal} is not {balanceBefore} + {win}");
		}

		/// <summary>
		/// Applies every seat named by Place in the list, not only this one, and refreshes each
		/// seat's shown balance.
		/// </summary>
		public static void ApplyBalances(DynamicModel model, IEnumerable<PBalance> balances) {
			foreach (var balance in balances) {
				model.Set(CommonUtils.Field(balance.Place, "Currency"), balance.Currency);
				model.Set(CommonUtils.Field(balance.Place, "BalanceReal"), balance.Amount);
				ShowBalance(model, balance.Place);
			}
		}

		private static void ShowBalance(DynamicModel model, int playerIndex) =>
			model.Set(CommonUtils.Field(playerIndex, "Balance"),
				model.GetLong(CommonUtils.Field(playerIndex, "BalanceReal")) - model.GetLong(CommonUtils.Field(playerIndex, "BalanceOffset")));

		protected void PlayerLogInfo(string message, string color = "white") => Log.Info(PlayerLog(message, color));
		protected void PlayerLogWarn(string message) => Log.Warn(PlayerLog(message, "orange"));
		protected void PlayerLogError(string message, string color = "red") => Log.Error(PlayerLog(message, color));

		/// <summary>
		/// StateName comes from AState, so each line names the seat and the state that wrote it.
		/// </summary>
		private string PlayerLog(string message, string color) => $"<color={color}>[PLAYER {PlayerIndex}][{StateName}] {message}</color>";

		protected virtual void SetBetState() { }
		protected virtual void SetPlayState() { }
		protected virtual void SetLoseState() { }

		/// <summary>
		/// Goes back to Ready only in the Bet phase; any other phase, or no round state at all,
		/// gives Wait.
		/// </summary>
		protected virtual string ReturnState() => State?.GameState == PEventGameState.Bet ? StateNameReady : StateNameWait;

		private void OnGameStateChanged() {
			switch (State?.GameState) {
				case PEventGameState.Bet:
					SetBetState();
					break;
				case PEventGameState.Play:
					SetPlayState();
					break;
				// The Win phase calls SetLoseState; a None phase or a missing state calls none of
				// the hooks.
				case PEventGameState.Win:
					SetLoseState();
					break;
			}
		}
	}
}
