/// <summary>
/// Says which player a transition applies to: me, the opponent or any.
/// </summary>
public enum TransitionPlayer {
	Me,
	Opponent,
	Any
}
