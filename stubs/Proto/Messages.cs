// Stand-in for the protocol messages ZalmeNo.Internal.Proto.Stellar (protobuf-generated in reality): plain classes.
using System.Collections.Generic;

namespace ZalmeNo.Internal.Proto.Stellar {
	public enum PEventGameState { None, Bet, Play, Win }
	public enum PModule { None, PGamesFootball }
	public enum PRequestType { None, Subscribe }
	public enum PFootballStatus { Ok, WrongState, WrongBetState }
	public enum PFootballBetStatus { Accept, Win, Lose }

	public class PFootballState {
		public PEventGameState GameState { get; set; }
		public ulong Id { get; set; }
		public string UniqueId { get; set; }
		public ulong Value { get; set; }
		public long CurrentTime { get; set; }
		public long StartTime { get; set; }
		public long EndTime { get; set; }
		public uint TickInterval { get; set; }
		public PFootballFreestyle Freestyle { get; set; }
		public override string ToString() => $"{GameState} #{Id} kf={Value} t={CurrentTime} start={StartTime} end={EndTime}";
	}

	public class PFootballFreestyle {
		public long StartTime { get; set; }
		public long EndTime { get; set; }
	}

	public class PFootballBet {
		public ulong Id { get; set; }
		public ulong Place { get; set; }
		public ulong Bet { get; set; }
		public ulong Win { get; set; }
		public ulong Kf { get; set; }
		public string RoundId { get; set; }
		public PFootballBetStatus Status { get; set; }
		public override string ToString() => $"#{Id} place={Place} bet={Bet} {Status} win={Win} kf={Kf}";
	}

	public class PFootballGameRequest {
		public bool Info { get; set; }
		public PFootballBet Bet { get; set; }
		public PFootballBet Take { get; set; }
		public string Trx { get; set; }
		public string Token { get; set; }
	}

	public class PClientRequest {
		public PModule Module { get; set; }
		public PFootballGameRequest Football { get; set; }
		public PConnection Connection { get; set; }
		public PPlayersCount PlayersCount { get; set; }
		public bool Balance { get; set; }
	}

	public class PConnection {
		public PRequestType Type { get; set; }
		public List<PModule> Modules { get; } = new List<PModule>();
	}

	public class PPlayersCount {
		public uint PlayerCount { get; set; }
	}

	public class PClientResponse {
		public PFootballGameResponse Football { get; set; }
		public PEvents Event { get; set; }
		public bool IsExpired { get; set; }
		public List<PBalance> Balances { get; set; } = new List<PBalance>();
		public PPing Ping { get; set; }
	}

	public class PFootballGameResponse {
		public PFootballStatus Status { get; set; }
		public string StatusDescription { get; set; }
		public PFootballInfo Info { get; set; }
		public PFootballState State { get; set; }
		public PFootballBet Bet { get; set; }
		public List<PFootballBet> Bets { get; set; } = new List<PFootballBet>();
		public PJackpots Jackpots { get; set; }
		public List<ulong> History { get; set; }
		public List<PFootballBot> Bots { get; set; }
	}

	public class PFootballInfo {
		public List<ulong> Bets { get; set; } = new List<ulong>();
		public ulong DefaultBet { get; set; }
		public string BannerUrl { get; set; } = "";
		public string StateName { get; set; } = "";
		public string ValueFormat { get; set; } = "";
		public string Language { get; set; } = "";
		public bool DisableLogo { get; set; }
		public List<string> Flags { get; set; } = new List<string>();
		public string Referrer { get; set; } = "";
		public bool IsLightBlockHomePlay { get; set; }
		public bool IsHardBlockHomePlay { get; set; }
	}

	public class PJackpots {
		public List<PEventJackpot> Jackpots { get; set; } = new List<PEventJackpot>();
	}

	public class PEventJackpot {
		public ulong JackpotId { get; set; }
		public string Name { get; set; }
		public int Order { get; set; }
		public string JpKey { get; set; }
		public ulong MinBet { get; set; }
		public long Amount { get; set; }
	}

	public class PFootballBot {
		public string Name { get; set; }
		public string Token { get; set; }
		public ulong Bet { get; set; }
		public ulong Win { get; set; }
	}

	public class PPing {
		public long Time { get; set; }
	}

	public class PBalance {
		public int Place { get; set; }
		public long Amount { get; set; }
		public string Currency { get; set; }
	}

	public class PEvents {
		public List<PGameEvent> Events { get; } = new List<PGameEvent>();
		public List<string> Messages { get; } = new List<string>();
	}

	public class PGameEvent {
		public PJackpotWinEvent Jackpot { get; set; }
		public PGlobalJackpotWinEvent GlobalJackpot { get; set; }
		public PRestartEvent Restart { get; set; }
	}

	public class PJackpotWinEvent {
		public PEventJackpot Jackpot { get; set; }
		public long Amount { get; set; }
	}

	public class PGlobalJackpotWinEvent : PJackpotWinEvent {
		public string ShopName { get; set; }
	}

	public class PRestartEvent { }
}
