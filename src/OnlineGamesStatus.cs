/// <summary>
/// Enums for real-time or async timing, how games are grouped in a list, a network game's status,
/// and online game formats.
/// </summary>
public enum GameTiming {
    RealTime,
    Async
}

public enum GamesListStatus
{
	ActionNeeded,
	OnHold,
	Completed
}

public enum NetworkGameStatus
{
	Challengee,
	YourTurn,
	WaitTurn,
	Challenger,
	Won,
	Lost,
	Rejected,
	None
}

public enum OnlineGameType
{
	none,
	Beginner,
	Constructed,
	Sealed,
	DarkDraft,
	Random30
}
