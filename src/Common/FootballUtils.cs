/*
 * Turns a seat's own bet or a server bot into a row for the round's list of bets. Seat rows are
 * named the same way as in RocketUtils.
 */
using System;
using org.ElvoMex.Core.Games.Common;
using ZalmeNo.Internal.Proto.Stellar;

namespace RocketFootball.Common {
	public static class FootballUtils {
		// A seat's bet, shown among the round's bets.
		public static RoundBetInfo CreateBot(PFootballBet bet, int playerIndex) => new RoundBetInfo {
			Name            = BotName(playerIndex),
			Bet             = bet.Bet,
			Win             = bet.Win,
			TimeWin         = bet.Win > 0 ? DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() : 0,
			IsCurrentDevice = true,
			IsPlayer        = true
		};

		/// <summary>
		/// IsCurrentDevice is true only when the bot's token equals the given token.
		/// </summary>
		public static RoundBetInfo ToRocketBetInfo(this PFootballBot bot, string token) => new RoundBetInfo {
			Name            = bot.Name,
			Bet             = bot.Bet,
			Win             = bot.Win,
			IsCurrentDevice = bot.Token == token
		};

		/// <summary>
		/// Seat names are one-based: index 0 gives "Seat 1". RemoveBot finds a seat's row by this
		/// name.
		/// </summary>
		public static string BotName(int playerIndex) => $"Seat {playerIndex + 1}";
	}
}
