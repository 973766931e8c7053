/// <summary>
/// Holds a player's avatar and separate async and realtime stats, both created empty so neither is
/// null after construction.
/// </summary>
public class PlayerProfile
{
	public PlayerProfile()
	{
       AsyncStats = new PlayerStats();
       RealtimeStats = new PlayerStats();
    }

    public string Avatar { get; set; }
	public PlayerStats AsyncStats { get; set;}
    public PlayerStats RealtimeStats { get; set; }
}

public class PlayerStats
{
	public int totalGames;
	public int wins;

	/// <summary>
	/// A fraction, not a percentage: 3 wins in 4 games gives 0.75, and zero games gives 0.
	/// </summary>
	public decimal WinsPercent
	{
		get
		{
			if(totalGames == 0)
			{
				return 0;
			}

			return (decimal)wins / (decimal)totalGames;
		}
	}
	public LevelPoints Level;
}

public class LevelPoints
{
	public int Level;
	public int LevelPart;
	public int LevelTotal;
	public bool CanLosePoints;
}
