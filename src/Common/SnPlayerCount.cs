/*
 * Names of the two cash-out events that the host logs as notices.
 */
namespace RocketFootball.Common {
	public static class SnPlayerCount {
		public const string KOnManDropEvent  = "OnManDropEvent";
		public const string KOnManDropPlayer = "OnManDropPlayer";
	}
}
