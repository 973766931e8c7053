/// <summary>
/// Numbers the phase sprites explicitly, from main at 0 to blockevent at 5.
/// </summary>
public enum GamePhasesSpritesEnum
{
	
	main=0,
	end=1,
	attack=2,
	attackevent=3,
	block=4,
	blockevent=5
}
