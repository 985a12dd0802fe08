/*
 * InsertBot drops any player row with the same name and puts the new row first. RemoveBot writes
 * the list back only when a row was actually removed.
 */
using System.Collections.Generic;
using org.ElvoMex.Core.Games.Common;
using org.ElvoMex.Core.Settings;

namespace RocketFootball.Common {
	// The seats' own bets in the round's list of bets ("Bots").
	public static class RocketUtils {
		private const string KBots = "Bots";

		public static void InsertBot(RoundBetInfo bot) {
			// When the model holds no list yet, a new empty one is started.
			var bots = Model.Get<List<RoundBetInfo>>(KBots) ?? new List<RoundBetInfo>();
			bots.RemoveAll(b => b.IsPlayer && b.Name == bot.Name);
			bots.Insert(0, bot);
			Model.Set(KBots, bots);
		}

		public static void RemoveBot(int playerIndex) {
			var bots = Model.Get<List<RoundBetInfo>>(KBots);
			if (bots == null || bots.RemoveAll(b => b.IsPlayer && b.Name == FootballUtils.BotName(playerIndex)) == 0) return;
			Model.Set(KBots, bots);
		}
	}
}
