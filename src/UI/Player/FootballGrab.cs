/*
 * Shows a player's bet scaled by the shared multiplier, and only while that player is in Play.
 * While enabled, it refreshes on each "MainKfView" change in the model. It also refreshes when the
 * player state or device is set. The bet comes from the model under a key built from the player
 * index.
 */
using System;
using org.ElvoMex.Core.Settings;
using org.ElvoMex.Core.Translation;
using org.ElvoMex.Tools;
using RocketFootball.Data;
using RocketGame.PilotCommon.UI;
using SolreTec;
using SolreTec.Common.Device;
using UnityEngine;
using static SolreTec.CommonUtils;
using static org.ElvoMex.Tools.Constants;

namespace RocketFootball.UI.Player
{
	public class FootballGrab : SerializedMonoBehaviourTool, IPlayerStateSubscriber, IPlayerDeviceSubscriber
	{
		[SerializeField] private TextAutoSizer _textAutoSizer;

		int _index;

		private EFootballPlayerStateType _stateCurrent;

		ZalmeNo.Internal.Proto.Stellar.PFootballBet FootballBet => Model.Get<ZalmeNo.Internal.Proto.Stellar.PFootballBet>(Field(_index, "FootballBet"));
		public FootballGrab()
		{
			AddEnable(OnEnableThis);
			AddDisable(OnDisableThis);
		}
		private void OnEnableThis()
		{
			Model.EventManager.Bind(OnChanged("MainKfView"), RefreshThis);
			RefreshThis();
		}
		private void OnDisableThis()
		{
			Model.EventManager.UnBind(OnChanged("MainKfView"), RefreshThis);
		}

		void RefreshThis()
		{
			// Outside Play, or without a bet, the previous text stays.
			if (_stateCurrent != EFootballPlayerStateType.Play || FootballBet is null)
			{
				return;
			}

			// The multiplier is in hundredths and floored at 100, so a bet of 250 with a view
			// value of 150 shows 250 * 150 / 100 = 375.
			long kfValue = Math.Max(100L, Model.GetLong("MainKfView", 100L));
			string sumToLoseFormat = GameUtils.FormatValue((long) FootballBet.Bet * kfValue / 100L);
			_textAutoSizer.SetText(Text.Get("app.game.grab", GameUtils.FormatMonospace(sumToLoseFormat, (int)(_textAutoSizer.PreferredSize*0.66f))));
		}

		public void SetState(EFootballPlayerStateType state)
		{
			_stateCurrent = state;
			RefreshThis();
		}


		public void PlayerDeviceUpdate(APlayerDevice device)
		{
			// A null device gives index -1.
			_index = device?.PlayerIndex ?? -1;
			RefreshThis();
		}
	}
}
