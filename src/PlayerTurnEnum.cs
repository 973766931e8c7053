/// <summary>
/// Says whether the current turn belongs to the player or the opponent.
/// </summary>
public enum PlayerTurnEnum
{
	MyTurn,
	OppTurn
}
