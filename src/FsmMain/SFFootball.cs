/*
 * Event-name constants for the main machine. The ready state binds KOnStateChanged to follow the
 * server's game state.
 */
namespace RocketFootball.FsmMain {
	public static class SFFootball {
		public const string KOnStateTick            = "OnStateTick";
		public const string KOnStateChanged         = "OnFootballStateChanged";
		public const string KOnStartFlying          = "OnRocketFootballCharStartMoving";
		public const string KOnStopFlying           = "OnRocketFootballCharStopMoving";
		public const string KOnFootballCharLoseAnim = "OnFootballCharLoseAnim";
		public const string KOnPlayerBetRefresh     = "OnPlayerBetRefresh";
	}
}
