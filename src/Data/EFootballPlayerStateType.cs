/*
 * Statuses a player seat's state writes into the model as Status.
 */
namespace RocketFootball.Data {
	public enum EFootballPlayerStateType {
		Empty,
		Ready,
		WaitPlay,
		Play,
		Win,
		WinInfo,
		Lose,
		Jp,
		NewBall
	}
}
